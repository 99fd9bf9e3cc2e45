/*
 * Answers questions about the running machine: its bitness, its Windows version, its UAC setting,
 * and whether a program's process is running. It also derives a machine id, which is sent with
 * server posts.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Win32 = Microsoft.Win32;

namespace UpdaterTool
{
    public static class SystemCheck
    {
        public static bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static bool IsOSVistaOrHigher()
        {
            // Non-NT platforms, such as Unix under Mono, give false whatever their version number.
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        public static bool IsUACEnabledOnWindows()
        {
            using (Win32.RegistryKey key = Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
            {
                // A missing key or value counts as disabled, and only the value 1 counts as
                // enabled.
                return key != null && Convert.ToInt32(key.GetValue("EnableLUA", 0)) == 1;
            }
        }

        /// <summary>
        /// True when a process named like the program runs.
        /// </summary>
        public static bool IsProcessOpen(AvailableApplicationJSONResult app)
        {
            // Process names have no ".exe", so the server's name must match it exactly.
            return Process.GetProcessesByName(app.name).Length > 0;
        }
    }

    public static class HardwareID
    {
        /// <summary>
        /// A hash of this machine's name, processor count and system version.
        /// </summary>
        public static string GetID()
        {
            using (MD5 md5 = MD5.Create())
            {
                // Changes when the machine is renamed or the system version changes, since all
                // three values are concatenated before hashing.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.ProcessorCount + Environment.OSVersion));
                // The hash's 16 bytes become 32 uppercase hex characters once the hyphens are
                // removed.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
