/*
 * Builds a table of the last update check: one row for each entry in
 * UpdatesManager.listAppVersionInfo, showing the program, the version before, the version offered
 * and whether it was updated. The installed-program list is read once and is matched against every
 * row.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class UpdateResult : Form
    {
        private ListView lvResults;

        public ListView LvResults { get { return lvResults; } }

        /// <summary>
        /// A row is marked updated, in bold, when this check installed it: the version now in the
        /// Uninstall keys, matched by name as the check matches it, is no longer the one read before.
        /// </summary>
        public UpdateResult()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
            // One bold Font instance is shared by all updated rows.
            Font bold = new Font(lvResults.Font, FontStyle.Bold);
            List<ApplicationDetail> installed = SystemInfoUtils.GetListOfInstalledApps();
            // Loops over an array copy made by ToArray, not over the shared list itself.
            foreach (AppVersionInfo info in UpdatesManager.listAppVersionInfo.ToArray())
            {
                ApplicationDetail now = installed.Find(i => UpdatesManager.IsInstalledAs(i, info.Name));
                // A program no longer found is not marked, and any change counts, even to a lower
                // version.
                bool updated = now != null && now.Version != info.LocalVersion;
                ListViewItem item = new ListViewItem(new[] { info.Name, info.LocalVersion, info.ServerVersion, updated ? Resources.UPDATERESULT_UPDATED : string.Empty });
                if (updated)
                {
                    item.Font = bold;
                }
                lvResults.Items.Add(item);
            }
        }

        private void InitializeComponent()
        {
            lvResults = new ListView();
            SuspendLayout();
            lvResults.Columns.Add(Resources.COL_PROGRAM, 160);
            lvResults.Columns.Add(Resources.COL_OLDVERSION, 100);
            lvResults.Columns.Add(Resources.COL_NEWVERSION, 100);
            lvResults.Columns.Add(Resources.COL_STATUS, 80);
            lvResults.FullRowSelect = true;
            lvResults.Location = new Point(12, 12);
            lvResults.Name = "lvResults";
            lvResults.Size = new Size(460, 220);
            lvResults.TabIndex = 0;
            lvResults.View = View.Details;
            ClientSize = new Size(484, 244);
            Controls.Add(lvResults);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UpdateResult";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.UPDATERESULT_TITLE;
            ResumeLayout(false);
        }
    }
}
