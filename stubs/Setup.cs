// Stand-in for a vendor's silent installer. Named NAME_VERSION.exe; with /S it
// records NAME and VERSION in the Uninstall registry key and exits 0, else exits 1.
using System;
using System.IO;
using Microsoft.Win32;

class Setup
{
    static int Main(string[] args)
    {
        string f = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
        int i = f.LastIndexOf('_');
        string name = i < 0 ? f : f.Substring(0, i), version = i < 0 ? "" : f.Substring(i + 1);
        if (!Array.Exists(args, a => a.Equals("/S", StringComparison.OrdinalIgnoreCase))) return 1;
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + name))
        {
            k.SetValue("DisplayName", name);
            k.SetValue("DisplayVersion", version);
        }
        return 0;
    }
}
