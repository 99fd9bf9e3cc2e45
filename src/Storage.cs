/*
 * Keeps the program's settings and remembered programs in one XML file under the user's
 * application-data folder. Each reading or writing method loads the whole file fresh through
 * RetrieveStorage, which first writes a default document with CreateNewStorage when the file is
 * missing. Each change is then written back through SaveXmlModificationsInStorage, so no document
 * is held between calls. User keys are attributes of the single User element, named after the
 * ElementSelect members, and remembered programs are elements matched on both name and bits.
 * SendReceiveXml replaces the local file with whatever document the server returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace UpdaterTool
{
    /// <summary>
    /// A program remembered in the storage, by name and bits.
    /// </summary>
    public class MonitoredApp
    {
        public string AppName { get; set; }
        /// <summary>
        /// Compared as an exact string with the server's bits when an entry is looked up, so two
        /// bit widths of one program are separate entries.
        /// </summary>
        public string Bits { get; set; }
    }

    /// <summary>
    /// The XML storage under the user's application-data folder:
    /// UpdaterTool/StorageVersion@Version, UpdaterTool/User@Username@Password@TrialStartDate and
    /// UpdaterTool/Applications/RememberedApplications/RememberedApplication@ApplicationName@Bits@Monitored.
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// Member names double as attribute names on the User element, so adding a member adds an
        /// empty attribute to new storages and a key to GetCurrentStoredUser.
        /// </summary>
        public enum ElementSelect
        {
            Username, Password, TrialStartDate
        }

        /// <summary>
        /// Also used to parse the server's end date exactly, with the invariant culture, so a
        /// stored value in any other layout reads as unknown.
        /// </summary>
        public const string TrialDateFormat = "yyyy-MM-dd";
        const string UserElement = "User";
        const string VersionElement = "StorageVersion";
        const string VersionAttribute = "Version";
        const string RememberedApplicationElement = "RememberedApplication";
        const string ApplicationNameAttribute = "ApplicationName";
        const string BitsAttribute = "Bits";
        const string MonitoredAttribute = "Monitored";

        public static string GetStoragePathAndFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Utils.AppName, "Storage.xml");
        }

        public static bool StorageAlreadyExists()
        {
            return File.Exists(GetStoragePathAndFile());
        }

        public static Version GetStorageVersion()
        {
            // Throws when the version attribute is empty or not a dotted number, since Version
            // does not accept either.
            return new Version(StorageNode(RetrieveStorage(), VersionElement).GetAttribute(VersionAttribute));
        }

        /// <summary>
        /// Writes a storage of the latest structure, every attribute with its default value.
        /// </summary>
        public static void CreateNewStorage()
        {
            XmlDocument xDoc = new XmlDocument();
            // The root is named after the application, and it holds three children in order: the
            // version, the user and the applications.
            XmlElement root = (XmlElement)xDoc.AppendChild(xDoc.CreateElement(Utils.AppName));
            ((XmlElement)root.AppendChild(xDoc.CreateElement(VersionElement))).SetAttribute(VersionAttribute, StorageIntegrityChecker.StorageLatestVersion.ToString());
            XmlElement user = (XmlElement)root.AppendChild(xDoc.CreateElement(UserElement));
            foreach (ElementSelect key in Enum.GetValues(typeof(ElementSelect)))
            {
                user.SetAttribute(key.ToString(), string.Empty);
            }
            root.AppendChild(xDoc.CreateElement("Applications")).AppendChild(xDoc.CreateElement("RememberedApplications"));
            // Saved directly rather than through RetrieveStorage, because RetrieveStorage calls
            // this method whenever the file is missing and the two would loop.
            SaveXmlModificationsInStorage(xDoc);
        }

        /// <summary>
        /// The storage document; a new storage is created when none exists.
        /// </summary>
        public static XmlDocument RetrieveStorage()
        {
            if (!StorageAlreadyExists())
            {
                CreateNewStorage();
            }
            XmlDocument xDoc = new XmlDocument();
            // A malformed file makes Load throw, and no rebuild is tried here.
            xDoc.Load(GetStoragePathAndFile());
            return xDoc;
        }

        public static void SaveXmlModificationsInStorage(XmlDocument xDoc)
        {
            // Needed before the first save, since the application's folder may not exist yet;
            // nothing changes when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(GetStoragePathAndFile()));
            xDoc.Save(GetStoragePathAndFile());
        }

        /// <summary>
        /// An XPath that finds the named node below, or at, the document or element it is asked
        /// from.
        /// </summary>
        public static string HealedXmlNodeName(string name)
        {
            // For "User" this gives "descendant-or-self::User", and SelectSingleNode returns the
            // first match in document order, so a second User element is ignored.
            return "descendant-or-self::" + name;
        }

        public static string GetStorageKey(ElementSelect key)
        {
            // A missing attribute reads as an empty string, just like a freshly created storage.
            return StorageNode(RetrieveStorage(), UserElement).GetAttribute(key.ToString());
        }

        public static void SetStorageKey(ElementSelect key, string value)
        {
            XmlDocument xDoc = RetrieveStorage();
            // SetAttribute adds the attribute when it is missing, so keys absent from an older
            // storage are filled in here.
            StorageNode(xDoc, UserElement).SetAttribute(key.ToString(), value);
            SaveXmlModificationsInStorage(xDoc);
        }

        public static StringDictionary GetCurrentStoredUser()
        {
            StringDictionary user = new StringDictionary();
            // Every key loads the file again through GetStorageKey.
            foreach (ElementSelect key in Enum.GetValues(typeof(ElementSelect)))
            {
                user.Add(key.ToString(), GetStorageKey(key));
            }
            return user;
        }

        /// <summary>
        /// Remembers newly matched programs, monitored by default; entries already there keep
        /// their flag.
        /// </summary>
        public static void SaveAppsThatNeedMonitoringInStorage(List<AvailableApplicationJSONResult> apps)
        {
            XmlDocument xDoc = RetrieveStorage();
            foreach (AvailableApplicationJSONResult app in apps)
            {
                // Each lookup searches the document afresh, so a name and bits pair that appears
                // twice in the list yields only one entry.
                RememberedApplication(xDoc, app);
            }
            SaveXmlModificationsInStorage(xDoc);
        }

        public static void SaveAppMonitoring(AvailableApplicationJSONResult app, bool monitored)
        {
            XmlDocument xDoc = RetrieveStorage();
            // Stored as "True" or "False".
            RememberedApplication(xDoc, app).SetAttribute(MonitoredAttribute, monitored.ToString());
            SaveXmlModificationsInStorage(xDoc);
        }

        public static List<MonitoredApp> GetListOfMonitoredApps()
        {
            // Compared without regard to case, so "true" also counts; a missing flag or any other
            // value leaves the program out.
            return RetrieveStorage().GetElementsByTagName(RememberedApplicationElement).Cast<XmlElement>()
                .Where(e => string.Equals(e.GetAttribute(MonitoredAttribute), bool.TrueString, StringComparison.OrdinalIgnoreCase))
                .Select(e => new MonitoredApp { AppName = e.GetAttribute(ApplicationNameAttribute), Bits = e.GetAttribute(BitsAttribute) })
                .ToList();
        }

        /// <summary>
        /// Sends the storage to the server for the signed-in user and keeps the document the
        /// server answers.
        /// </summary>
        public static void SendReceiveXml()
        {
            UserIdentity identity = Utils.GetLoggedUserIdentity();
            // Without a signed-in user nothing is sent, and the local file stays as it is.
            if (identity == null)
            {
                return;
            }
            using (WebClient webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                // UploadString posts the whole document as the request body, with the user name
                // URL-encoded into the query.
                string answer = webClient.UploadString(Utils.ServerPath + "updater/api/storage?username=" + HttpUtility.UrlEncode(identity.Name), RetrieveStorage().OuterXml);
                XmlDocument xDoc = new XmlDocument();
                // A reply that is not XML throws here, before anything is saved, so the local file
                // is kept.
                xDoc.LoadXml(answer);
                SaveXmlModificationsInStorage(xDoc);
            }
        }

        static XmlElement StorageNode(XmlDocument xDoc, string name)
        {
            // Gives null when no element of that name exists.
            return (XmlElement)xDoc.SelectSingleNode(HealedXmlNodeName(name));
        }

        /// <summary>
        /// The program's entry, added as monitored when it is not remembered yet.
        /// </summary>
        static XmlElement RememberedApplication(XmlDocument xDoc, AvailableApplicationJSONResult app)
        {
            // Name and bits must both match exactly, with case counted.
            XmlElement entry = xDoc.GetElementsByTagName(RememberedApplicationElement).Cast<XmlElement>()
                .FirstOrDefault(e => e.GetAttribute(ApplicationNameAttribute) == app.name && e.GetAttribute(BitsAttribute) == app.bits);
            if (entry == null)
            {
                entry = (XmlElement)StorageNode(xDoc, "RememberedApplications").AppendChild(xDoc.CreateElement(RememberedApplicationElement));
                entry.SetAttribute(ApplicationNameAttribute, app.name);
                entry.SetAttribute(BitsAttribute, app.bits);
                entry.SetAttribute(MonitoredAttribute, bool.TrueString);
            }
            return entry;
        }
    }
}
