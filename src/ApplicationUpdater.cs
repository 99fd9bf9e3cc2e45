using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace UpdaterTool
{
    /// <summary>
    /// Self-update: the server names the newest UpdaterTool version and its setup file.
    /// </summary>
    public static class ApplicationUpdater
    {
        /// <returns>True when the server offers a newer version than this build; false also when
        /// the server does not answer.</returns>
        public static bool ApplicationRequiresUpdate()
        {
            try
            {
                Version serverVersion = new Version((string)GetServerVersion()["version"]);
                return serverVersion > typeof(ApplicationUpdater).Assembly.GetName().Version;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the new setup, starts it and closes this instance.
        /// </summary>
        public static void InitializeAppUpdate()
        {
            string fileName = (string)GetServerVersion()["filename"];
            string setup = Path.Combine(Utils.GetAppTempPath(), fileName);
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(Utils.ServerPath + "updater/fl?fl=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(fileName)), setup);
            }
            Process.Start(setup);
            Utils.CloseApplication();
        }

        static JObject GetServerVersion()
        {
            using (WebClient webClient = new WebClient())
            {
                return JObject.Parse(webClient.DownloadString(Utils.ServerPath + "updater/api/version"));
            }
        }
    }
}
