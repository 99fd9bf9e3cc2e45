/*
 * Shows tray balloons and sets the tray icon's tooltip text on the main Updater form, doing
 * nothing when that form is not found and otherwise passing the change to Utils.RunOnMainForm.
 * IconManager also builds icons from embedded icon bytes.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool
{
    /// <summary>
    /// Balloons on the main form's tray icon, from any thread. The type of the last balloon
    /// decides what a click on it does.
    /// </summary>
    public static class BalloonTip
    {
        public enum BalloonType
        {
            Notification, Expiration
        }

        /// <summary>
        /// Passed to ShowBalloonTip as the timeout; the system may apply its own display time
        /// instead.
        /// </summary>
        public const int BalloonTipTimerInMiliseconds = 5000;

        public static BalloonType BalType { get; set; }

        public static void NotifyUser(string text, BalloonType balloonType)
        {
            Updater main = Utils.GetMainAppForm();
            if (main == null)
            {
                return;
            }
            Utils.RunOnMainForm(delegate
            {
                // Set inside the delegate, so BalType changes in the same step that shows the
                // balloon it describes.
                BalType = balloonType;
                main.IconTray.BalloonTipTitle = Resources.APP_NAME;
                main.IconTray.BalloonTipText = text;
                main.IconTray.ShowBalloonTip(BalloonTipTimerInMiliseconds);
            });
        }
    }

    public static class IconManager
    {
        public enum IconStatus
        {
            AllAppsUpdated, UpdatesAvailable, NoInternetAvailable
        }

        public static Icon GetIconFromResource(byte[] resource)
        {
            return new Icon(new MemoryStream(resource));
        }

        /// <summary>
        /// The tray icon's text tells the status.
        /// </summary>
        public static void SetTrayIconStatus(IconStatus status)
        {
            Updater main = Utils.GetMainAppForm();
            if (main == null)
            {
                return;
            }
            // The array order must follow the IconStatus order, because the enum's value indexes
            // it: NoInternetAvailable is 2, so it picks the third text.
            string[] texts = { Resources.ICONSTATUS_ALLAPPSUPDATED, Resources.ICONSTATUS_UPDATESAVAILABLE, Resources.ICONSTATUS_NOINTERNETAVAILABLE };
            Utils.RunOnMainForm(delegate { main.IconTray.Text = texts[(int)status]; });
        }
    }
}
