using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using UpdaterTool.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool
{
    public static class Utils
    {
        public const string AppName = "UpdaterTool";
        public const string ApplicationArgument_AutocheckForUpdatesAtStartup = "/autocheck";
        public const string ApplicationArgument_NotifyApplicationIsUpdated = "/updated";
        public const string Win32RegistryString = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string Win64RegistryString = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        const string SubscriptionExpiredFormName = "SubscriptionExpired";
        public static readonly double TimeToDelayFirstUpdateCheckInMiliseconds = TimeUtils.GetMiliseconds(5, TimeUtils.TimeSelect.Minutes);
        public static readonly double TimeBetweenRegularChecksInMiliseconds = TimeUtils.GetMiliseconds(4, TimeUtils.TimeSelect.Hours);

        /// <summary>
        /// The update server's address, from the ServerPath setting; ends with a slash.
        /// </summary>
        public static string ServerPath
        {
            get { return ConfigurationManager.AppSettings["ServerPath"]; }
        }

        public static string RenewalLink
        {
            get { return ServerPath + "updater/renew"; }
        }

        public static string RemoveNumbers(string text)
        {
            return Regex.Replace(text, "[0-9]", string.Empty);
        }

        /// <summary>
        /// Greater than zero when the server's version is newer than the local one.
        /// </summary>
        /// <exception cref="ArgumentException">a version is not numeric</exception>
        public static int CompareVersions(string serverVersion, string localVersion)
        {
            try
            {
                return new ApplicationDetailComparer().Compare(new ApplicationDetail { Version = serverVersion }, new ApplicationDetail { Version = localVersion });
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new ArgumentException(e.Message, e);
            }
        }

        public static double ConvertBytesToMegabytes(long bytes)
        {
            return bytes / 1024d / 1024d;
        }

        /// <summary>
        /// True when the update server answers.
        /// </summary>
        public static bool IsInternetConnectionAvailable()
        {
            try
            {
                WebRequest request = WebRequest.Create(ServerPath);
                request.Timeout = 10000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// One balloon for a run of failed checks: the main form's flag clears itself after the
        /// balloon's duration.
        /// </summary>
        public static void NotifyUserNoInternetAvailable()
        {
            Updater main = GetMainAppForm();
            if (main != null && !main.HasAlreadyRunningErrorBalloon)
            {
                main.HasAlreadyRunningErrorBalloon = true;
                BalloonTip.NotifyUser(Resources.NO_INTERNET, BalloonTip.BalloonType.Notification);
            }
        }

        /// <summary>
        /// The identity of the last successful sign-in, from any thread; null before one.
        /// </summary>
        public static UserIdentity GetLoggedUserIdentity()
        {
            return UserPrincipal.LoggedIdentity;
        }

        public static void PopSubscriptionExpiredWindow()
        {
            RunOnMainForm(delegate
            {
                if (Application.OpenForms[SubscriptionExpiredFormName] == null)
                {
                    MsgToUser expired = new MsgToUser(Resources.SUB_EXPIRED, RenewalLink, Resources.BTN_RENEW);
                    expired.Name = SubscriptionExpiredFormName;
                    expired.Show();
                }
            });
        }

        public static Updater GetMainAppForm()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is Updater)
                {
                    return (Updater)form;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the action on the main form's thread, or here when there is no main form.
        /// </summary>
        internal static void RunOnMainForm(MethodInvoker action)
        {
            Updater main = GetMainAppForm();
            if (main != null && main.InvokeRequired)
            {
                main.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public static bool IsLoginFormOpen()
        {
            return Application.OpenForms["LoginForm"] != null;
        }

        public static bool IsAppInDebugMode()
        {
            AssemblyConfigurationAttribute configuration = typeof(Utils).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>();
            return configuration != null && configuration.Configuration == "Debug";
        }

        /// <summary>
        /// Opens a file or a link with the system's viewer. Mono's shell execute does not hand
        /// such targets on to the desktop's opener, so there the opener is started by name.
        /// </summary>
        public static void OpenWithSystemViewer(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", "\"" + target + "\"");
            }
            else
            {
                Process.Start(target);
            }
        }

        public static void CloseApplication()
        {
            Application.Exit();
        }

        public static bool IsUserWindowsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string GetAppExePath()
        {
            return Application.ExecutablePath;
        }

        /// <summary>
        /// The folder where setups are downloaded; created when missing.
        /// </summary>
        public static string GetAppTempPath()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), AppName)).FullName;
        }
    }

    public static class TimeUtils
    {
        public enum TimeSelect
        {
            Seconds, Minutes, Hours, Days
        }

        public static double GetMiliseconds(int amount, TimeSelect timeSelect)
        {
            switch (timeSelect)
            {
                case TimeSelect.Minutes: return TimeSpan.FromMinutes(amount).TotalMilliseconds;
                case TimeSelect.Hours: return TimeSpan.FromHours(amount).TotalMilliseconds;
                case TimeSelect.Days: return TimeSpan.FromDays(amount).TotalMilliseconds;
                default: return TimeSpan.FromSeconds(amount).TotalMilliseconds;
            }
        }
    }

    /// <summary>
    /// Keys of Storage.GetCurrentStoredUser, the same as the stored attribute names.
    /// </summary>
    public static class StringUtils
    {
        public const string Username = "Username";
        public const string Password = "Password";
        public const string TrialStartDate = "TrialStartDate";
    }
}
