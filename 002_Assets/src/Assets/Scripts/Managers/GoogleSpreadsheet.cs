using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using NiceJson;

namespace LabCave
{
    /// <summary>
    /// Reads the worksheets of the game's Google spreadsheet: the copy shipped in Resources, the copy the last online
    /// fetch saved under persistentDataPath, and the sheet itself from the web service. A sheet is an array of rows,
    /// each row an object header -> cell.
    /// </summary>
    public class GoogleSpreadsheet : MonoBehaviour
    {
        public delegate void CallBack(JsonArray data);

        private const string ResourcesFolder = "Spreadsheets/";
        private const string TempFolder = "Spreadsheets";

        public string webServiceUrl;
        public string spreadsheetId;
        public string worksheetName;
        public bool cache;

        #region Cached data

        /// <summary>
        /// The sheet shipped with the game; null if it has none.
        /// </summary>
        public JsonArray GetResourcesData()
        {
            TextAsset textAsset = Resources.Load<TextAsset>(ResourcesFolder + worksheetName);
            return textAsset != null ? ParseCached(textAsset.text) : null;
        }

        /// <summary>
        /// The sheet saved by the last online fetch; null if there is none.
        /// </summary>
        public JsonArray GetTempData()
        {
            string path = GetTempPath(worksheetName);
            return File.Exists(path) ? ParseCached(File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// The sheet this build of the game was made with: the one shipped in Resources.
        /// </summary>
        public JsonArray GetOfflineData()
        {
            return GetResourcesData();
        }

        #endregion

        #region Online data

        /// <summary>
        /// Fetches the current worksheet from the web service; on success saves it as temp data (when cache is set)
        /// and calls back with it. A failed fetch is logged and calls nothing back.
        /// </summary>
        public void GetOnlineData(CallBack callBack)
        {
            StartCoroutine(FetchSheet(worksheetName, callBack));
        }

        private IEnumerator FetchSheet(string sheetName, CallBack callBack)
        {
            string url = webServiceUrl + "?id=" + Uri.EscapeDataString(spreadsheetId) + "&sheet=" + Uri.EscapeDataString(sheetName);

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("GoogleSpreadsheet: could not get the sheet " + sheetName + " (" + request.error + ")");
                    yield break;
                }

                JsonArray data;
                try
                {
                    data = Parse(request.downloadHandler.text);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("GoogleSpreadsheet: the sheet " + sheetName + " is not valid (" + e.Message + ")");
                    yield break;
                }

                if (cache)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(GetTempPath(sheetName)));
                    File.WriteAllText(GetTempPath(sheetName), request.downloadHandler.text);
                }

                if (callBack != null)
                {
                    callBack(data);
                }
            }
        }

        #endregion

        private static string GetTempPath(string sheetName)
        {
            return Path.Combine(Application.persistentDataPath, TempFolder, sheetName + ".json");
        }

        /// <summary>
        /// A cached sheet that cannot be read counts as no sheet.
        /// </summary>
        private static JsonArray ParseCached(string text)
        {
            try
            {
                return Parse(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static JsonArray Parse(string text)
        {
            JsonArray data = JsonNode.ParseJsonString(text) as JsonArray;
            if (data == null)
            {
                throw new FormatException("a sheet must be an array of rows");
            }
            return data;
        }
    }
}
