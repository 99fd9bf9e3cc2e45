using System;
using System.Timers;
using System.Threading;

namespace UpdaterTool
{
    /// <summary>
    /// Singleton Timer wich makes sure only one instance runs.
    /// </summary>
    public sealed class UpdaterTimer : System.Timers.Timer 
    {
        //Singleton code, makes sure just one instance runs of  Updater Timer
        private static readonly UpdaterTimer _timer = new UpdaterTimer(); //Singletons have a very special Static Constructor
        /// <summary>
        /// Captured in the static constructor, so it holds the context of whichever thread first
        /// touches the class; a non-UI thread gives null.
        /// </summary>
        public static SynchronizationContext uiContext;
        public static UpdaterTimer UpdaterTimerInstance
        {
            get
            {
                return _timer;
            }
        }
        /// <summary>
        /// False until the first check, whether automatic or manual; the first timer check runs
        /// without looking at the log.
        /// </summary>
        private static bool _hasCheckedForUpdates = false; //Does a check on startup first, then goes every x hours.

        /// <summary>
        /// Runs on first access to UpdaterTimerInstance, so the timer starts only after a
        /// successful login in OnLoad or a manual check.
        /// </summary>
        static UpdaterTimer() //STATIC CONSTRUCTOR
        {
            uiContext = SynchronizationContext.Current;
            _timer.AutoReset = true;
            _timer.Interval = Utils.TimeToDelayFirstUpdateCheckInMiliseconds;
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// Callback issued by timer invokes home-brewed code using a static method member in the class
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The first tick swaps the startup delay for the regular interval. This relies on the
            // two settings being different values.
            if (_timer.Interval == Utils.TimeToDelayFirstUpdateCheckInMiliseconds)
            {
                _timer.Interval = Utils.TimeBetweenRegularChecksInMiliseconds;
            }

            // A tick that lands during a running check is skipped, not queued.
            if (UpdatesManager.IsAppBusy()) //2 Check Updates process cannot run at the same time
            {
                return; //Wait until next interval.
            }

            DoTimeCheck();
        }

        public static void SkipInitialDelay()
        {
            _timer.Interval = Utils.TimeBetweenRegularChecksInMiliseconds;
        }

        static void DoTimeCheck()
        {
            if (!Utils.IsInternetConnectionAvailable())
            {
                Utils.NotifyUserNoInternetAvailable();
                return;
            }

            // Throws if no identity is logged in or the expiry value is unset.
            if (Utils.GetLoggedUserIdentity().IsSubscriptionExpired.Value)
            {
                Utils.PopSubscriptionExpiredWindow();
                return;
            }
            
            if (!_hasCheckedForUpdates)
            {
                _hasCheckedForUpdates = true;
                CheckUpdates();
                return; //Exit out of the method ASAP
            }

            // Runs only once a full regular interval has passed since the last logged check, so
            // checks logged by manual runs also push back the timer's next one.
            if (CompareWithLastLoggedUpdateCheck() >= 0)
            {
                if (!_hasCheckedForUpdates)
                {
                    _hasCheckedForUpdates = true;
                }
                    
                CheckUpdates();
            }
        }

        /// <summary>
        /// Compares last updatecheck date to current date and determines
        /// if a new update check should be issued.
        /// </summary>
        /// <returns>
        /// Less than zero A is earlier than B.
        /// Zero A is the same as B.
        /// Greater than zero A is later than B.
        ///</returns>
        static int CompareWithLastLoggedUpdateCheck()
        {
            //Compare current date to time of latest logged updatecheck, 
            //if passes further down that interval, check for updates
            LoggerTimer logger = new LoggerTimer();
            DateTime latestDateTime = logger.GetLatestDateTime();
            // E.g. last check at 10:00 with a 4-hour interval: the result is non-negative from
            // 14:00 on.
            return DateTime.Compare(DateTime.Now, 
                latestDateTime.AddMilliseconds(Utils.TimeBetweenRegularChecksInMiliseconds));
        }

        static void CheckUpdates()
        {
            UpdatesManager manager = new UpdatesManager();
            manager.CheckForUpdates();
        }

        internal static void NotifyThatManualUpdateCheckOccured()
        {
            _hasCheckedForUpdates = true;
        }

    }
}
