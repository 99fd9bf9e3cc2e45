/*
 * Shows the signed-in user, their license status and the subscription end date, with a button that
 * opens Utils.RenewalLink. The values are read once in the constructor and are not refreshed while
 * the form stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class Subscription : Form
    {
        private Label lblUser;
        private Label lblStatus;
        private Label lblEndDate;
        private Button btnRenew;

        public Label LblUser { get { return lblUser; } }
        public Label LblStatus { get { return lblStatus; } }
        public Label LblEndDate { get { return lblEndDate; } }

        /// <summary>
        /// With nobody signed in, shows the stored username with no license and no end date.
        /// </summary>
        public Subscription()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
            UserIdentity ui = Utils.GetLoggedUserIdentity();
            string name = ui != null ? ui.Name : Storage.GetStorageKey(Storage.ElementSelect.Username);
            // With no identity the status shows as None, because the format call writes the enum's
            // name.
            LicenseStatus status = ui != null ? ui.LicenseStatus : LicenseStatus.None;
            // The end-date line stays empty both when nobody is signed in and when the identity
            // carries no end date.
            DateTime? end = ui != null ? ui.SubscriptionEndDate : null;
            lblUser.Text = string.Format(Resources.SUB_USER, name);
            lblStatus.Text = string.Format(Resources.SUB_STATUS, status);
            // "d" is the current culture's short-date pattern, so the date has no time part and
            // its order follows the regional settings.
            lblEndDate.Text = end.HasValue ? string.Format(Resources.SUB_ENDDATE, end.Value.ToString("d")) : string.Empty;
        }

        private void btnRenew_Click(object sender, EventArgs e)
        {
            Utils.OpenWithSystemViewer(Utils.RenewalLink);
        }

        private void InitializeComponent()
        {
            lblUser = new Label();
            lblStatus = new Label();
            lblEndDate = new Label();
            btnRenew = new Button();
            SuspendLayout();
            lblUser.Location = new Point(12, 12);
            lblUser.Name = "lblUser";
            lblUser.Size = new Size(260, 20);
            lblStatus.Location = new Point(12, 32);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(260, 20);
            lblEndDate.Location = new Point(12, 52);
            lblEndDate.Name = "lblEndDate";
            lblEndDate.Size = new Size(260, 20);
            btnRenew.Location = new Point(197, 75);
            btnRenew.Name = "btnRenew";
            btnRenew.Size = new Size(75, 23);
            btnRenew.TabIndex = 0;
            btnRenew.Text = Resources.BTN_RENEW;
            btnRenew.Click += btnRenew_Click;
            ClientSize = new Size(284, 110);
            Controls.Add(lblUser);
            Controls.Add(lblStatus);
            Controls.Add(lblEndDate);
            Controls.Add(btnRenew);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Subscription";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.TRAYICON_MENU_SUBSTATUS;
            ResumeLayout(false);
        }
    }
}
