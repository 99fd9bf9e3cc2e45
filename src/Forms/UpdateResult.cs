using System;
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
        /// A row is marked updated, in bold, when the server version is newer than the local one
        /// or when the two cannot be compared.
        /// </summary>
        public UpdateResult()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
            Font bold = new Font(lvResults.Font, FontStyle.Bold);
            foreach (AppVersionInfo info in UpdatesManager.listAppVersionInfo.ToArray())
            {
                bool updated;
                try
                {
                    updated = Utils.CompareVersions(info.ServerVersion, info.LocalVersion) > 0;
                }
                catch (ArgumentException)
                {
                    updated = true;
                }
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
