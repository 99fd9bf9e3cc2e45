/*
 * Tests of tray menu actions that open the log or exit, of reading installed programs from the
 * Uninstall registry keys, and of version comparison. Job.Seed writes each program as a
 * DisplayName and DisplayVersion under the chosen key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UpdaterTool.Forms;
using UpdaterTool.Properties;
using Xunit;

namespace UpdaterTool.Tests
{
    public class ToolTests : Job
    {
        [Fact]
        public void ViewLogOpensTheActivityLog()
        {
            Updater main = StartTrial();

            Gui.Run(() => main.OnViewLog(null, EventArgs.Empty));

            // Viewing the log opens the activity log's path, recorded in the opened-links file,
            // and logs an Information entry about it.
            Assert.Equal(new[] { LoggerActivity.LogPathAndFile }, Gui.WaitFor(() => SignInTests.OpenedLinks(1)));
            Assert.Contains("[Information] " + Resources.LOGGERACTIVITY_OPENEDLOG, ActivityLog());
        }

        [Fact]
        public void ExitAsksAndOnlyYesEndsTheProgram()
        {
            Updater main = StartTrial();

            Gui.Run(() => main.OnExit(null, EventArgs.Empty));
            // Answering No closes the confirmation and keeps the tray icon visible.
            Gui.Run(() => Gui.Form<ConfirmationForm>().BtnNo.PerformClick());

            Assert.Null(Gui.Form<ConfirmationForm>());
            Assert.True(Gui.Run(() => main.IconTray.Visible));

            Gui.Run(() => main.OnExit(null, EventArgs.Empty));
            Gui.Run(() => Gui.Form<ConfirmationForm>().BtnYes.PerformClick());

            // Answering Yes ends the message loop and hides the tray icon.
            Gui.WaitFor(() => Gui.Exited ? "exited" : null);
            Assert.False(main.IconTray.Visible);
        }

        [Fact]
        public void ExitEndsTheProgramWhileAnUpdateShowsItsProgress()
        {
            Seed("BetaPlayer", "3.0.0");
            Updater main = StartTrial();

            // The steps run in one UI-thread call, so the update started by CheckAndViewProgress
            // is still running when exit is confirmed; the loop must end all the same.
            Gui.Run(() =>
            {
                CheckAndViewProgress(main);
                main.OnExit(null, EventArgs.Empty);
                Gui.Form<ConfirmationForm>().BtnYes.PerformClick();
            });

            Assert.Equal("exited", Gui.WaitFor(() => Gui.Exited ? "exited" : null));
        }

        [Fact]
        public void InstalledProgramsAreReadFromUninstallKeysAndMergedByName()
        {
            Seed("AlphaEdit", "1.0.0");
            Seed("Tool 2", "9.0", Utils.Win64RegistryString); // read first on a 64-bit system
            Seed("Tool 2", "10.0");
            Seed("Tool 3", "9.5");

            List<ApplicationDetail> installed = SystemInfoUtils.GetListOfInstalledApps();

            // Both names come back as "Tool " and merge into one entry, whose version must be
            // 10.0.
            Assert.Equal(new[] { "AlphaEdit", "Tool " }, installed.Select(a => a.Name).OrderBy(n => n));
            Assert.Equal("10.0", installed.Single(a => a.Name == "Tool ").Version);
            // The string form ends each name with a newline, so splitting it leaves one empty
            // entry.
            Assert.Equal(new[] { "", "AlphaEdit", "Tool " }, SystemInfoUtils.GetStringOfInstalledApps().Split('\n').OrderBy(n => n));
            Assert.Contains("Is 64bit OS: True; ", SystemInfoUtils.GetSystemInfoString());
        }

        /// <summary>
        /// Only the sign is checked. "1,5" must equal "1.5", so a comma separates parts as well.
        /// "1.10" above "1.9" shows parts compare as numbers.
        /// </summary>
        [Theory]
        [InlineData("2.1.0", "1.9", 1)]
        [InlineData("1,5", "1.5", 0)]
        [InlineData("1.10", "1.9", 1)]
        public void CompareVersionsTellsWhenTheServerIsNewer(string server, string local, int sign)
        {
            Assert.Equal(sign, Math.Sign(Utils.CompareVersions(server, local)));
        }

        [Fact]
        public void NonNumericVersionsThrowArgumentException()
        {
            // Any ArgumentException subtype passes.
            Assert.ThrowsAny<ArgumentException>(() => Utils.CompareVersions("beta", "1.0"));
        }
    }
}
