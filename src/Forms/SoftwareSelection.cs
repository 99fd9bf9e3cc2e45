/*
 * Lists the server's catalogue as checkboxes, ticking each program already stored as monitored,
 * and on Save writes every item's state back through Storage.SaveAppMonitoring. When the catalogue
 * cannot be downloaded the list is empty and Save just closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class SoftwareSelection : Form
    {
        private CheckedListBox clbApps;
        private Button btnSave;
        /// <summary>
        /// Parallel to clbApps.Items: item i shows apps[i].
        /// </summary>
        private List<AvailableApplicationJSONResult> apps;

        public CheckedListBox ClbApps { get { return clbApps; } }
        public Button BtnSave { get { return btnSave; } }

        public SoftwareSelection()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
            apps = AvailableApplicationJSON.GetAvailableApps();
            List<MonitoredApp> monitored = Storage.GetListOfMonitoredApps();
            foreach (AvailableApplicationJSONResult app in apps)
            {
                // Both name and bits must match exactly with ==, which is case-sensitive, so a
                // stored "foo" does not tick a catalogue "Foo".
                bool isMonitored = monitored.Exists(m => m.AppName == app.name && m.Bits == app.bits);
                clbApps.Items.Add(string.Format(Resources.SOFTWARESELECTION_ITEM, app.name, app.bits), isMonitored);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < apps.Count; i++)
            {
                // Unchecked items are saved too, so unticking a program is written to storage as
                // well.
                Storage.SaveAppMonitoring(apps[i], clbApps.GetItemChecked(i));
            }
            Close();
        }

        private void InitializeComponent()
        {
            clbApps = new CheckedListBox();
            btnSave = new Button();
            SuspendLayout();
            clbApps.CheckOnClick = true;
            clbApps.Location = new Point(12, 12);
            clbApps.Name = "clbApps";
            clbApps.Size = new Size(260, 214);
            clbApps.TabIndex = 0;
            btnSave.Location = new Point(197, 235);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(75, 23);
            btnSave.TabIndex = 1;
            btnSave.Text = Resources.BTN_SAVE;
            btnSave.Click += btnSave_Click;
            ClientSize = new Size(284, 270);
            Controls.Add(clbApps);
            Controls.Add(btnSave);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = Resources.SOFTWARESELECTION_FORM_NAME;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.TRAYICON_MENU_APPSTATUS;
            ResumeLayout(false);
        }
    }
}
