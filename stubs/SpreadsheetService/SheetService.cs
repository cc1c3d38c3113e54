// Stand-in for the spreadsheet web service the game's data comes from (the script that DocumentManager's
// GoogleSpreadsheet asks for "?id=SPREADSHEET&sheet=NAME"): on 127.0.0.1, it answers each sheet with the text of
// NAME.json in one folder, whatever the spreadsheet's id, and 404 for a sheet the folder does not have.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SpreadsheetService
{
    public sealed class SheetService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <summary>The address the game's setting points at: "http://127.0.0.1:PORT/".</summary>
        public readonly string Url;

        /// <summary>Serves the sheets of the folder on that port, or on a free one when it is 0.</summary>
        public SheetService(string folder, int port = 0)
        {
            _folder = folder;
            Url = "http://127.0.0.1:" + (port != 0 ? port : FreePort()) + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() { _listener.Close(); }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string path = Path.Combine(_folder, (context.Request.QueryString["sheet"] ?? "") + ".json");
                bool found = File.Exists(path);
                byte[] body = found ? File.ReadAllBytes(path) : Encoding.UTF8.GetBytes("no such sheet");
                context.Response.StatusCode = found ? 200 : 404;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
