/*
 * Holds an application's name and version strings and orders such records by version, while
 * equality looks only at the name.
 */
using System.Collections.Generic;

namespace UpdaterTool
{
    public class ApplicationDetailComparer : IComparer<ApplicationDetail>
    {
        public int Compare(ApplicationDetail first, ApplicationDetail second)
        {
            // Commas become dots before parsing, so "2,1,0" is read as 2.1.0; System.Version needs
            // two to four numeric parts and throws on anything else.
            var firstVersion = new System.Version(first.Version.Replace(",", "."));
            var secondVersion = new System.Version(second.Version.Replace(",", "."));
            // The comparison is numeric per part, so 1.10 sorts after 1.9, unlike plain string
            // order.
            return firstVersion.CompareTo(secondVersion);
        }
    }

    public class ApplicationDetail : System.IEquatable<ApplicationDetail>
    {
        private string _name;
        private string _version;
        private string _versionMajor;
        private string _versionMinor;

        public string Name { get { return _name; } set { _name = value; } }
        public string Version { get { return _version; } set { _version = value; } }
        public string VersionMajor { get { return _versionMajor; } set { _versionMajor = value; } }
        public string VersionMinor { get { return _versionMinor; } set { _versionMinor = value; } }

        public ApplicationDetail() { }

        public ApplicationDetail(string pName, string pVersion, string pVersionMajor, string pVersionMinor)
        {
            _name = pName;
            _version = pVersion;
            _versionMajor = pVersionMajor;
            _versionMinor = pVersionMinor;
        }

        public bool Equals(ApplicationDetail other)
        {
            // Only the name decides equality, so "App" 1.0 and "App" 2.0 count as equal.
            if (Name == other.Name) return true;
            return false;
        }
    }
}
