/*
 * A tray-icon form that drives the updater's user interface: the constructor builds the icon and
 * the full menu, and OnLoad then decides the startup path from the command-line arguments, an
 * offered application update and a stored-credential login. Depending on the login result, the
 * tray menu is swapped between a full menu, a login-only menu, a banned-user menu and an
 * expired-subscription menu. The menu handlers open forms, check connectivity and start update
 * checks through UpdatesManager. Manual checks also adjust the UpdaterTimer singleton so that the
 * first timed check does not repeat a check that just ran.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.Drawing;
using Win32 = Microsoft.Win32;
using UpdaterTool.Forms;

namespace UpdaterTool
{
    public class Updater : Form
    {
        bool _hasAlreadyRunningErrorBalloon;
        NotifyIcon _iconTray;
        ContextMenu _menuTray;
        bool HasActiveBalloon { get; set; }
        public NotifyIcon IconTray { get { return _iconTray; } }
        public ContextMenu MenuTray { get { return _menuTray; } }
        public Updater()
        {
            Name = Utils.AppName; //Fixes GUID registering on Windows Vista+
            _iconTray = new NotifyIcon();
            _iconTray.Text = Properties.Resources.APP_NAME;
            // The resource icon is rescaled to 16 by 16 pixels, the small tray icon size.
            _iconTray.Icon = new Icon(IconManager.GetIconFromResource(Properties.Resources.ICON_default), new Size(16, 16));
            _iconTray.Visible = true;
            _iconTray.BalloonTipShown += new EventHandler(_iconTray_BalloonTipShown);
            _iconTray.BalloonTipClosed += new EventHandler(_iconTray_BalloonTipClosed);
            _iconTray.BalloonTipClicked += new EventHandler(_iconTray_BalloonTipClicked);
            _iconTray.MouseMove += new MouseEventHandler(_iconTray_MouseMove);
            Shown += (sender, e) => Hide(); // a form run by Application.Run is shown after its Load, where it hides itself
            // This full menu is kept in a field so that IconTrayMenuEnable can reuse it; the other
            // menu modes build a fresh ContextMenu on each call.
            _menuTray = new ContextMenu();
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_LASTSCAN, new EventHandler(OnLastScan));
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_VIEWPROGRESS, new EventHandler(OnViewProgress));
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_CHECKUPDATES, new EventHandler(OnCheckUpdates));
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_APPSTATUS, new EventHandler(OnAppStatus));
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_SUBSTATUS, new EventHandler(OnSubStatus));
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_VIEWLOG, new EventHandler(OnViewLog));
            _menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_EXIT, new EventHandler(OnExit));
            
            IconTrayMenuDisable(); //Disable application for login screen, acts as security and UI mechanism
        }

        /// <summary>
        /// Checks wether the app started in automatic mode at Windows Startup
        /// </summary>
        /// <returns>True if launched in Autoupdate state.</returns>
        public static bool IsApplicationStartedWithAutoCheckArgument()
        {
            // GetCommandLineArgs includes the executable path as its first element, so the
            // argument is matched anywhere in the array with exact, case-sensitive string
            // equality.
            var args = Environment.GetCommandLineArgs();

            if (args.Length > 0)
            {
                if (args.Contains(Utils.ApplicationArgument_AutocheckForUpdatesAtStartup))
                {
                    return true;
                }
            }

            return false;
        }

        public void IconTrayMenuDisable()
        {
            // Login-only menu: its login entry goes through OnPopLogin, which reuses an open login
            // form instead of stacking a second one.
            ContextMenu menuTray = new ContextMenu();
            menuTray.MenuItems.Add(Properties.Resources.BTN_LOGIN, new EventHandler(OnPopLogin));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_EXIT, new EventHandler(OnExit));

            _iconTray.ContextMenu = menuTray;
        }

        public void IconTray30Days()
        {
            // The full menu plus a purchase entry wired to OnRenew.
            ContextMenu menuTray = new ContextMenu();
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_LASTSCAN, new EventHandler(OnLastScan));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_VIEWPROGRESS, new EventHandler(OnViewProgress));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_CHECKUPDATES, new EventHandler(OnCheckUpdates));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_APPSTATUS, new EventHandler(OnAppStatus));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_SUBSTATUS, new EventHandler(OnSubStatus));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_VIEWLOG, new EventHandler(OnViewLog));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_EXPIREDMENU_PURCHASE, new EventHandler(OnRenew));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_EXIT, new EventHandler(OnExit));

            _iconTray.ContextMenu = menuTray;
        }

        public void IconTrayMenuBannedUserEnable()
        {
            ContextMenu menuTray = new ContextMenu();
            // Unlike the disabled menu, this login entry calls OnLogin, which always opens a new
            // LoginForm.
            menuTray.MenuItems.Add(Properties.Resources.BTN_LOGIN, new EventHandler(OnLogin));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_EXIT, new EventHandler(OnExit));

            _iconTray.ContextMenu = menuTray;
        }

        public void IconTrayMenuExpiredSubscriptionEnable()
        {
            // This menu allows only renewal, a subscription status view and exit, so update checks
            // cannot be started from the tray.
            ContextMenu menuTray = new ContextMenu();
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_EXPIREDMENU_PURCHASE, new EventHandler(OnRenew));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_SUBSTATUS, new EventHandler(OnSubStatus));
            menuTray.MenuItems.Add(Properties.Resources.TRAYICON_MENU_EXIT, new EventHandler(OnExit));

            _iconTray.ContextMenu = menuTray;
        }

        public void IconTrayMenuEnable()
        {
            _iconTray.ContextMenu = _menuTray;
        }

        public void OnExit(object sender, EventArgs e)
        {
            // Exit is not performed here; the confirmation form receives the tray icon and handles
            // the rest.
            ConfirmationForm obj = new ConfirmationForm(_iconTray);
            obj.Show();
        }

        public void OnLogin(object sender, EventArgs e)
        {
            LoginForm login = new LoginForm();
            login.Show();
        }

        public void OnViewLog(object sender, EventArgs e)
        {
            // The log entry is written before the log is opened, so the viewer already shows this
            // access.
            LoggerActivity log = new LoggerActivity(ActivityImportance.Information, Properties.Resources.LOGGERACTIVITY_OPENEDLOG);
            log.WriteLog();
            log.ViewLog();
        }

        public void OnSubStatus(object sender, EventArgs e)
        {
            // The subscription form is opened only when a connection is reported, because it needs
            // the network.
            if (!UpdaterTool.Utils.IsInternetConnectionAvailable())
            {
                UpdaterTool.Utils.NotifyUserNoInternetAvailable();
                return;
            }

            Subscription sub = new Subscription();
            sub.Show();
        }

        public void OnAppStatus(object sender, EventArgs e)
        {
            //Has we've got a singleton we can make sure just one instance runs, other instances are brought to front
            if (SoftwareSelectionAlreadyOpened() == null)
            {
                // Connectivity and the XML exchange are only attempted when no selection form is
                // open; an open one is just brought forward.
                if (!UpdaterTool.Utils.IsInternetConnectionAvailable())
                {
                    UpdaterTool.Utils.NotifyUserNoInternetAvailable();
                    return;
                }

                UpdaterTool.Storage.SendReceiveXml(); //Perform Update Download first if needed
                SoftwareSelection selectSoftware = new SoftwareSelection();
                selectSoftware.Show();
            }
            else
            {
                BringFormToScreen(SoftwareSelectionAlreadyOpened());
            }

        }

        public static void BringFormToScreen(Form f)
        {
            // A minimized form does not become visible through Focus and BringToFront alone, so
            // its state is restored to Normal as well.
            f.Focus();
            f.BringToFront();
            if (f.WindowState == FormWindowState.Minimized)
            {
                f.WindowState = FormWindowState.Normal;
            }
        }

        static UpdaterTool.Forms.SoftwareSelection SoftwareSelectionAlreadyOpened()
        {
            // The OpenForms name indexer returns null when no form has that name, and the as cast
            // also yields null for a form of another type, so either case means that none is open.
            return Application.OpenForms[Properties.Resources.SOFTWARESELECTION_FORM_NAME] as UpdaterTool.Forms.SoftwareSelection;
        }

        public void OnCheckUpdates(object sender, EventArgs e)
        {
            // A missing identity means that nobody is logged in, so a relogin is tried first; an
            // identity whose subscription has expired switches the tray to expired mode and stops
            // the check.
            UserIdentity ui = UpdaterTool.Utils.GetLoggedUserIdentity();

            if (ui != null)
            {
                if (ui.IsSubscriptionExpired.Value == true)
                {
                    EnableExpiredMode();
                    return;
                }
            }
            else
            {
                if (!AttemptRelogin())
                {
                    return;
                }
            }

            if (UpdatesManager.IsAppBusy()) //2 Check Updates process cannot run at the same time
            {
                return;
            }

            if (!UpdaterTool.Utils.IsInternetConnectionAvailable())
            {
                UpdaterTool.Utils.NotifyUserNoInternetAvailable();
                return;
            }

            // Registration runs again even after a successful relogin, so the stored credentials
            // are authenticated once more right before the check.
            if (DoRegistration(false))
            {
                UpdatesManager manager = new UpdatesManager();
                // Calling into UpdaterTimer also runs its static constructor if it has not run
                // yet, which starts the timer; the flag set here makes the timer's first tick
                // compare against the last logged check instead of checking at once.
                UpdaterTimer.NotifyThatManualUpdateCheckOccured(); //WARN: Caller has control over state to prevent race condition between both timers Elapsed Events. Not ideal, but works.
                manager.CheckForUpdates();
                // SkipInitialDelay replaces the start-up delay with the regular interval, so the
                // next timed check is a full interval away.
                UpdaterTimer.SkipInitialDelay();

                var updaterTimer = UpdaterTimer.UpdaterTimerInstance;
            }

        }

        bool AttemptRelogin()
        {
            bool valid = false;

            // The flag passed to DoRegistration matters only for trial accounts, where a true
            // value also opens the login form after a successful authentication.
            if (String.IsNullOrEmpty(Storage.GetStorageKey(Storage.ElementSelect.Username)))
            {
               valid = DoRegistration(true);
            }
            else
            {
               valid = DoRegistration(false);
            }

            if (!valid)
            {
                MessageBox.Show(Properties.Resources.ERROR_USERINIT, string.Empty, 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return valid;
        }

        /// <summary>
        /// Raises Expired Controller and Updates Tool UI accordingly
        /// </summary>
        public static void EnableExpiredMode()
        {
            string message = Properties.Resources.SUB_EXPIRED_ABORTUPDATE;
            // The expiry is written to the activity log at error level before the user is shown
            // the expired window.
            new LoggerActivity(ActivityImportance.Error, message).WriteLog();
            UpdaterTool.Utils.PopSubscriptionExpiredWindow();
            // This is static, so it reaches the tray icon through the main application form
            // instead of an instance.
            UpdaterTool.Utils.GetMainAppForm().IconTrayMenuExpiredSubscriptionEnable();
        }

        public void OnLastScan(object sender, EventArgs e)
        {
            LoggerTimer logger = new LoggerTimer();
            DateTime latestDateTime = logger.GetLatestDateTime();
            // The pattern gives the current culture's full month name, a two-digit day, a
            // four-digit year and a 24-hour hour without padding.
            string date = latestDateTime.ToString("MMMM dd, yyyy H:mm");
            MessageBox.Show(string.Format(Properties.Resources.LASTCHECKEDFORUPDATE, date), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void OnViewProgress(object sender, EventArgs e)
        {
            var active = UpdatesManager.IsAppBusy();

            // The progress form exists only while a check is running; otherwise the user gets a
            // message that nothing is active.
            if (active)
            {
                UpdatesManager.ViewProgressForm.Show();
            }
            else
            {
                MessageBox.Show(Properties.Resources.UPDATES_NONEACTIVE, string.Empty, 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        UpdaterTool.Forms.ViewProgress ProgressFormAlreadyOpened()
        {
            // This looks the form up by the menu caption resource used as a form name; the result
            // is null when no match is open.
            return Application.OpenForms[Properties.Resources.TRAYICON_MENU_VIEWPROGRESS] as UpdaterTool.Forms.ViewProgress;
        }

        protected override void OnLoad(EventArgs e)
        {
            Icon = IconManager.GetIconFromResource(Properties.Resources.ICON_default);
            Name = UpdaterTool.Utils.AppName;
            // Visibility and taskbar presence are set before base.OnLoad raises Load, so the
            // window is hidden from its first appearance.
            this.Visible = false; //Hide form window.
            this.ShowInTaskbar = false; //Remove from taskbar.
            base.OnLoad(e);

            // A start-up with the auto-check argument enables the full menu at once and goes
            // straight to OnCheckUpdates, which logs in by itself; the app-update offer and the
            // registration below are skipped.
            if (IsApplicationStartedWithAutoCheckArgument())
            {
                UpdaterTool.Utils.GetMainAppForm().IconTrayMenuEnable();
                OnCheckUpdates(this, e);
                return;
            }

            bool updateRequired = ApplicationUpdater.ApplicationRequiresUpdate();

            // If the user declines the update, start-up continues normally on the current version.
            if (updateRequired) //There is new app version available
            {
                if (MessageBox.Show(Properties.Resources.APPNEEDSUPDATE, Properties.Resources.APP_NAME, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    ApplicationUpdater.InitializeAppUpdate(); //Exits app if fails
                    return;
                }
            }

            if (IsApplicationStartedWithNotifyUpdatedArgument())
            {
                // A one-shot timer delays the balloon announcing that the app was updated; its
                // handler stops and closes the timer after the first tick.
                System.Timers.Timer tUpdated = new System.Timers.Timer(UpdaterTool.TimeUtils.GetMiliseconds(5, UpdaterTool.TimeUtils.TimeSelect.Seconds));
                tUpdated.Elapsed += tUpdated_Elapsed;
                tUpdated.Start();
            }

            // A trial login shows the login form inside DoRegistration; the full menu and the
            // timers start here only if IsLoginFormOpen reports no login form open.
            if (DoRegistration(true))
            {
                if (!UpdaterTool.Utils.IsLoginFormOpen())
                {
                    UpdaterTool.Utils.GetMainAppForm().IconTrayMenuEnable();

                    // Reading the instance runs UpdaterTimer's static constructor, which captures
                    // the current SynchronizationContext and starts the timer with the first-check
                    // delay.
                    var updaterTimer = UpdaterTool.UpdaterTimer.UpdaterTimerInstance;
                    var expirationTimer = UpdaterTool.ExpirationTimer.ExpirationTimerInstance;
                }
            }
            else
            {
                // A principal that is not a UserIdentity does nothing. Each result below is tested
                // separately, but AuthResult holds a single value, so at most one branch runs, and
                // any other result shows nothing.
                UserIdentity ui = Thread.CurrentPrincipal.Identity as UserIdentity;

                if (ui != null)
                {
                    if (ui.AuthResult == UserIdentity.ResultType.Banned)
                    {
                        UpdaterTool.Utils.GetMainAppForm().IconTrayMenuBannedUserEnable();
                        // Banned users get the login-only menu plus a message carrying the
                        // server's text and link.
                        MsgToUser obj = new MsgToUser(ui.AuthMessage, ui.AuthUrl, ui.AuthUrlText);
                        obj.Show();
                    }

                    if (ui.AuthResult == UserIdentity.ResultType.FailAccountExpired)
                    {
                        UpdaterTool.Utils.GetMainAppForm().IconTrayMenuExpiredSubscriptionEnable();
                        UpdaterTool.Utils.PopSubscriptionExpiredWindow();
                    }

                    if (ui.AuthResult == UserIdentity.ResultType.TrialExpired)
                    {
                        UpdaterTool.Utils.GetMainAppForm().IconTrayMenuExpiredSubscriptionEnable();
                        ApplicationExpired obj = new ApplicationExpired();
                        obj.Show();
                    }

                    if (ui.AuthResult == UserIdentity.ResultType.NoAuthDone)
                    {
                        MessageBox.Show(Properties.Resources.AUTH_TIMEOUT, string.Empty, MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }

                    if (ui.AuthResult == UserIdentity.ResultType.FailWrongUsernameOrPassword)
                    {
                        LoginForm login = new LoginForm();
                        login.Show();
                    }

                }
            }

        }

        public void OnPurchase(object sender, EventArgs e)
        {
            // Purchase and renew open the same renewal link with the system viewer.
            UpdaterTool.Utils.OpenWithSystemViewer(UpdaterTool.Utils.RenewalLink);
        }

        public void OnRenew(object sender, EventArgs e)
        {
            UpdaterTool.Utils.OpenWithSystemViewer(UpdaterTool.Utils.RenewalLink);
        }

        public void OnPopLogin(object sender, EventArgs e)
        {
            // A second login form is never stacked: an open one is looked up by the name
            // LoginForm, restored and focused.
            if (!UpdaterTool.Utils.IsLoginFormOpen())
            {
                LoginForm login = new LoginForm();
                login.Show();
            }
            else
            {
                LoginForm login = Application.OpenForms["LoginForm"] as LoginForm;
                login.WindowState = FormWindowState.Normal;
                login.Focus();
            }
        }

        public void _iconTray_BalloonTipClicked(object sender, EventArgs e)
        {
            // Only expiration balloons open the renewal link when clicked; other balloon types
            // ignore clicks.
            if (BalloonTip.BalType == BalloonTip.BalloonType.Expiration)
            {
                UpdaterTool.Utils.OpenWithSystemViewer(UpdaterTool.Utils.RenewalLink);
                //Reset to notification type to prevent browser on each click
                BalloonTip.BalType = BalloonTip.BalloonType.Notification;
            }
        }

        bool IsApplicationStartedWithNotifyUpdatedArgument()
        {
            var args = Environment.GetCommandLineArgs();

            if (args.Length > 0)
            {
                if (args.Contains(UpdaterTool.Utils.ApplicationArgument_NotifyApplicationIsUpdated))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread; the
        /// balloon is requested from there.
        /// </summary>
        void tUpdated_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer t = sender as System.Timers.Timer;
            BalloonTip.NotifyUser(Properties.Resources.APP_UPDATED, BalloonTip.BalloonType.Notification);

            // Stopping and closing the timer in its own handler makes the notification fire once.
            t.Stop();
            t.Close();
        }

        static bool DoRegistration(bool withLoginForm)
        {
            bool valid = false;
            // The login type is chosen from the stored credentials: a stored trial start date
            // means a trial login, and no date means a server login.
            StringDictionary credentials = Storage.GetCurrentStoredUser();

            // With no stored username, the login form is shown and false is returned.
            if (!String.IsNullOrEmpty(credentials[StringUtils.Username]))
            {
                UserIdentity.LoginType loginType;

                if (String.IsNullOrEmpty(credentials[StringUtils.TrialStartDate]))
                {
                    loginType = UserIdentity.LoginType.Server;
                }
                else
                {
                    loginType = UserIdentity.LoginType.Trial;
                }

                UserPrincipal userPrincipal = new UserPrincipal(credentials[StringUtils.Username], credentials[StringUtils.Password], loginType, false);

                if (userPrincipal.Identity.IsAuthenticated)
                {
                    // IsSubscriptionExpired is nullable; an authenticated identity is expected to
                    // carry a value here.
                    if (!(userPrincipal.Identity as UserIdentity).IsSubscriptionExpired.Value)
                    {
                        valid = true; //Goto Authenticated Setup State
                    }
                    else
                    {
                        // An expired subscription pops the expired window and returns false
                        // without opening a login form.
                        UpdaterTool.Utils.PopSubscriptionExpiredWindow();
                        return false;
                    }

                    // For a trial account the login form is shown even though true is returned,
                    // when the caller asks for it.
                    if (withLoginForm && loginType == UserIdentity.LoginType.Trial)
                    {
                        LoginForm login = new LoginForm();
                        login.Show();
                    }
                }

            }
            else
            {
                LoginForm login = new LoginForm();
                login.Show();
            }

            // An identity that fails to authenticate returns false silently; OnLoad then reads the
            // thread principal to pick a response.
            return valid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the icon and the constructor-built menu are disposed here; disposing the
                // icon removes it from the tray.
                _iconTray.Dispose();
                _menuTray.Dispose();
            }
            base.Dispose(disposing);
        }

        private void _iconTray_BalloonTipClosed(object sender, EventArgs e)
        {
            HasActiveBalloon = false;
        }

        private void _iconTray_BalloonTipShown(object sender, EventArgs e)
        {
            HasActiveBalloon = true;
        }

        public bool HasAlreadyRunningErrorBalloon
        {
            get { return _hasAlreadyRunningErrorBalloon; }
            // Every assignment, true or false, starts its own timer that clears the flag after the
            // balloon display time, so a true value lapses back to false on its own.
            set
            {
                System.Timers.Timer t = new System.Timers.Timer();
                t.Elapsed += new ElapsedEventHandler(errorBalloonTimer_Elapsed);
                t.Interval = BalloonTip.BalloonTipTimerInMiliseconds;
                t.Start();
                _hasAlreadyRunningErrorBalloon = value;
            }
        }

        private void errorBalloonTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _hasAlreadyRunningErrorBalloon = false;
            System.Timers.Timer t = sender as System.Timers.Timer;
            // Closing the timer in its handler stops further ticks, since a System.Timers.Timer
            // repeats by default.
            t.Close();
        }

        private void _iconTray_MouseMove(object sender, MouseEventArgs e)
        {
            
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Updater
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = UpdaterTool.Utils.AppName;
            this.ResumeLayout(false);

        }
    }
}
