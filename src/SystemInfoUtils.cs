using System;
using System.Text;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using Win32 = Microsoft.Win32;

namespace UpdaterTool
{
    /// <summary>
    /// Static helpers that read OS details and the installed-program list from the uninstall
    /// registry keys, for building system reports.
    /// </summary>
    public static class SystemInfoUtils
    {
        public static string GetOsVersion ()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// One display name per line; entries with an empty name are skipped, so the result holds
        /// no blank lines and is empty when nothing is found.
        /// </summary>
        public static string GetStringOfInstalledApps()
        {
            StringBuilder sb = new StringBuilder();
            List<ApplicationDetail> list = GetListOfInstalledApps();

            foreach (ApplicationDetail appDetail in list)
            {
                if (!String.IsNullOrEmpty(appDetail.Name))
                {
                    sb.Append(appDetail.Name).Append(Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads the 64-bit view first on a 64-bit OS, then machine-wide, then per-user entries; a
        /// program listed in several keys is merged into one entry with its highest version.
        /// </summary>
        public static List<ApplicationDetail> GetListOfInstalledApps()
        {
            List<ApplicationDetail> list = new List<ApplicationDetail>();
            Win32.RegistryKey regKeyLocalMachine = 
                Win32.Registry.LocalMachine.OpenSubKey(Utils.Win32RegistryString);
            Win32.RegistryKey regKeyCurrentUser =
                Win32.Registry.CurrentUser.OpenSubKey(Utils.Win32RegistryString);
            Win32.RegistryKey regKeyLocalMachine64Bit =
                Win32.Registry.LocalMachine.OpenSubKey(Utils.Win64RegistryString);

            

            // A key that is absent, as the per-user one often is, is null here and holds no entries.
            try
            {
                if (SystemCheck.Is64BitOperatingSystem)
                {
                    GetApplicationDetail(list, regKeyLocalMachine64Bit);
                    GetApplicationDetail(list, regKeyLocalMachine);
                    GetApplicationDetail(list, regKeyCurrentUser);
                }
                else
                {
                    GetApplicationDetail(list, regKeyLocalMachine);
                    GetApplicationDetail(list, regKeyCurrentUser);
                }
            }
            catch (Exception)
            {
                return list;
            }
            finally
            {
                regKeyLocalMachine?.Close();
                regKeyCurrentUser?.Close();
                regKeyLocalMachine64Bit?.Close();
            }

            return RemoveDuplicates(list);
        }

        /// <summary>
        /// Groups by the name with digits stripped, so "Tool 2" and "Tool 3" collapse into one
        /// entry whose Name is the stripped key. The kept Version is the highest of the normalised
        /// versions by number, so "10.0" outranks "9.0"; unparsable versions count as empty.
        /// </summary>
        static List<ApplicationDetail> RemoveDuplicates(List<ApplicationDetail> appDetailList)
        {
            return appDetailList.GroupBy(x => Utils.RemoveNumbers(x.Name)).Select
                (x => new ApplicationDetail { Name = x.Key, Version = x.Max(version =>
                            {
                                try
                                {
                                    return new Version(version.Version);
                                }
                                catch(Exception)
                                {
                                    return null;
                                }
                                
                            })?.ToString() ?? string.Empty, VersionMajor = string.Empty, VersionMinor = string.Empty })
                    .ToList();

        }

        /// <summary>
        /// Adds one entry per subkey, with empty strings for missing values; RemoveDuplicates merges
        /// the entries of one name.
        /// </summary>
        private static void GetApplicationDetail(List<ApplicationDetail> list, Win32.RegistryKey key)
        {
            if (key == null)
            {
                return;
            }
            String[] subKeyNames = key.GetSubKeyNames();

            foreach (String keyName in subKeyNames)
            {
                Win32.RegistryKey subKey = key.OpenSubKey(keyName);
                ApplicationDetail appDetail = new ApplicationDetail();
                appDetail.Name = subKey.GetValue("DisplayName") != null ? subKey.GetValue("DisplayName").ToString() : string.Empty;
                appDetail.Version = subKey.GetValue("DisplayVersion") != null ? subKey.GetValue("DisplayVersion").ToString() : string.Empty;
                appDetail.VersionMajor = subKey.GetValue("VersionMajor") != null ? subKey.GetValue("VersionMajor").ToString() : string.Empty;
                appDetail.VersionMinor = subKey.GetValue("VersionMinor") != null ? subKey.GetValue("VersionMinor").ToString() : string.Empty;
                subKey.Close(); // an open key keeps its old values cached: an installer's change would go unseen

                list.Add(appDetail);
            }
        }

        /// <summary>
        /// Semicolon-terminated lines of app version, local time and OS flags, for inclusion in
        /// reports.
        /// </summary>
        internal static string GetSystemInfoString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Installed app version is: ").
                Append(System.Windows.Forms.Application.ProductVersion).AppendLine("; ");
            sb.Append("User DateTime is: ").Append(DateTime.Now.ToString()).AppendLine("; ");
            sb.Append("Is 64bit OS: ").
                Append(Convert.ToString(SystemCheck.Is64BitOperatingSystem)).AppendLine("; ");
            sb.Append("Is Vista or higher: ").
                Append(Convert.ToString(SystemCheck.IsOSVistaOrHigher())).AppendLine("; ");

            return sb.ToString();
        }
    }
}
