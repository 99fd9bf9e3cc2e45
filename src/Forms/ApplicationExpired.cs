/*
 * A fixed-size dialog saying the trial or subscription has expired, with one button that opens
 * Utils.RenewalLink in the system's default handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class ApplicationExpired : Form
    {
        private Label lblMessage;
        private Button btnPurchase;

        public ApplicationExpired()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
        }

        private void btnPurchase_Click(object sender, EventArgs e)
        {
            Utils.OpenWithSystemViewer(Utils.RenewalLink);
        }

        private void InitializeComponent()
        {
            lblMessage = new Label();
            btnPurchase = new Button();
            SuspendLayout();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(300, 45);
            lblMessage.Text = Resources.TRIAL_EXPIRED;
            btnPurchase.Location = new Point(237, 62);
            btnPurchase.Name = "btnPurchase";
            btnPurchase.Size = new Size(75, 23);
            btnPurchase.TabIndex = 0;
            btnPurchase.Text = Resources.TRAYICON_EXPIREDMENU_PURCHASE;
            btnPurchase.Click += btnPurchase_Click;
            ClientSize = new Size(324, 97);
            Controls.Add(lblMessage);
            Controls.Add(btnPurchase);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ApplicationExpired";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.APP_NAME;
            ResumeLayout(false);
        }
    }
}
