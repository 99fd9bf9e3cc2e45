/*
 * Tests of signing in, of the trial period and of the subscription's expiry, each starting from
 * the empty storage, log and registry that Job's constructor leaves. They drive the tray Updater
 * on the UI thread through Gui: fill LoginForm fields, click its buttons or call menu handlers
 * directly. Then they read back the tray menu's item texts, keys kept by Storage, the forms that
 * are open and the lines of the opened-links log. Trial dates are written in
 * Storage.TrialDateFormat, so a test can move the stored start by whole days relative to today.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UpdaterTool.Forms;
using UpdaterTool.Properties;
using Xunit;

namespace UpdaterTool.Tests
{
    public class SignInTests : Job
    {
        const string FullMenu = "Last scan,View progress,Check for updates,App status,Subscription status,View log,Exit";

        /// <summary>
        /// Today plus the given days in the stored trial format; for example Today(-31) is the date
        /// 31 days ago. The invariant culture keeps the text the same on any machine.
        /// </summary>
        static string Today(int days)
        {
            return DateTime.Today.AddDays(days).ToString(Storage.TrialDateFormat, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void TrialGivesFullMenuAndIsNeverRestarted()
        {
            Updater main = StartTrial();

            Assert.Equal(FullMenu, Menu(main));
            Assert.Null(Gui.Form<LoginForm>());
            // A first trial stores today as its start date.
            Assert.Equal(Today(0), Storage.GetStorageKey(Storage.ElementSelect.TrialStartDate));

            // Moving the start 31 days back puts the trial past its end. Asking for a trial again
            // must keep that date and show ApplicationExpired instead of starting a new trial.
            Storage.SetStorageKey(Storage.ElementSelect.TrialStartDate, Today(-31));
            Gui.Run(() => main.OnLogin(null, EventArgs.Empty));
            Gui.Run(() =>
            {
                Gui.Form<LoginForm>().TxtUsername.Text = "ann";
                Gui.Form<LoginForm>().BtnTrial.PerformClick();
            });

            Assert.Equal(Today(-31), Storage.GetStorageKey(Storage.ElementSelect.TrialStartDate));
            Assert.NotNull(Gui.Form<ApplicationExpired>());
        }

        [Theory]
        [InlineData("", "demo", "LOGIN_EMPTYFIELDS")]
        [InlineData("demo", "wrong", "LOGIN_FAILED")]
        public void LoginRefusesAndStaysOpen(string user, string password, string message)
        {
            Start();
            LoginForm login = Gui.Form<LoginForm>();
            // The login click opens a modal message box that holds the UI thread. The click is
            // therefore queued with BeginInvoke, and Gui.Answer presses OK from the test thread
            // and returns the box's text.
            Gui.Start(() =>
            {
                login.TxtUsername.Text = user;
                login.TxtPassword.Text = password;
                login.BtnLogin.PerformClick();
            });

            // A refused login shows the resource message named by the case, leaves the form open
            // and stores no user name.
            Assert.Equal(Resources.ResourceManager.GetString(message), Gui.Answer(DialogResult.OK));
            Assert.True(Gui.Run(() => login.Visible));
            Assert.Equal(string.Empty, Storage.GetStorageKey(Storage.ElementSelect.Username));
        }

        [Fact]
        public void KnownAccountWithExpiredSubscriptionGetsExpiredMode()
        {
            Updater main = Start();
            Gui.Run(() =>
            {
                Gui.Form<LoginForm>().TxtUsername.Text = "demo";
                Gui.Form<LoginForm>().TxtPassword.Text = "demo";
                Gui.Form<LoginForm>().BtnLogin.PerformClick();
            });

            // A known account whose subscription has ended gets only the three-item expired menu,
            // yet its name is still stored.
            Assert.Equal("Purchase,Subscription status,Exit", Menu(main));
            Assert.Equal("demo", Storage.GetStorageKey(Storage.ElementSelect.Username));
            Assert.True(Utils.GetLoggedUserIdentity().IsSubscriptionExpired.Value);
        }

        [Fact]
        public void SubscriptionStatusShowsTrialEnd()
        {
            Updater main = StartTrial();

            Gui.Run(() => main.OnSubStatus(null, EventArgs.Empty));

            Subscription sub = Gui.Form<Subscription>();
            // A trial ends 30 days after today, shown in the current culture's short date pattern.
            Assert.Contains(DateTime.Today.AddDays(30).ToString("d"), Gui.Run(() => sub.LblEndDate.Text));
            Assert.Contains(LicenseStatus.Trial.ToString(), Gui.Run(() => sub.LblStatus.Text));
        }

        [Fact]
        public void PurchaseAndExpirationBalloonOpenRenewalLink()
        {
            Updater main = StartTrial();

            Gui.Run(() => main.OnRenew(null, EventArgs.Empty));
            // BalType is static and is read by the click handler, so it is set before each click
            // to choose the branch. Three actions run, but the log must hold exactly two links:
            // the Notification click opens none.
            BalloonTip.BalType = BalloonTip.BalloonType.Notification;
            Gui.Run(() => main._iconTray_BalloonTipClicked(null, EventArgs.Empty));
            BalloonTip.BalType = BalloonTip.BalloonType.Expiration;
            Gui.Run(() => main._iconTray_BalloonTipClicked(null, EventArgs.Empty));

            Assert.Equal(new[] { Utils.RenewalLink, Utils.RenewalLink }, Gui.WaitFor(() => OpenedLinks(2)));
        }

        [Fact]
        public void ExpiryWatchShowsTrialPeriodThenExpiredMode()
        {
            Updater main = StartTrial();

            // The expiry check is called directly, because Gui stopped ExpirationTimer. With a
            // trial started today it reports 30 days left, adds Purchase before Exit and marks the
            // balloon as Expiration.
            ExpirationTimer.CheckExpiration();

            Assert.Equal("Last scan,View progress,Check for updates,App status,Subscription status,View log,Purchase,Exit", Menu(main));
            Assert.Equal(string.Format(Resources.TRIAL_DAYSLEFT, 30), Balloon(main));
            Assert.Equal(BalloonTip.BalloonType.Expiration, BalloonTip.BalType);

            // An end date of now makes the subscription expired. The same check then switches to
            // the expired menu, shows MsgToUser and logs the abort message.
            Utils.GetLoggedUserIdentity().SubscriptionEndDate = DateTime.Now;
            ExpirationTimer.CheckExpiration();

            Assert.Equal("Purchase,Subscription status,Exit", Menu(main));
            Assert.NotNull(Gui.Form<MsgToUser>());
            Assert.Contains(Resources.SUB_EXPIRED_ABORTUPDATE, ActivityLog());
        }

        /// <summary>
        /// Trial start relative to today: 29 days ago is still valid, 30 days ago has expired and a
        /// start 2 days ahead is refused as well. Building the UserPrincipal runs the trial check
        /// without any form.
        /// </summary>
        [Theory]
        [InlineData(-29, true)]
        [InlineData(-30, false)]
        [InlineData(2, false)]
        public void TrialLastsThirtyDaysFromItsStart(int startDays, bool valid)
        {
            Storage.SetStorageKey(Storage.ElementSelect.TrialStartDate, Today(startDays));

            UserIdentity identity = (UserIdentity)new UserPrincipal("ann", string.Empty, UserIdentity.LoginType.Trial, false).Identity;

            Assert.Equal(valid, identity.IsAuthenticated);
            Assert.Equal(valid ? UserIdentity.ResultType.Success : UserIdentity.ResultType.TrialExpired, identity.AuthResult);
        }

        /// <summary>
        /// Reads the file named by XDG_OPEN_LOG, one opened link per line; a missing file counts as
        /// none. It returns null until there are at least count lines, which keeps Gui.WaitFor
        /// polling.
        /// </summary>
        internal static string[] OpenedLinks(int count)
        {
            string[] lines = File.Exists(OpenedLog) ? File.ReadAllLines(OpenedLog) : new string[0];
            return lines.Length >= count ? lines : null;
        }
    }
}
