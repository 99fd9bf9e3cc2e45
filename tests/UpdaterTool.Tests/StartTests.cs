/*
 * Tests of what the program does at start, chosen by what storage holds before Updater is created,
 * and of rebuilding old storage and updating the program itself. Each case writes the user name,
 * password or trial start keys, starts Updater on the UI thread and checks the menu and the window
 * that opened. When a start waits on a modal message box, it is queued with Gui.Start and answered
 * with Gui.Answer.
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
    public class StartTests : Job
    {
        const string LoginMenu = "Login,Exit";
        const string ExpiredMenu = "Purchase,Subscription status,Exit";

        /// <summary>
        /// Empty or wrong credentials, and a trial started 3 days ago, keep the login menu and
        /// form. Account demo gets the expired menu and a MsgToUser with a Renew link. Account
        /// banned keeps the login menu but shows MsgToUser with a support link. A trial started 31
        /// days ago shows ApplicationExpired.
        /// </summary>
        [Theory]
        [InlineData("", "", null, LoginMenu, typeof(LoginForm), "")]
        [InlineData("demo", "wrong", null, LoginMenu, typeof(LoginForm), "")]
        [InlineData("demo", "demo", null, ExpiredMenu, typeof(MsgToUser), "Renew")]
        [InlineData("banned", "banned", null, LoginMenu, typeof(MsgToUser), "Contact support")]
        [InlineData("ann", "", -31, ExpiredMenu, typeof(ApplicationExpired), "")]
        [InlineData("ann", "", -3, LoginMenu, typeof(LoginForm), "")]
        public void StartPicksMenuAndWindowByStoredSignIn(string user, string password, int? trialDays, string menu, Type window, string link)
        {
            Storage.SetStorageKey(Storage.ElementSelect.Username, user);
            Storage.SetStorageKey(Storage.ElementSelect.Password, password);
            // Without a day count, no trial date is written, so the start sees none, since Job
            // deleted the storage folder.
            if (trialDays.HasValue)
            {
                Storage.SetStorageKey(Storage.ElementSelect.TrialStartDate, DateTime.Today.AddDays(trialDays.Value).ToString(Storage.TrialDateFormat, CultureInfo.InvariantCulture));
            }

            Updater main = Start();

            Assert.Equal(menu, Menu(main));
            // Single fails unless exactly one open form has the expected type.
            Form shown = Gui.Run(() => Application.OpenForms.Cast<Form>().Single(f => f.GetType() == window));
            if (link.Length > 0)
            {
                Assert.Equal(link, Gui.Run(() => ((MsgToUser)shown).LnkUrl.Text));
            }
        }

        [Fact]
        public void StartWithoutServerAnswerSaysSo()
        {
            Storage.SetStorageKey(Storage.ElementSelect.Username, "demo");
            // The server is stopped after a user name is stored, so the sign-in at start cannot
            // reach it and must report AUTH_TIMEOUT in a message box.
            StandIn.Stop();

            Gui.Start(() => Start());

            Assert.Equal(Resources.AUTH_TIMEOUT, Gui.Answer(DialogResult.OK));
            // The server is started again before later steps need it.
            StandIn.Start();
        }

        /// <summary>
        /// The cases add comments inside the root or User element, an extra RememberedApplication,
        /// or a second RememberedApplications nested under User. Rebuilding must still keep the
        /// user name, the trial date and AlphaEdit's not-monitored flag. So of the two seeded
        /// programs only BetaPlayer is monitored.
        /// </summary>
        [Theory]
        [InlineData("", "", "")]
        [InlineData("<!-- old -->", "<!-- kept by hand -->", "notes")]
        [InlineData("", "", "<RememberedApplication ApplicationName=\"GammaZip\" Monitored=\"False\" />")]
        [InlineData("", "<Applications><RememberedApplications /></Applications>", "")] // names repeated in another element
        public void OldStorageIsRebuiltKeepingUserAndMonitoredFlags(string inRoot, string inUser, string inApplications)
        {
            Seed("AlphaEdit", "1.0.0");
            Seed("BetaPlayer", "3.0.0");
            Directory.CreateDirectory(Path.GetDirectoryName(Storage.GetStoragePathAndFile()));
            File.WriteAllText(Storage.GetStoragePathAndFile(),
                "<UpdaterTool>" + inRoot + "<StorageVersion Version=\"0.9\" /><User Username=\"ann\" Password=\"pw\" TrialStartDate=\"2026-12-01\">" + inUser + "</User>" +
                "<Applications><RememberedApplications>" + inApplications + "<RememberedApplication ApplicationName=\"AlphaEdit\" Bits=\"64\" Monitored=\"False\" />" +
                "</RememberedApplications></Applications></UpdaterTool>");
            StorageIntegrityChecker checker = new StorageIntegrityChecker();

            // Storage marked version 0.9 is reported as not current until it is rebuilt.
            Assert.False(checker.IsStorageAtLatestVersion);
            checker.RebuildStorage();

            Assert.True(checker.IsStorageAtLatestVersion);
            Assert.Equal("ann", Storage.GetCurrentStoredUser()[StringUtils.Username]);
            Assert.Equal("2026-12-01", Storage.GetStorageKey(Storage.ElementSelect.TrialStartDate));
            Assert.Equal(new[] { "BetaPlayer" }, Storage.GetListOfMonitoredApps().Select(a => a.AppName));
        }

        [Fact]
        public void NewerVersionOnServerIsAskedForAndInstalled()
        {
            Assert.False(ApplicationUpdater.ApplicationRequiresUpdate());
            File.WriteAllText(Path.Combine(StandIn.Data, "version.json"), "{\"version\": \"2.0.0.0\", \"filename\": \"UpdaterTool_2.0.0.0.exe\"}");
            Assert.True(ApplicationUpdater.ApplicationRequiresUpdate());

            Gui.Start(() => Start());
            // Answering No to the update question lets the start go on to the login form.
            Assert.Equal(Resources.APPNEEDSUPDATE, Gui.Answer(DialogResult.No));
            Assert.NotNull(Gui.WaitFor(() => Gui.Form<LoginForm>()));

            Gui.Start(() => Start());
            Gui.Answer(DialogResult.Yes);

            // Answering Yes ends the message loop, and the offered installer file must be in the
            // program's temp folder. Gui.Exited resets its flag when read.
            Gui.WaitFor(() => Gui.Exited ? "exited" : null);
            Assert.True(File.Exists(Path.Combine(Utils.GetAppTempPath(), "UpdaterTool_2.0.0.0.exe")));
        }
    }
}
