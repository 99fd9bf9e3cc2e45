/*
 * Signs the user in against the server or starts a local trial by building a UserPrincipal from
 * the typed fields and acting on the resulting UserIdentity. An authenticated, unexpired identity
 * closes the form, enables the tray menu and starts the timers. Any other outcome either switches
 * the main form into expired or banned mode and closes, or shows a message box and leaves the form
 * open so the user can try again.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    public class LoginForm : Form
    {
        private Label lblUsername;
        private Label lblPassword;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private Button btnLogin;
        private Button btnTrial;

        public TextBox TxtUsername { get { return txtUsername; } }
        public TextBox TxtPassword { get { return txtPassword; } }
        public Button BtnLogin { get { return btnLogin; } }
        public Button BtnTrial { get { return btnTrial; } }

        public LoginForm()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (txtUsername.Text.Length == 0 || txtPassword.Text.Length == 0)
            {
                MessageBox.Show(Resources.LOGIN_EMPTYFIELDS, Resources.APP_NAME);
                return;
            }

            UserIdentity ui = new UserPrincipal(txtUsername.Text, txtPassword.Text, UserIdentity.LoginType.Server, true).Identity as UserIdentity;

            // IsSubscriptionExpired is nullable, and != true lets both false and null through, so
            // an authenticated identity with no expiry known signs in.
            if (ui.IsAuthenticated && ui.IsSubscriptionExpired != true)
            {
                SignedIn();
            }
            else if (ui.IsAuthenticated || ui.AuthResult == UserIdentity.ResultType.FailAccountExpired)
            {
                // Reached for an authenticated but expired account, or when the server reports the
                // account expired; retrying would not help, so the form closes.
                Updater.EnableExpiredMode();
                Close();
            }
            else if (ui.AuthResult == UserIdentity.ResultType.Banned)
            {
                // The tray menu switches to its banned state and the server's own message and link
                // are shown in MsgToUser.
                Utils.GetMainAppForm().IconTrayMenuBannedUserEnable();
                new MsgToUser(ui.AuthMessage, ui.AuthUrl, ui.AuthUrlText).Show();
                Close();
            }
            else if (ui.AuthResult == UserIdentity.ResultType.NoAuthDone)
            {
                // NoAuthDone gets the timeout message and the form stays open, so the same
                // credentials can be sent again.
                MessageBox.Show(Resources.AUTH_TIMEOUT, Resources.APP_NAME);
            }
            else
            {
                MessageBox.Show(Resources.LOGIN_FAILED, Resources.APP_NAME);
            }
        }

        /// <summary>
        /// The trial start date is written only once, so a trial is never restarted.
        /// </summary>
        private void btnTrial_Click(object sender, EventArgs e)
        {
            if (txtUsername.Text.Length == 0)
            {
                MessageBox.Show(Resources.LOGIN_EMPTYFIELDS, Resources.APP_NAME);
                return;
            }

            if (string.IsNullOrEmpty(Storage.GetStorageKey(Storage.ElementSelect.TrialStartDate)))
            {
                // Written with the invariant culture, so the stored text follows
                // Storage.TrialDateFormat whatever the machine's regional settings are.
                Storage.SetStorageKey(Storage.ElementSelect.TrialStartDate, DateTime.Today.ToString(Storage.TrialDateFormat, CultureInfo.InvariantCulture));
            }

            // A trial identity is built from the username alone, with an empty password.
            UserIdentity ui = new UserPrincipal(txtUsername.Text, string.Empty, UserIdentity.LoginType.Trial, true).Identity as UserIdentity;

            if (ui.IsAuthenticated && ui.IsSubscriptionExpired != true)
            {
                SignedIn();
            }
            else
            {
                // Every trial result other than authenticated and unexpired, including a failed
                // one, is handled as expired.
                Utils.GetMainAppForm().IconTrayMenuExpiredSubscriptionEnable();
                new ApplicationExpired().Show();
                Close();
            }
        }

        /// <summary>
        /// Closes first, so that IsLoginFormOpen is false, then starts the automatic timers.
        /// </summary>
        private void SignedIn()
        {
            Close();
            Utils.GetMainAppForm().IconTrayMenuEnable();
            // The variables go unused; reading each Instance property is what matters, since the
            // first access runs the class's static constructor, which for ExpirationTimer starts
            // it with its first check a few seconds later.
            var updaterTimer = UpdaterTimer.UpdaterTimerInstance;
            var expirationTimer = ExpirationTimer.ExpirationTimerInstance;
        }

        private void InitializeComponent()
        {
            lblUsername = new Label();
            lblPassword = new Label();
            txtUsername = new TextBox();
            txtPassword = new TextBox();
            btnLogin = new Button();
            btnTrial = new Button();
            SuspendLayout();
            lblUsername.Location = new Point(12, 15);
            lblUsername.Name = "lblUsername";
            lblUsername.Size = new Size(82, 20);
            lblUsername.Text = Resources.LOGIN_USERNAME;
            txtUsername.Location = new Point(100, 12);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new Size(200, 20);
            txtUsername.TabIndex = 0;
            lblPassword.Location = new Point(12, 41);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(82, 20);
            lblPassword.Text = Resources.LOGIN_PASSWORD;
            txtPassword.Location = new Point(100, 38);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(200, 20);
            txtPassword.TabIndex = 1;
            btnLogin.Location = new Point(144, 70);
            btnLogin.Name = "btnLogin";
            btnLogin.Size = new Size(75, 23);
            btnLogin.TabIndex = 2;
            btnLogin.Text = Resources.BTN_LOGIN;
            btnLogin.Click += btnLogin_Click;
            btnTrial.Location = new Point(225, 70);
            btnTrial.Name = "btnTrial";
            btnTrial.Size = new Size(75, 23);
            btnTrial.TabIndex = 3;
            btnTrial.Text = Resources.BTN_TRIAL;
            btnTrial.Click += btnTrial_Click;
            AcceptButton = btnLogin;
            ClientSize = new Size(314, 105);
            Controls.Add(lblUsername);
            Controls.Add(txtUsername);
            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            Controls.Add(btnLogin);
            Controls.Add(btnTrial);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.APP_NAME;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
