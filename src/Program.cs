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
            // Off the taskbar before the window exists: Mono recreates the window when this changes
            // later, in OnLoad, and then loads the form twice and loses its window handle.
            Application.Run(new Updater { ShowInTaskbar = false });
        }
    }
}
