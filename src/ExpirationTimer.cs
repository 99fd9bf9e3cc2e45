using System;
using System.Timers;
using UpdaterTool.Properties;

namespace UpdaterTool
{
    /// <summary>
    /// Singleton Timer that re-checks the signed-in account's subscription: once expired the
    /// app goes to expired mode, while in the trial the purchase menu and a balloon show.
    /// </summary>
    public sealed class ExpirationTimer : System.Timers.Timer
    {
        private static readonly ExpirationTimer _timer = new ExpirationTimer();
        public static ExpirationTimer ExpirationTimerInstance
        {
            get
            {
                return _timer;
            }
        }

        /// <summary>
        /// Runs on first access to ExpirationTimerInstance: a first check soon, then one a day.
        /// </summary>
        static ExpirationTimer()
        {
            _timer.AutoReset = true;
            _timer.Interval = TimeUtils.GetMiliseconds(5, TimeUtils.TimeSelect.Seconds);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        private static void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Interval = TimeUtils.GetMiliseconds(1, TimeUtils.TimeSelect.Days);
            CheckExpiration();
        }

        internal static void CheckExpiration()
        {
            UserIdentity identity = Utils.GetLoggedUserIdentity();
            if (identity == null)
            {
                return;
            }
            if (identity.SubscriptionEndDate <= DateTime.Now)
            {
                identity.IsSubscriptionExpired = true;
            }
            if (identity.IsSubscriptionExpired.Value)
            {
                Utils.RunOnMainForm(Updater.EnableExpiredMode);
            }
            else if (identity.LicenseStatus == LicenseStatus.Trial)
            {
                Utils.RunOnMainForm(Utils.GetMainAppForm().IconTray30Days);
                int daysLeft = (int)Math.Ceiling((identity.SubscriptionEndDate.Value - DateTime.Now).TotalDays);
                BalloonTip.NotifyUser(string.Format(Resources.TRIAL_DAYSLEFT, daysLeft), BalloonTip.BalloonType.Expiration);
            }
        }
    }
}
