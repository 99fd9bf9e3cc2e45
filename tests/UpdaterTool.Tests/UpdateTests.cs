/*
 * End-to-end update checks. Seed writes installed versions to the Uninstall registry, and files in
 * StandIn.Data set what the server offers. The installers run are the Setup program, which, named
 * NAME_VERSION.exe and given /S, records that name and version in the Uninstall key, so Installed
 * then reads the new version. Tests start a trial, call OnCheckUpdates on the UI thread and check
 * installed versions, balloon text, activity log lines, the UpdateResult list and the server's
 * download counter.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using UpdaterTool.Forms;
using UpdaterTool.Properties;
using Xunit;

namespace UpdaterTool.Tests
{
    public class UpdateTests : Job
    {
        /// <summary>
        /// Reads the server's per-program counter JSON; a name missing from it casts to null and
        /// counts as 0.
        /// </summary>
        static int Count(string name)
        {
            return (int?)JObject.Parse(StandIn.Get("updater/api/softwareCounter"))[name] ?? 0;
        }

        static void CheckForUpdates(Updater main)
        {
            Gui.Run(() => main.OnCheckUpdates(null, EventArgs.Empty));
        }

        [Fact]
        public void CheckInstallsNewerVersionsThenFindsAllUpToDate()
        {
            Seed("AlphaEdit", "1.0.0");
            Seed("BetaPlayer", "3.0.0");
            Seed("GammaZip", "9.2.0");
            // The counts are read before the check, so the assertion can expect exactly one more
            // download for each installed update.
            int alphaCount = Count("AlphaEdit"), betaCount = Count("BetaPlayer");
            Updater main = StartTrial();

            CheckForUpdates(main);

            UpdateResult result = Gui.WaitFor(() => Gui.Form<UpdateResult>());
            Assert.Equal("2.1.0", Installed("AlphaEdit"));
            Assert.Equal("3.5.0", Installed("BetaPlayer"));
            Assert.Equal(Resources.INSTALL_END_MSG, Balloon(main));
            Assert.Contains(string.Format(Resources.DOWNLOADFILE_SUCCESSFULINSTALL, "AlphaEdit", "2.1.0", "64"), ActivityLog());
            Assert.Contains(string.Format(Resources.DOWNLOADFILE_SUCCESSFULINSTALL, "BetaPlayer", "3.5.0", "64"), ActivityLog());
            // GammaZip's installed version is not older than the offer, so it is logged as already
            // the latest and not counted.
            Assert.Contains(string.Format(Resources.INSTALLATION_ALREADYLATESTPRESENT, "GammaZip", "64"), ActivityLog());
            Assert.Equal(new[] { alphaCount + 1, betaCount + 1 }, new[] { Count("AlphaEdit"), Count("BetaPlayer") });
            // Column 3 of each result row holds the status text; the names marked updated are
            // collected.
            string[] updated = Gui.Run(() => result.LvResults.Items.Cast<ListViewItem>()
                .Where(i => i.SubItems[3].Text == Resources.UPDATERESULT_UPDATED).Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "AlphaEdit", "BetaPlayer" }, updated.OrderBy(n => n));
            Assert.Equal(Resources.ICONSTATUS_ALLAPPSUPDATED, Gui.Run(() => main.IconTray.Text));

            CheckForUpdates(main);

            // A second check finds nothing left to update.
            Assert.Equal(Resources.UPDATES_NONE, Balloon(main));
        }

        [Fact]
        public void ProgramWithoutSilentSwitchIsLoggedAsFailed()
        {
            Seed("DeltaView", "1.0.0");
            Updater main = StartTrial();

            CheckForUpdates(main);

            // The installer offered for DeltaView is not given the silent switch, so the balloon
            // reports one failure, the log records it and the version stays 1.0.0.
            WaitForBalloon(main, string.Format(Resources.INSTALL_END_MSG_SOMEFAILED, 1));
            Assert.Contains(string.Format(Resources.INSTALL_APPDIDNOTINSTALLPROPERLY, "DeltaView", -1, "64"), ActivityLog());
            Assert.Equal("1.0.0", Installed("DeltaView"));
        }

        /// <summary>
        /// Each case replaces apps.json with a single Notepad++ offer of 8.6.0 run with /S. The
        /// plus signs change under URL encoding. A failing alternative link still installs through
        /// the main path, while a path the server does not serve leaves 8.5.
        /// </summary>
        [Theory]
        [InlineData("updater/fl?fl=Notepad++_8.6.0.exe", "", "8.6.0")] // a name that URL encoding changes
        [InlineData("files/Notepad++_8.6.0.exe", "", "8.6.0")] // a plain file path, answered without Content-Disposition
        [InlineData("updater/fl?fl=Notepad++_8.6.0.exe", "nofiles/Notepad++_8.6.0.exe", "8.6.0")] // an alternative link that fails
        [InlineData("nofiles/Notepad++_8.6.0.exe", "", "8.5")] // a path the server does not serve
        public void DownloadFromEachServerPathInstallsOrReportsTheFailure(string filename, string altPath, string installed)
        {
            Seed("Notepad++", "8.5");
            File.WriteAllText(Path.Combine(StandIn.Data, "apps.json"), new JArray(new JObject(new JProperty("id", 5), new JProperty("name", "Notepad++"),
                new JProperty("version", "8.6.0"), new JProperty("bits", "64"), new JProperty("filename", filename), new JProperty("alt_path", altPath), new JProperty("modifiers", "/S"))).ToString());
            Updater main = StartTrial();

            CheckForUpdates(main);

            // An expected version of 8.5 marks the failing case, which reports one failure in the
            // balloon.
            WaitForBalloon(main, installed == "8.5" ? string.Format(Resources.INSTALL_END_MSG_SOMEFAILED, 1) : Resources.INSTALL_END_MSG);
            Assert.Equal(installed, Installed("Notepad++"));
        }

        [Fact]
        public void CheckWithServerStoppedSaysThereIsNoConnection()
        {
            Updater main = StartTrial();
            // The server stops only after the trial started, so the check itself is what meets no
            // connection and sets the NO_INTERNET balloon.
            StandIn.Stop();

            CheckForUpdates(main);

            StandIn.Start();
            Assert.Equal(Resources.NO_INTERNET, Balloon(main));
        }

        [Fact]
        public void ViewProgressShowsRunningUpdateAndCancelStopsIt()
        {
            Seed("BetaPlayer", "3.0.0");
            Updater main = StartTrial();

            // One UI-thread call keeps the update running while its progress form is checked and
            // cancelled. Cancelling must log the user's abort, keep the old version and close
            // ViewProgress.
            Gui.Run(() =>
            {
                CheckAndViewProgress(main);
                Assert.True(UpdatesManager.ViewProgressForm.Visible);
                UpdatesManager.ViewProgressForm.BtnCancel.PerformClick();
            });

            Gui.WaitFor(() => UpdatesManager.IsAppBusy() ? null : "done");
            Assert.Contains(Resources.USERABORT, ActivityLog());
            Assert.Equal("3.0.0", Installed("BetaPlayer"));
            Assert.Null(Gui.Form<ViewProgress>());
        }

        [Fact]
        public void ViewProgressWithoutUpdateSaysNoneIsRunning()
        {
            Updater main = StartTrial();

            // With no update running, viewing progress shows a modal box, so the call is queued
            // and answered from the test thread.
            Gui.Start(() => main.OnViewProgress(null, EventArgs.Empty));

            Assert.Equal(Resources.UPDATES_NONEACTIVE, Gui.Answer(DialogResult.OK));
        }

        [Fact]
        public void AppStatusSelectionDecidesWhatTheNextCheckUpdates()
        {
            Seed("AlphaEdit", "1.0.0");
            Updater main = StartTrial();
            Gui.Run(() => main.OnAppStatus(null, EventArgs.Empty));
            SoftwareSelection selection = Gui.Form<SoftwareSelection>();
            Gui.Run(() =>
            {
                // The list holds four programs. Unchecking installed AlphaEdit and checking
                // uninstalled BetaPlayer, then saving, must carry to the reopened list and to the
                // next check.
                Assert.Equal(4, selection.ClbApps.Items.Count);
                selection.ClbApps.SetItemChecked(0, false); // AlphaEdit, installed
                selection.ClbApps.SetItemChecked(1, true); // BetaPlayer, not installed
                selection.BtnSave.PerformClick();
            });

            Gui.Run(() => main.OnAppStatus(null, EventArgs.Empty));
            selection = Gui.Form<SoftwareSelection>();
            Assert.Equal(new[] { 1 }, Gui.Run(() => selection.ClbApps.CheckedIndices.Cast<int>().ToArray()));

            CheckForUpdates(main);

            UpdateResult result = Gui.WaitFor(() => Gui.Form<UpdateResult>());
            Assert.Equal("3.5.0", Installed("BetaPlayer"));
            Assert.Equal("1.0.0", Installed("AlphaEdit"));
            // AlphaEdit stays at 1.0.0 and its result row shows an empty status.
            Assert.Equal(new[] { "AlphaEdit", string.Empty }, Gui.Run(() => new[] { result.LvResults.Items[0].Text, result.LvResults.Items[0].SubItems[3].Text }));
        }

        [Fact]
        public void LastScanShowsTimeOfLastCheck()
        {
            Updater main = StartTrial();
            CheckForUpdates(main);

            Gui.Start(() => main.OnLastScan(null, EventArgs.Empty));

            // The expected text uses the current minute, so the check and this answer must fall
            // within the same minute.
            Assert.Equal(string.Format(Resources.LASTCHECKEDFORUPDATE, DateTime.Now.ToString("MMMM dd, yyyy H:mm")), Gui.Answer(DialogResult.OK));
        }
    }
}
