// Stand-in for the spreadsheet web service, as a program: SpreadsheetService [FOLDER] [PORT] serves the sheets of
// FOLDER (the game's shipped sheets when none is given) on 127.0.0.1:PORT (a free port when none is given), prints
// its address, and runs until it is stopped.
using System;
using System.IO;
using System.Threading;

namespace SpreadsheetService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Spreadsheets");
            int port = 0;
            foreach (string arg in args)
            {
                int number;
                if (int.TryParse(arg, out number))
                    port = number;
                else
                    folder = arg;
            }
            folder = Path.GetFullPath(folder);
            using (var service = new SheetService(folder, port))
            {
                Console.WriteLine("Serving the sheets of " + folder + " at " + service.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
