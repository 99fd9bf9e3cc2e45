/*
 * Downloads the server's catalogue of offered programs as JSON and turns it into
 * AvailableApplicationJSONResult items, returning an empty list when the download fails with a
 * WebException. The remaining types only hold data: a catalogue item carries the server's
 * lowercase keys as property names and sorts by name, then bits, and AppVersionInfo pairs a
 * matched program's installed version with the one offered.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace UpdaterTool
{
    public static class AvailableApplicationJSON
    {
        /// <summary>
        /// The server's catalogue; empty when the server does not answer.
        /// </summary>
        public static List<AvailableApplicationJSONResult> GetAvailableApps()
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    // Only WebException is caught, so a reply that is not a JSON array of these
                    // objects makes JsonConvert throw to the caller instead of yielding an empty
                    // list.
                    return JsonConvert.DeserializeObject<List<AvailableApplicationJSONResult>>(webClient.DownloadString(Utils.ServerPath + "updater/api/apps"));
                }
            }
            catch (WebException)
            {
                return new List<AvailableApplicationJSONResult>();
            }
        }
    }

    /// <summary>
    /// A program the server offers. Sorted by name, then bits.
    /// </summary>
    public class AvailableApplicationJSONResult : IComparable<AvailableApplicationJSONResult>
    {
        public int id { get; set; }
        public string name { get; set; }
        public string version { get; set; }
        public string bits { get; set; }
        public string filename { get; set; }
        public string alt_filelink { get; set; }
        public string modifiers { get; set; }

        /// <summary>
        /// Names are compared ignoring case, so "Foo" with bits "64" and "foo" with bits "32" tie
        /// on name and the ordinal bits comparison puts "32" first.
        /// </summary>
        public int CompareTo(AvailableApplicationJSONResult other)
        {
            int byName = string.Compare(name, other.name, StringComparison.OrdinalIgnoreCase);
            return byName != 0 ? byName : string.Compare(bits, other.bits, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// A matched program's installed and offered versions.
    /// </summary>
    public class AppVersionInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// The version read before the check runs; UpdateResult compares it with the version found
        /// afterwards to mark a row as updated.
        /// </summary>
        public string LocalVersion { get; set; }
        public string ServerVersion { get; set; }

        public AppVersionInfo(string name, int id, string localVersion, string serverVersion)
        {
            Name = name;
            Id = id;
            LocalVersion = localVersion;
            ServerVersion = serverVersion;
        }
    }

    public class AuthJSON
    {
        public string username { get; set; }
        public string pk { get; set; }
        public List<string> updates { get; set; }
    }

    public class LastErrorMessageJSON
    {
        public string username { get; set; }
        public string message { get; set; }

        public LastErrorMessageJSON(string username, string message)
        {
            this.username = username;
            this.message = message;
        }
    }
}
