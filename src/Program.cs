using System;
using System.Windows.Forms;

namespace UpdaterTool
{
    static class Program
    {
        /// <summary>
        /// Upgrades an old storage before the tray form starts, so every later read sees the
        /// latest structure.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            StorageIntegrityChecker checker = new StorageIntegrityChecker();
            if (!checker.IsStorageAtLatestVersion)
            {
                checker.RebuildStorage();
            }
            Application.Run(new Updater());
        }
    }
}
