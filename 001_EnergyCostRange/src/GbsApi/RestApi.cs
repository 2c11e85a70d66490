using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using EnergyCostRange.GbsApi.DataContracts;
using EnergyCostRange.Helpers;

namespace EnergyCostRange.GbsApi
{
    /// <summary>
    /// Talks to the simulation service over HTTP; its address is the "GbsApiUrl" setting of the
    /// add-in's config file.
    /// </summary>
    public class RestApi
    {
        static string _baseUrl;
        static LogCommentToJournal _log;

        public RestApi(string configFileName, UIApplication uiApp)
        {
            _baseUrl = XDocument.Load(configFileName).Descendants("add")
                .First(a => (string)a.Attribute("key") == "GbsApiUrl").Attribute("value").Value.TrimEnd('/');
            _log = new LogCommentToJournal(uiApp);
        }

        public static RunIdResponse GetRunIdByModelId(int modelId)
        {
            return Get<RunIdResponse>($"runs?modelId={modelId}");
        }

        public static RunIdResponse GetRunIdByDashboardToken(Guid dashboardToken)
        {
            return Get<RunIdResponse>($"runs?dashboardToken={dashboardToken}");
        }

        public static RunStatus GetSimulationStatus(int runId)
        {
            return Get<RunStatus>($"runs/{runId}/status");
        }

        /// <summary>
        /// Downloads the run's EnergyPlus loads results zip into the folder and returns its path.
        /// </summary>
        public string GetEpLoadsResultsZip(int runId, string folder)
        {
            string zipFile = Path.Combine(folder, $"eploads_{runId}.zip");
            _log.LogInfo($"GET {_baseUrl}/runs/{runId}/eploads");
            using (WebClient client = new WebClient())
            {
                client.DownloadFile($"{_baseUrl}/runs/{runId}/eploads", zipFile);
            }
            return zipFile;
        }

        static T Get<T>(string path)
        {
            _log.LogInfo($"GET {_baseUrl}/{path}");
            using (WebClient client = new WebClient())
            using (MemoryStream reply = new MemoryStream(client.DownloadData($"{_baseUrl}/{path}")))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(reply);
            }
        }
    }
}
