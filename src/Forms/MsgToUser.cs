/*
 * Shows a message supplied by the server with a link under it; clicking the link opens the stored
 * URL in the system's viewer and does nothing when that URL is null or empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class MsgToUser : Form
    {
        private Label lblMessage;
        private LinkLabel lnkUrl;
        private string url;

        public LinkLabel LnkUrl { get { return lnkUrl; } }

        public MsgToUser(string message, string url, string urlText)
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
            this.url = url;
            lblMessage.Text = message;
            // The link's visible text and its target may differ: the target is kept in the url
            // field, not in the label's Links.
            lnkUrl.Text = urlText;
        }

        private void lnkUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Utils.OpenWithSystemViewer(url);
            }
        }

        private void InitializeComponent()
        {
            lblMessage = new Label();
            lnkUrl = new LinkLabel();
            SuspendLayout();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(360, 60);
            lnkUrl.Location = new Point(12, 80);
            lnkUrl.Name = "lnkUrl";
            lnkUrl.Size = new Size(360, 20);
            lnkUrl.TabIndex = 0;
            lnkUrl.LinkClicked += lnkUrl_LinkClicked;
            ClientSize = new Size(384, 107);
            Controls.Add(lblMessage);
            Controls.Add(lnkUrl);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MsgToUser";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.APP_NAME;
            ResumeLayout(false);
        }
    }
}
