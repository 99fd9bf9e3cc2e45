/*
 * Asks the user to confirm exit: Yes hides the tray icon handed to the constructor and closes the
 * application, while No, or Escape through CancelButton, closes only this dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class ConfirmationForm : Form
    {
        private NotifyIcon icon;
        private Label lblMessage;
        private Button btnYes;
        private Button btnNo;

        public Button BtnYes { get { return btnYes; } }
        public Button BtnNo { get { return btnNo; } }

        /// <summary>
        /// The icon must not be null, since btnYes_Click sets its Visible property without checking
        /// it.
        /// </summary>
        public ConfirmationForm(NotifyIcon icon)
        {
            InitializeComponent();
            this.icon = icon;
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
        }

        /// <summary>
        /// The tray icon is hidden first, so it does not linger in the tray after exit.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            icon.Visible = false;
            Utils.CloseApplication();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            lblMessage = new Label();
            btnYes = new Button();
            btnNo = new Button();
            SuspendLayout();
            lblMessage.Location = new Point(12, 15);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(260, 30);
            lblMessage.Text = Resources.EXIT_CONFIRM;
            btnYes.Location = new Point(116, 50);
            btnYes.Name = "btnYes";
            btnYes.Size = new Size(75, 23);
            btnYes.TabIndex = 0;
            btnYes.Text = Resources.BTN_YES;
            btnYes.Click += btnYes_Click;
            btnNo.Location = new Point(197, 50);
            btnNo.Name = "btnNo";
            btnNo.Size = new Size(75, 23);
            btnNo.TabIndex = 1;
            btnNo.Text = Resources.BTN_NO;
            btnNo.Click += btnNo_Click;
            CancelButton = btnNo;
            ClientSize = new Size(284, 85);
            Controls.Add(lblMessage);
            Controls.Add(btnYes);
            Controls.Add(btnNo);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfirmationForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.APP_NAME;
            ResumeLayout(false);
        }
    }
}
