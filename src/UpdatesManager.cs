using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Web;
using System.Diagnostics;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using UpdaterTool.Forms;
using System.ComponentModel;

namespace UpdaterTool
{

    public class UpdatesManager
    {
        public enum CancelReason
        {
            NoInternet, UserCancel, AppAlreadyRunning, InvalidPath
        };

        /// <summary>
        /// Types of Operation performed by the UpdatesManager Class. <br />
        /// Used by the update process to determine StatusType reporting on the user interface.
        /// </summary>
        public enum OperationType
        { 
            Download, Install, EntireProcess
        }

        /// <summary>
        /// Progress reporting types.<br />
        /// Used to report progress on the GUI.
        /// </summary>
        private enum ProgressType
        { 
            LabelDetails, LabelDownloaded, ProgressBar
        }
        /// <summary>
        /// Successful program names build up here across runs until CallSoftwareCount sends and
        /// clears them.
        /// </summary>
        private static List<string> _updateCounter = new List<string>();
        private AggregateException _exceptionContainer;
        private int _currentProgress = 0;
        /// <summary>
        /// the list of apps are stored in this object
        /// </summary>
        private static List<AvailableApplicationJSONResult> SelectedAppsList = new List<AvailableApplicationJSONResult>();
        /// <summary>
        /// exceptions are stored in this container
        /// </summary>
        public AggregateException ExceptionContainer
        {
            get
            {
                if (_exceptionContainer == null)
                {
                    _exceptionContainer = new AggregateException();
                }
                return _exceptionContainer;
            }
        }
        /// <summary>
        /// the last error message of the update process.
        /// </summary>
        private static LastErrorMessageJSON lastErrorMessage;
        /// <summary>
        /// the current operation of the update proccess. can be Download, Install or entire process.
        /// </summary>
        private static int currentOperation { get; set; }
        /// <summary>
        /// number of apps that errored during the update process
        /// </summary>
        private static int FailedUpdates { get; set; }


        public static List<string> updateCounter { get { return _updateCounter; } set { _updateCounter = value; } }

        public static List<AppVersionInfo> listAppVersionInfo = new List<AppVersionInfo>();

        /// <summary>
        /// Used to calculate the progress of all updating process, overall.
        /// </summary>
        public int CurrentProgress
        {
            get
            {
                return _currentProgress;
            }
            set
            {
                _currentProgress = value;
            }
        }
        /// <summary>
        /// Allow to cancel a running task
        /// </summary>
        private static CancellationTokenSource CancelTokenSource { get; set; }
        /// <summary>
        /// The running task object
        /// </summary>
        private static Task RunningTask { get; set; }
        /// <summary>
        /// the view progress form
        /// </summary>
        public static ViewProgress ViewProgressForm;
        /// <summary>
        /// the result form
        /// </summary>
        public static UpdateResult UpdateResultForm;

 
        private static List<AvailableApplicationJSONResult> _availableApplicationsOnServer; // <-- is defined here to have its own instance
        /// <summary>
        /// get the apps that are available on the server
        /// </summary>
        public static List<AvailableApplicationJSONResult> AvailableApplicationsOnServer
        {
            get
            {
                if (_availableApplicationsOnServer == null)
                {
                    // The server list is fetched once and then kept, because nothing here resets
                    // the field.
                    _availableApplicationsOnServer = AvailableApplicationJSON.GetAvailableApps();
                }
                return _availableApplicationsOnServer;
            }
        }

        /// <summary>
        /// Opens the progress form and does the work of downloading and installing the updates
        /// </summary>
        /// <param name="selectedApps">the apps to download/install</param>
        internal void PerformUpdate(List<AvailableApplicationJSONResult> selectedApps)
        {
            currentOperation = 0; // reset to zero every time the user tries to perform the update
            if (Utils.GetLoggedUserIdentity().IsSubscriptionExpired.Value)
            {
                LogFailTask(Properties.Resources.SUB_EXPIRED_ABORTUPDATE);
                Utils.PopSubscriptionExpiredWindow();
                Utils.GetMainAppForm().IconTrayMenuExpiredSubscriptionEnable();
                // The expired subscription is logged as a failure, and no task is started.
                return; // abort update performance and reported as error.
            }
            UserServerUtil userServerUtil = new UserServerUtil();
            userServerUtil.SendTrialUserAtServer();
            // In debug mode the privilege prompt is skipped. The installers ask for elevation
            // themselves through the runas verb.
            if (!Utils.IsAppInDebugMode())
            {
                // A result of 1 means an elevated copy was asked to start with the auto-check
                // argument. This instance then closes and leaves the updates to that copy.
                int result = VerifyWindowsPrivileges();
                if (result == 1) // redo updates
                {
                    Utils.CloseApplication(); // stops this instance of the app
                    return;
                }
                else if (result == -1)
                {
                    return; // aborts update manually. 
                }
            }
            // This stores the caller's own list instance, not a copy. WorkComplete calls Clear on
            // it later, which empties the list the caller passed in.
            SelectedAppsList = selectedApps;
            this.DoWork();
        }
        /// <summary>
        /// handles a task to perform the update
        /// </summary>
        private void DoWork()
        {
            ViewProgressForm = new ViewProgress(Properties.Resources.TRAYICON_MENU_VIEWPROGRESS, ViewProgress.TSContext);
            UpdateResultForm = new UpdateResult();
            CancelTokenSource = new CancellationTokenSource();
            RunningTask = Task.Factory.StartNew(() => this.DownloadAndInstallFiles(), CancelTokenSource.Token);
            // The continuation shares the cancellation token, so CancelTask cancels it too and
            // WorkComplete is not reached on that path. CancelTask closes the progress forms
            // itself.
            RunningTask.ContinueWith((task) =>
            {
                // A cancelled task is not faulted, so cancelling adds no failure here. CancelTask
                // counts it instead.
                if (task.IsFaulted) // an error that ended the updates counts as a failed one
                {
                    // GetBaseException gives the innermost exception, so the log shows the
                    // original error instead of the AggregateException wrapper.
                    LogFailTask(task.Exception.GetBaseException().Message);
                }
                this.WorkComplete();
            }, CancelTokenSource.Token);
        }
        /// <summary>
        /// download and install the files and when complete, do the end-up tasks.
        /// </summary>
        private void DownloadAndInstallFiles()
        {
            // Failures logged outside a run, such as the expired subscription in PerformUpdate,
            // are counted only until this reset.
            FailedUpdates = 0; // reset every time we start a new updatemanager process
            new LoggerActivity(ActivityImportance.Information, Properties.Resources.UPDATES_INIT).WriteLog();
            for (int i = 0; i < SelectedAppsList.Count; i++)
            {
                // Cancellation is only checked between steps. An installer already running is
                // waited for until it exits.
                if (CancelTokenSource.IsCancellationRequested)
                {
                    return;
                }
                // This increment and the one after the download both run for every app that is not
                // cancelled, even when the download fails, so the bar still reaches 100 after the
                // last app.
                currentOperation++;
                if (!CancelTokenSource.IsCancellationRequested)
                {
                    ReportToUI(i, OperationType.Download);
                    ReportProgress(ProgressType.ProgressBar, SelectedAppsList[i], GetPercentCompleted(OperationType.Download, i).ToString());
                }

                // The alternative link is tried first when there is one. An empty result, from a
                // WebException or a failed check, falls back to the server path.
                string fileCompleteDownloaded = (!string.IsNullOrEmpty(SelectedAppsList[i].alt_filelink)) ? DownloadFile(SelectedAppsList[i], false) : string.Empty;
                if (string.IsNullOrEmpty(fileCompleteDownloaded))
                {
                    fileCompleteDownloaded = DownloadFile(SelectedAppsList[i], true);
                }
                currentOperation++;
                if (!CancelTokenSource.IsCancellationRequested)
                {
                    ReportProgress(ProgressType.ProgressBar, SelectedAppsList[i], GetPercentCompleted(OperationType.Install, i).ToString());
                }
                // The install runs only when a download produced a path that passed its checks. A
                // failed download is not counted as a failure in this loop.
                if (!string.IsNullOrEmpty(fileCompleteDownloaded))
                {
                    if (!CancelTokenSource.IsCancellationRequested)
                    {
                        ReportToUI(i, OperationType.Install);
                    }
                    InstallFile(SelectedAppsList[i], fileCompleteDownloaded);
                }
            }
            // The software counter is sent only when the loop ends normally. A cancellation
            // returns earlier, and the names collected so far stay in updateCounter for the next
            // send.
            CallSoftwareCount();
        }
        /// <summary>
        /// reports back to the UI the progress of the update, that is either at download stage or install stage.
        /// Determined by the argument operationType of the type UpdatesManager.OperationType.
        /// </summary>
        /// <param name="i">current index being executed</param>
        /// <param name="operationType">type of operation in execution</param>
        private void ReportToUI(int i, OperationType operationType)
        {
            // The position is reported 1-based, so the first of 3 apps shows as 1 of 3.
            int current = i + 1;
            if (operationType == OperationType.Download)
            {
                string labelDetailsText = string.Format(Properties.Resources.INSTALLER_REPORTDOWNLOADAPPNAME, current.ToString(), SelectedAppsList.Count, SelectedAppsList[i].name, SelectedAppsList[i].bits, SelectedAppsList[i].version);
                ReportProgress(ProgressType.LabelDetails, SelectedAppsList[i], labelDetailsText);
                ReportProgress(ProgressType.LabelDownloaded, SelectedAppsList[i], Properties.Resources.DOWNLOADED_UNKNOWN);
                BalloonTip.NotifyUser(labelDetailsText, BalloonTip.BalloonType.Notification);
            }
            else if (operationType == OperationType.Install)
            {
                string labelDetailsText = string.Format(Properties.Resources.INSTALLER_REPORTAPPNAME, current.ToString(), SelectedAppsList.Count, SelectedAppsList[i].name, SelectedAppsList[i].bits, SelectedAppsList[i].version);
                ReportProgress(ProgressType.LabelDetails, SelectedAppsList[i], labelDetailsText);
                ReportProgress(ProgressType.LabelDownloaded, SelectedAppsList[i], Properties.Resources.DOWNLOAD_IDLE);
                BalloonTip.NotifyUser(labelDetailsText, BalloonTip.BalloonType.Notification);
            }
        }
        /// <summary>
        /// returns the progress  of the update
        /// </summary>
        /// <param name="operationType">current selected operation</param>
        /// <param name="i">current command executing</param>
        /// <returns></returns>
        private int GetPercentCompleted(OperationType operationType, int i)
        {
            var maxNumberOfOperations = SelectedAppsList.Count * 2;
            // The bar counts two steps per app, one for download and one for install, against a
            // total of Count * 2. With 3 apps, the first download report shows 1/6 (17), its
            // install report 2/6 (33), and the second download report 3/6 (50). The count is never
            // above the total, so the value stays within 0 to 100.
            return Convert.ToInt32(((float)currentOperation / maxNumberOfOperations) * 100f);
        }
        /// <summary>
        /// Downloads and saves file on specified path.
        /// </summary>
        /// <param name="app">the app to download.</param>
        /// <param name="useSafePath">true to download from the server path, false to use the alternative link.</param>
        /// <returns></returns>
        private string DownloadFile(AvailableApplicationJSONResult app, bool useSafePath)
        {
            if (CancelTokenSource.IsCancellationRequested)
            {
                return string.Empty;
            }
            var webClient = new WebClient();
            var sourceURI = (useSafePath) ? GetUri(HealPath(app.filename)) : GetUri(app.alt_filelink);
            var pathOrFilename = (!useSafePath) ? GetFileFromUri(sourceURI) : string.Empty;
            if (!useSafePath)
            {
                try
                {
                    webClient.DownloadFile(sourceURI, pathOrFilename);
                }
                catch (WebException) // an unreachable alternative link falls back to the server path
                {
                    return string.Empty;
                }
                return (FileHasDownloadedProperly(pathOrFilename)) ? pathOrFilename : string.Empty;
            }
            // Opening the response first makes the headers available before any body is read. The
            // local name and the expected length both come from those headers.
            var path = sourceURI.AbsoluteUri; // already healed: healing again would encode the name twice
            using (var strm = webClient.OpenRead(path))
            {
                if (!HasValidResponseHeaders(webClient.ResponseHeaders))
                {
                    LogFailTask(string.Format(Properties.Resources.DOWNLOADFILE_ERROR_INSTALLERCORRUPT, app.name, app.bits));
                    return string.Empty;
                }

                pathOrFilename = GetFileFromContentDisp(webClient, sourceURI);
                ManageDownloadingByExtractingContentDisposition(path, strm, webClient, sourceURI, app, pathOrFilename);
                return (FileHasDownloadedProperlyFromSafePath(pathOrFilename, GetFileLength(webClient.ResponseHeaders))) ? pathOrFilename : string.Empty;
            }
        }
        /// <summary>
        /// This method is specifically used for Safe Updater downloads with the parameter styles 
        /// https://www.updates-service.example/updater/fl/filename.ext 
        /// or 
        /// https://www.updates-service.example/fl/filename.ext"
        /// </summary>
        /// <param name="path">the path of the file received by the server</param>
        /// <param name="strm">the webClient stream used to download the path</param>
        /// <param name="webClient">the webClient object that opens the connection with the server</param>
        /// <param name="uri">the formatted Uri</param>
        /// <param name="app">the object with the parameters from the server</param>
        /// <param name="fileName">the filename that is downloaded from the server</param>
        private void ManageDownloadingByExtractingContentDisposition(string path, Stream strm, WebClient webClient, Uri uri, AvailableApplicationJSONResult app, string fileName)
        {
            // This timeout applies to each Read call, not to the whole download, so a slow but
            // steady transfer can take longer than 10 seconds in total.
            strm.ReadTimeout = Convert.ToInt32(TimeUtils.GetMiliseconds(10, TimeUtils.TimeSelect.Seconds)); // set a 10 seconds timeout to the stream
            long length = GetFileLength(webClient.ResponseHeaders);

            // A zero length, which is also what a missing Content-Length gives, writes nothing.
            // The size check after it then fails for any name that does not end in msi.
            if (length == 0)
            {
                LogFailTask(string.Format(Properties.Resources.DOWNLOADFILE_ERROR_INVALIDPATH, path));
                return;
            }
            // FileMode.Create truncates an existing file with the same name left from an earlier
            // run.
            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                int read = 0;
                byte[] buffer = new byte[32768];
                while ((read = strm.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, read);
                    if (!CancelTokenSource.IsCancellationRequested)
                    {
                        string reportDownloaded = string.Format(Properties.Resources.DOWNLOAD_COMPLETED, Math.Round(Utils.ConvertBytesToMegabytes(fileStream.Length), 1).ToString(), Math.Round(Utils.ConvertBytesToMegabytes(length), 1).ToString());
                        ReportProgress(ProgressType.LabelDownloaded, app, reportDownloaded);
                    }
                    // Both streams are closed before the delete so that no open handle keeps the
                    // partial file in place.
                    if (CancelTokenSource.IsCancellationRequested)
                    { // dispose the objects and stop writing into the file
                        strm.Close();
                        fileStream.Close();
                        RemoveSetupFile(fileName);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// reports to the UI the progress of the update.
        /// </summary>
        /// <param name="type">the type of progress we can do. The type can be LabelDetails, LabelDownloaded or ProgressBar</param>
        /// <param name="app">the current app that is downloaded</param>
        /// <param name="message">the message to be displayed</param>
        private void ReportProgress(ProgressType type, AvailableApplicationJSONResult app, string message)
        {
            switch (type)
            {
                case ProgressType.LabelDetails:
                    // ReportProgress is called from the update task, so every control change goes
                    // through Invoke onto the thread that created ViewProgressForm.
                    if (ViewProgressForm.LblDetails.InvokeRequired)
                    {
                        ViewProgressForm.LblDetails.Invoke((Action)delegate { ViewProgressForm.LblDetails.Text = message; });
                    }
                    else { ViewProgressForm.LblDetails.Text = message; }
                    break;
                case ProgressType.LabelDownloaded:
                    if (ViewProgressForm.LblDownloaded.InvokeRequired)
                    {
                        // Invoke errors are swallowed here, so a label update after the form has
                        // been closed does not end the download loop.
                        try
                        {
                            ViewProgressForm.LblDownloaded.Invoke((Action)delegate { ViewProgressForm.LblDownloaded.Text = message; });
                        }
                        catch { }
                    }
                    else { ViewProgressForm.LblDownloaded.Text = message; }
                    break;
                case ProgressType.ProgressBar:
                    if (ViewProgressForm.ProgBar.InvokeRequired)
                    {
                        ViewProgressForm.ProgBar.Invoke((Action)delegate
                        {
                            // The range is set before Value, because assigning a Value outside
                            // Minimum and Maximum throws. int.Parse throws for text that is not a
                            // whole number.
                            ViewProgressForm.ProgBar.Minimum = 0;
                            ViewProgressForm.ProgBar.Maximum = 100;
                            ViewProgressForm.ProgBar.Value = int.Parse(message);
                        });
                    }
                    else { ViewProgressForm.ProgBar.Value = int.Parse(message); }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Install the downloaded file
        /// </summary>
        /// <param name="file">the filename of the downloaded file</param>
        private void InstallFile(AvailableApplicationJSONResult app, string file)
        {
            // An app whose process is open is skipped. Its setup file is removed, and the skip
            // counts as a failed update.
            if (SystemCheck.IsProcessOpen(app))
            {
                var reportMsg = string.Format(Properties.Resources.INSTALLER_SKIPRUNNINGAPP, app.name, app.bits);
                BalloonTip.NotifyUser(reportMsg, BalloonTip.BalloonType.Notification);
                LogFailTask(reportMsg);
                RemoveSetupFile(file);
                return;
            }
            int exitCode = RunFile(file, app.modifiers);
            if (exitCode == 0)
            {
                LogSuccessInstall(app); 
                // Only exit code 0 adds the program to the counter sent by CallSoftwareCount.
                AddToCounter(app.name);
            }
            else
            {
                LogFailTask(string.Format(Properties.Resources.INSTALL_APPDIDNOTINSTALLPROPERLY, app.name, exitCode.ToString(), app.bits));
            }
            // RunFile may already have deleted the file. File.Delete does not throw for a missing
            // file, and RemoveSetupFile ignores any other error.
            RemoveSetupFile(file);
        }
        /// <summary>
        /// logs a failed task and keeps it as the last error message
        /// </summary>
        /// <param name="message">the message to log</param>
        private static void LogFailTask(string message)
        {
            // Each call adds one to FailedUpdates, and only the most recent message is kept as the
            // last error.
            FailedUpdates++;
            new LoggerActivity(ActivityImportance.Error, message).WriteLog();
            lastErrorMessage = new LastErrorMessageJSON(Utils.GetLoggedUserIdentity().Name, message);
        }
        /// <summary>
        /// executed when the updates are finished
        /// </summary>
        private void WorkComplete()
        {
            ClearOpenedAppForm(Properties.Resources.TRAYICON_MENU_VIEWPROGRESS);
            ClearOpenedAppForm(Properties.Resources.CANCELFORM_TITLE);
            SelectedAppsList.Clear();
            // Any failure skips both the all-updated tray icon and the result form.
            if (FailedUpdates > 0)
            {
                BalloonTip.NotifyUser(string.Format(Properties.Resources.INSTALL_END_MSG_SOMEFAILED, FailedUpdates.ToString()), BalloonTip.BalloonType.Notification);
                return;
            }

            IconManager.SetTrayIconStatus(IconManager.IconStatus.AllAppsUpdated);
            BalloonTip.NotifyUser(Properties.Resources.INSTALL_END_MSG, BalloonTip.BalloonType.Notification);
            ShowResultForm();
        }
        /// <summary>
        /// shows the result form to the user with the apps that were updated clearly identified.
        /// </summary>
        private void ShowResultForm()
        {
            // Send runs the delegate on the captured UI context and waits for it. The form has to
            // be created there, because WorkComplete runs on a task continuation.
            UpdaterTimer.uiContext.Send(x =>
            {
                UpdateResultForm = new UpdateResult();
                UpdateResultForm.Show();
            }, null);
        }
        /// <summary>
        /// returns true if the response header has valid headers
        /// </summary>
        /// <param name="webHeaderCollection">the webheadercollection object</param>
        /// <returns></returns>
        private bool HasValidResponseHeaders(WebHeaderCollection webHeaderCollection)
        {
            var contentDisposition = GetContentDispo(webHeaderCollection);
            // The headers are rejected only when both the length is missing or zero and there is
            // no Content-Disposition. Either one alone lets the download go on.
            return (GetFileLength(webHeaderCollection) == 0 && string.IsNullOrEmpty(contentDisposition)) ? false : true;
        }

        /// <summary>
        /// gets the filename from the content disposition. can return an empty string
        /// </summary>
        /// <param name="webClient">the webClient Object</param>
        /// <param name="uri">the uri</param>
        /// <returns>the filename</returns>
        private string GetFileFromContentDisp(WebClient webClient, Uri uri)
        {
            var contentDisposition = GetContentDispo(webClient.ResponseHeaders); // gets the filename wanted from the server
            if (string.IsNullOrEmpty(contentDisposition))
            {
                return GetFileFromUri(uri); // a plain file path names the file itself
            }
            // With "attachment; filename=\"setup.exe\"" this yields setup.exe. Only the first '='
            // splits, so later '=' signs stay in the name. A header with no '=' gives IndexOf -1
            // and keeps the whole header text.
            var file = contentDisposition.Substring(contentDisposition.IndexOf("=") + 1).Trim('"'); // for namefile that contains =, quoted or not
            // Because only the last name part of the header is kept, the saved setup file always
            // lands in the app temp directory, whatever path the server puts in the header.
            file = Path.GetFileName(file); // <-- keeps only the file name part, without any directory
            file = Path.Combine(Utils.GetAppTempPath(), file); // <-- the full path must be specified to stream
            return file;
        }
        /// <summary>
        /// gets content disposition. this is used to acquire the filename
        /// </summary>
        /// <param name="col"></param>
        /// <returns>a string with the content disposition paramater value</returns>
        static string GetContentDispo(WebHeaderCollection col)
        {
            return col["Content-Disposition"];
        }
        /// <summary>
        /// gets the file length from the server
        /// </summary>
        static long GetFileLength(WebHeaderCollection col)
        {
            long length;
            return long.TryParse(col["Content-Length"], out length) ? length : 0; // none, as in a chunked answer, is 0
        }
        /// <summary>
        /// Used to avoid encoding error in the server side due to + sign in updates 
        /// </summary>
        /// <param name="path">original path</param>
        /// <returns>fixed path</returns>
        private string FixUrlEncode(string path)
        {
            // This encodes only the file name, so a '+' in it reaches the server as "%2b" instead
            // of being read as a space. "fl/a+b.exe" becomes "fl/a%2bb.exe", and "x?fl=a+b.exe"
            // becomes "x?fl=a%2bb.exe". A path with no '/' and no "?fl=" gets fully encoded, since
            // LastIndexOf returns -1 and the start index becomes 0.
            int startIndex = path.Contains("?fl=") ? path.IndexOf("?fl=") + 4 : path.LastIndexOf('/') + 1; // the name after the query marker, or the last path segment
            string preRouterString = path.Substring(0, startIndex);
            string routerString = HttpUtility.UrlEncode(path.Substring(startIndex));
            return preRouterString + routerString;
        }

        /// <summary>
        /// Verifies windows access, asks for admin privilege on UAC
        /// </summary>
        /// <returns> 
        /// 1 if the UAC prompts itself with OK or the Windows Privilege if OK, <br />
        /// 0 if is the current user is an administrator, <br />
        /// -1 if the user cancels the UAC or the UAC is disabled, and the user isnt an administrator.
        /// </returns>
        public int VerifyWindowsPrivileges()
        {
            if (!Utils.IsUserWindowsAdministrator()) // if user isnt admin, kick-in the process
            {
                if (SystemCheck.IsOSVistaOrHigher())
                {
                    if (SystemCheck.IsUACEnabledOnWindows())
                    {
                        if (NotifyUserAdminPrivilegesRequired() == DialogResult.OK)
                        {
                            // The progress form is closed before the elevated copy is launched.
                            ClearOpenedAppForm(Properties.Resources.TRAYICON_MENU_VIEWPROGRESS);
                            RestartAppAsAdminAndProceedWithUpdates();
                            return 1; // redo updates manually
                        }
                        else // if user clicks cancel then dont install the updates
                        {
                            NotifyUserInstallCancelledByUserOption();
                            return -1; // aborts updates manually                            
                        }
                    }
                    else // if UAC is disabled
                    {
                        NotifyUserNoAdminNoUAC_AbortUpdates(); 
                        return -1; // aborts updates manually
                    }
                }
                else // if xp continue
                {
                    return 0;
                }
            }
            else // if already admin then there's no need for UAC
            {
                return 0;
            }
        }

 
        /// <summary>
        /// clears an opened app form from memory.
        /// </summary>
        /// <param name="formName">the name of the form var=Form.Name</param>
        private static void ClearOpenedAppForm(string formName)
        {
            // OpenForms is looked up by Form.Name and returns null when no open form has that
            // name.
            Form pFrm = Application.OpenForms[formName];
            if (pFrm != null)
            {
                // On a thread other than the form's own, this method calls itself again through
                // Invoke on the form's thread, and the Close and Dispose happen there.
                if (pFrm.InvokeRequired)
                {
                    MethodInvoker d = new MethodInvoker(delegate { ClearOpenedAppForm(formName); });
                    pFrm.Invoke(d);
                }
                else
                {
                    pFrm.Close();
                    pFrm.Dispose();
                }
            }
        }
        /// <summary>
        /// when user presses on the cancel button
        /// </summary>
        private static void NotifyUserInstallCancelledByUserOption()
        {
            new LoggerActivity(ActivityImportance.Warning, Properties.Resources.INSTALL_PROMPT_CANCELLED).WriteLog();
            MessageBox.Show(Properties.Resources.INSTALL_PROMPT_CANCELLED, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);            
        }
        /// <summary>
        /// when user is not an admin and uac is disabled
        /// </summary>
        private void NotifyUserNoAdminNoUAC_AbortUpdates()
        {
            MessageBox.Show(Properties.Resources.INSTALLABORTED_NOADMIN_NOUAC, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);     
        }
        /// <summary>
        /// when user is admin and uac is enabled prompt to install
        /// </summary>
        private DialogResult NotifyUserAdminPrivilegesRequired()
        {
            return MessageBox.Show(Properties.Resources.INSTALL_PROMPT_ADMINREQUIRED, string.Empty, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);  
        }
        /// <summary>
        /// restarts this app as admin or tries to
        /// </summary>
        private void RestartAppAsAdminAndProceedWithUpdates()
        {
            ProcessStartInfo psInfo = new ProcessStartInfo()
            {
                Arguments = Utils.ApplicationArgument_AutocheckForUpdatesAtStartup, // this is used to launch the program at start and find for updates, without tray icon creation.
                FileName = Utils.GetAppExePath(),
                Verb = "runas"
            };
            try
            {
                Process.Start(psInfo);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.NativeErrorCode == 1223) // the operation was canceled by the user
                {
                    NotifyUserInstallCancelledByUserOption();
                }
                else { MessageBox.Show(ex.Message); }
            }
        }
        /// <summary>
        /// message/method to notify user that the currently selected app is already running
        /// </summary>
        private bool IsAppAlreadyRunning(AvailableApplicationJSONResult currentApp)
        {
            if (SystemCheck.IsProcessOpen(currentApp))
            {
                LogFailTask(string.Format(Properties.Resources.INSTALLER_SKIPRUNNINGAPP, currentApp.name, currentApp.bits));
                BalloonTip.NotifyUser(string.Format(Properties.Resources.PRUNNINGAPP_NOTIFY, currentApp.name, currentApp.name), BalloonTip.BalloonType.Notification);
                return true;
            }
            return false;
        }
        /// <summary>
        /// logs success msg when the downloaded file runs without errors.
        /// </summary>
        private static void LogSuccessInstall(AvailableApplicationJSONResult app)
        {
            var successMessage = string.Format(Properties.Resources.DOWNLOADFILE_SUCCESSFULINSTALL, app.name, app.version, app.bits);
            new LoggerActivity(ActivityImportance.Information, successMessage).WriteLog();
        }
        /// <summary>
        /// Runs an installer.
        /// Returns 0 if there's success, any other int number is an exit code with error.
        /// </summary>
        /// <param name="file">the file to run</param>
        /// <param name="modifiers">the parameters to run as admin and the silent install modifiers. optional.</param>
        /// <returns>exit code os silent install</returns>
        private int RunFile(string file, string modifiers)
        {
            // When modifiers are missing, nothing runs and -1 comes back, which InstallFile then
            // logs as a failed install.
            int exitCode = VerifyModifiersExist(file, modifiers);
            if (exitCode != 0)
                return exitCode;
            // Any name ending in "msi", case aside, goes through msiexec. Everything else is
            // started directly.
            if (file.EndsWith("msi", true, CultureInfo.CurrentCulture))
            {
                exitCode = RunMSIAsAdmin(file, modifiers);
            }
            else
            {
                exitCode = RunAsAdmin(file, modifiers);
            }
            if (exitCode != 0)
            {
                RemoveSetupFile(file); // in case of failure of the installation, remove the downloaded file.
            }
            return exitCode;
        }
        /// <summary>
        /// specific case when we need to run an MSI file. executed always as Administrator
        /// </summary>
        /// <param name="file">the file..</param>
        /// <param name="modifiers">the /modifiers</param>
        /// <returns>the exitcode of the msiexec.exe</returns>
        private int RunMSIAsAdmin(string file, string modifiers)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "msiexec.exe"));
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The setup path is quoted, and the modifiers are appended unchanged as msiexec
            // switches.
            processStartInfo.Arguments = "/i \"" + file + "\" " + modifiers;
            // Shell execute is what lets the runas verb set below take effect for msiexec.
            processStartInfo.UseShellExecute = true;
            if (Utils.IsAppInDebugMode())
            {
                processStartInfo.Verb = "runas";    // <-- strictly used to run on elevated privilege ONLY if Debug is set to true on AssemblyConfiguration.cs
            }
            try
            {
                using (Process p = Process.Start(processStartInfo))
                {
                    // WaitForExit blocks the update task, so installers run strictly one after
                    // another.
                    p.WaitForExit();        // Wait for the process to exit before
                    return p.ExitCode;      // checking for the ExitCode.
                }
            }
            catch (Win32Exception ex)
            {
                LogFailTask(string.Format(Properties.Resources.DOWNLOADEDFILE_RUN_ERROR, file, ex.Message));
                return -1;
            }
        }

        /// <summary>
        /// Runs the programs as administrator
        /// </summary>
        /// <param name="fileName">the file to run</param>
        /// <param name="modifiers">the modifiers to run the silent install</param>
        /// <returns></returns>
        private int RunAsAdmin(string fileName, string modifiers)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(fileName);
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.Arguments = modifiers;
            processStartInfo.UseShellExecute = false;
            if (Utils.IsAppInDebugMode())
            {
                processStartInfo.Verb = "runas";    // <-- strictly used to run on elevated privilege ONLY if Debug is set to true on AssemblyConfiguration.cs
            }
            try
            {
                using (Process p = Process.Start(processStartInfo))
                {
                    p.WaitForExit();        // Wait for the process to exit before
                    return p.ExitCode;      // checking for the ExitCode.
                }
            }
            catch (Win32Exception ex)
            {
                LogFailTask(string.Format(Properties.Resources.DOWNLOADEDFILE_RUN_ERROR, fileName, ex.Message));
                return -1;
            }
        }
        /// <summary>
        /// verify that modifiers exist
        /// </summary>
        /// <param name="file"></param>
        /// <param name="modifiers"></param>
        /// <returns>-1 if is empty. 0 if not empty or null</returns>
        private int VerifyModifiersExist(string file, string modifiers)
        {
            if (string.IsNullOrEmpty(modifiers))
            {
                var noParamModifierErr = string.Format(Properties.Resources.DOWNLOADEDFILE_RUN_MODIFIERSMISSING, file);
                new LoggerActivity(ActivityImportance.Error, noParamModifierErr).WriteLog();
                // This replaces the last error message without counting a failure. The -1 it
                // returns is counted later by InstallFile.
                lastErrorMessage = new LastErrorMessageJSON(Utils.GetLoggedUserIdentity().Name, noParamModifierErr);
                RemoveSetupFile(file);
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// trys to remove the setup file after the installation is complete.
        /// </summary>
        /// <param name="file"></param>
        private void RemoveSetupFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch { }
        }
        /// <summary>
        /// checks if the file has downloaded alright
        /// </summary>
        /// <param name="file">the filename</param>
        /// <param name="length">the file length as reported by the server</param>
        /// <returns>true only if file is not an empty and length OK</returns>
        private bool FileHasDownloadedProperlyFromSafePath(string file, long length)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            // Names ending in msi pass without any size or signature check.
            if (file.EndsWith("msi", true, CultureInfo.CurrentCulture))
            {
                return true;  // <-- fine is MSI
            }
            try
            {
                FileInfo fileInfo = new FileInfo(file);
                // The size on disk must equal Content-Length exactly, so a truncated stream is
                // rejected even if it starts with the executable signature.
                if (fileInfo.Exists && (fileInfo.Length == length)) // checks that the file is not empty and that the server sends us the correct length, not corrupted length.
                {
                    if (StartsWithEXESignature(file)) // if file is an executable 
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false; // any error, fail.
            }
        }
        /// <summary>
        /// checks that file is not an empty one.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool FileHasDownloadedProperly(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            if (file.EndsWith("msi", true, CultureInfo.CurrentCulture))
            {
                return true;  // <-- fine is MSI
            }
            try
            {
                FileInfo fileInfo = new FileInfo(file);
                // Files from the alternative link have no expected length to compare against. For
                // them, being non-empty with the executable signature is enough.
                if (fileInfo.Exists && (fileInfo.Length > 0)) // checks that the file is not empty
                {
                    if (StartsWithEXESignature(file)) // if file is an executable and file is not empty, and exists
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false; // any error, fail.
            }
        }
        /// <summary>
        /// if we detect MZ, it means that the file is an executable
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool StartsWithEXESignature(string file)
        {
            // The StreamReader opens a second handle to the same file. This works because
            // File.OpenRead shares read access. An exception while opening reaches the callers'
            // catch and counts as a failed download.
            FileStream fileStream = File.OpenRead(file);
            try
            {

                StreamReader streamReader = new StreamReader(file);
                char[] chArr = new char[5];
                streamReader.Read(chArr, 0, 4);
                streamReader.Close();
                string testString = chArr[0].ToString() + chArr[1].ToString() + chArr[2].ToString() + chArr[3].ToString() + chArr[4];

                // Only the first two characters decide the result. The remaining characters,
                // including the fifth one that Read never fills, do not matter. StreamReader
                // decodes as UTF-8 by default, and M and Z are single bytes in it, so these are
                // the first two bytes of the file.
                if (testString.StartsWith("MZ") || testString.StartsWith("ZM"))
                {
                    return true;
                }
                return false;
            }
            finally
            {
                fileStream.Close();
            }
        }
        /// <summary>
        /// creates a file from the uri
        /// </summary>
        /// <param name="uri"></param>
        /// <returns>a file from the uri param</returns>
        private string GetFileFromUri(Uri uri)
        {
            string file = Path.GetFileName(uri.LocalPath); // <-- extracts the filename
            return Path.Combine(Utils.GetAppTempPath(), file);
        }
        /// <summary>
        /// gets the file full path + name + exe
        /// </summary>
        /// <param name="availableApplicationJSONResult"></param>
        /// <returns></returns>
        private string GetFileFullPath(AvailableApplicationJSONResult availableApplicationJSONResult)
        {
            string filenameExe = availableApplicationJSONResult.name + ".exe";
            return Path.Combine(Utils.GetAppTempPath(), filenameExe);
        }
        /// <summary>
        /// heals the path of a uri
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private string HealPath(string file)
        {
            file = FixUrlEncode(file); // Used to avoid encoding error in the server side due to + sign in updates 
            if (file.StartsWith("/"))
            {
                // A leading slash has to go because Path.Combine drops the first argument when the
                // second is rooted. Path.Combine(ServerPath, "/fl/x.exe") would give "/fl/x.exe".
                file = file.Remove(0, 1);
            }
            return Path.Combine(Utils.ServerPath, file);
        }
        private Uri GetUri(string file)
        {
            Uri uri = null;
            try
            {
                // A relative or malformed string makes the Uri constructor throw, and null comes
                // back in that case.
                uri = new Uri(file);
            }
            catch (Exception) { }
            return uri;
        }

        /// <summary>
        /// checks for updates and performs appropriate actions.
        /// </summary>
        internal void CheckForUpdates()
        {
            if (!Utils.IsInternetConnectionAvailable())
            {
                IconManager.SetTrayIconStatus(IconManager.IconStatus.NoInternetAvailable);
                return;
            }
            
            Storage.SendReceiveXml();

     
            var logger = new UpdaterTool.LoggerTimer();
            logger.ResetLogTime();

    

            var appsNeedingUpdate = ListNotUpdatedApps(true);
            if (appsNeedingUpdate.Count > 0)
            {
                IconManager.SetTrayIconStatus(IconManager.IconStatus.UpdatesAvailable);
                DoSilentUpdate(appsNeedingUpdate);
            }
            else
            {
                BalloonTip.NotifyUser(Properties.Resources.UPDATES_NONE, BalloonTip.BalloonType.Notification); 
                IconManager.SetTrayIconStatus(IconManager.IconStatus.AllAppsUpdated);
            }
        }
        /// <summary>
        /// do the silent update, dont ask anything to the user, proceed automatically
        /// </summary>
        /// <param name="appsNeedingUpdate"></param>
        private static void DoSilentUpdate(List<AvailableApplicationJSONResult> appsNeedingUpdate)
        {
            // List.Sort needs AvailableApplicationJSONResult to be comparable and throws
            // InvalidOperationException otherwise.
            appsNeedingUpdate.Sort();
            var manager = new UpdatesManager();
            // bypass the asking of updates and do the silent update immediately without the gui.
            manager.PerformUpdate(appsNeedingUpdate);
        }

        /// <summary>
        /// Lists apps needing updates 
        /// </summary>
        /// <returns>C# List of apps needing updates</returns>
        public static List<AvailableApplicationJSONResult> ListNotUpdatedApps(bool useLogNotification)
        {
            var appsMatched = MatchAppsInstalledWithAvailable();
            var listMatchedApps = GetTheListOfMatchedAppsFromDict(appsMatched);
            Storage.SaveAppsThatNeedMonitoringInStorage(listMatchedApps);
            return GetAppsThatNeedUpdateFromVersionComparison(appsMatched, listMatchedApps, useLogNotification);
        }

        /// <summary>
        /// Gets the list of apps in the form of a list of strings that matched the server list
        /// </summary>
        /// <param name="appsMatched">a Dictionary [AvailableApp, InstalledApp] object</param>
        /// <returns></returns>
        private static List<AvailableApplicationJSONResult> GetTheListOfMatchedAppsFromDict(Dictionary<AvailableApplicationJSONResult, ApplicationDetail> appsMatched)
        {
            var values = new List<AvailableApplicationJSONResult>(appsMatched.Count);
            foreach (KeyValuePair<AvailableApplicationJSONResult, ApplicationDetail> kvp in appsMatched)
            {
                    values.Add(kvp.Key);
            }
            return values;
        }

        /// <summary>
        /// Matches installed apps with the apps available at the server.
        /// </summary>
        /// <returns>a dictionary with the apps matched</returns>
        private static Dictionary<AvailableApplicationJSONResult, ApplicationDetail> MatchAppsInstalledWithAvailable()
        {
            var appMatched = new Dictionary<AvailableApplicationJSONResult, ApplicationDetail>();
            // This static list is emptied on every check, so it only ever describes the latest
            // one.
            listAppVersionInfo.Clear(); // holds the programs of this check only
            var installedApps = SystemInfoUtils.GetListOfInstalledApps();
            
            // This reads the server list again, while the 32-bit check below uses the cached
            // AvailableApplicationsOnServer list.
            foreach (var app in AvailableApplicationJSON.GetAvailableApps())
            {
                // The first installed entry whose name contains the server name wins, so "Note"
                // would match an installed "Notepad".
                ApplicationDetail match = installedApps.Find(i => IsInstalledAs(i, app.name));
                if (match != null) // if there's a match put it on the list 
                {
                    if (!Special64bitOSCaseDoesApply(app, AvailableApplicationsOnServer))
                    {
                        // Dictionary.Add throws if the same key comes up twice under the key
                        // type's equality.
                        appMatched.Add(app, match);
                    }
                    // Version info is recorded even for a 32-bit entry that is left out of the
                    // match.
                    listAppVersionInfo.Add(new AppVersionInfo(app.name, app.id, match.Version, app.version));
                }
            }
            return appMatched; // a dictionary with a key of type AvailableApp, containing the information obtained from the local installed apps
        }

        /// <summary>
        /// An installed program is the server's one when its name, digits left out, holds the
        /// server's name, case aside.
        /// </summary>
        internal static bool IsInstalledAs(ApplicationDetail i, string name)
        {
            // Both names lose their digits before the case-insensitive substring test. "Tool 2019"
            // and "Tool" then compare as "tool " and "tool".
            var appname = Utils.RemoveNumbers(i.Name);
            var appnameFiltered = Utils.RemoveNumbers(name);
            return (appname.ToLower().Contains(appnameFiltered.ToLower()));
        }

        private static bool Special64bitOSCaseDoesApply(AvailableApplicationJSONResult app, List<AvailableApplicationJSONResult> listAvailable)
        {
            bool returnVar = false;
            // On a 64-bit system a 32-bit build is left out when the server has a 64-bit build
            // with the same name.
            if (SystemCheck.Is64BitOperatingSystem && app.bits == "32")
            {
                if (listAvailable.Find(i => (i.bits == "64") && (i.name == app.name)) != null)
                {
                    returnVar = true;
                }
            }
            return returnVar;
        }

        /// <summary>
        /// Gets apps that need updating in a list from a list 
        /// </summary>
        /// <param name="appsMatched">a dictionary with the keys [AvailableApp, InstalledApp]</param>
        /// <returns>a list of available apps that need updating.</returns>
        private static List<AvailableApplicationJSONResult> GetAppsThatNeedUpdateFromVersionComparison(Dictionary<AvailableApplicationJSONResult, ApplicationDetail> appsMatched, List<AvailableApplicationJSONResult> appsNeedMonitor, bool useLogNotification)
        {
            var appsThatNeedUpdating = new List<AvailableApplicationJSONResult>(); // a list with the apps that need updating only
            var listMonitorApps = Storage.GetListOfMonitoredApps();
            foreach (var monitorApp in listMonitorApps)
            {
                var matchedApp = appsNeedMonitor.Find(ava => ava.name == monitorApp.AppName && ava.bits == monitorApp.Bits);
                if (matchedApp != null) // if the app is indeed installed locally
                {
                    if (appsMatched.ContainsKey(matchedApp))
                    {
                        ApplicationDetail app;
                        appsMatched.TryGetValue(matchedApp, out app);
                        if (app != null)
                        {
                            // An installed app without a version is always queued for update.
                            if (string.IsNullOrEmpty(app.Version)) // if app is installed but doesnt contain a version, report it and continue with the installation
                            {
                                appsThatNeedUpdating.Add(matchedApp);
                            }
                            else // perform version checking and comparison
                            {
                                int compareResult = 0;
                                try
                                {
                                    compareResult = Utils.CompareVersions(matchedApp.version, app.Version); // version maj.min.rev local                          
                                }
                                catch (ArgumentException) // <-- there may be server versions that are not numeric and cause this exception.
                                {
                                    appsThatNeedUpdating.Add(matchedApp); // <-- send it to user install, as if the version is not located, means there was an app clash with version comparison.
                                    continue;
                                }

                                // A negative result, meaning the local version is newer, queues
                                // nothing and logs nothing.
                                if (compareResult > 0) // version maj.min.rev local < maj.min.rev server
                                {
                                    appsThatNeedUpdating.Add(matchedApp);
                                }
                                else if (compareResult == 0)
                                {
                                    if (useLogNotification)
                                    {
                                        var alreadyLatestReport = string.Format(Properties.Resources.INSTALLATION_ALREADYLATESTPRESENT, matchedApp.name, matchedApp.bits);
                                        new UpdaterTool.LoggerActivity(ActivityImportance.Information, alreadyLatestReport).WriteLog();
                                    }
                                }
                            }

                        }
                    }

                }
                else
                {
                    // A monitored name and bits pair with no installed match is taken from the
                    // server list, so it is offered for install too.
                    var maticoMonitorApp = AvailableApplicationsOnServer.Find(ava => ava.name == monitorApp.AppName && ava.bits == monitorApp.Bits);
                    if (maticoMonitorApp != null)
                    {
                        appsThatNeedUpdating.Add(maticoMonitorApp);
                    }
                }
            }
            appsThatNeedUpdating.Sort(); // sorts the returned list
            return appsThatNeedUpdating;
        }
        /// <summary>
        /// ask user to cancel the task, while installing 
        /// </summary>
        /// <param name="app">the app to cancel the installing</param>
        public static void CancelTask(AvailableApplicationJSONResult app, string message)
        {
            // A run started by DoWork is required, otherwise CancelTokenSource is still null.
            CancelTokenSource.Cancel();
            // A cancellation counts as one failed update.
            LogFailTask(message);
            ClearOpenedAppForm(Properties.Resources.TRAYICON_MENU_VIEWPROGRESS);
            ClearOpenedAppForm(Properties.Resources.CANCELFORM_TITLE);
        }

        /// <summary>
        /// indicates if the app is busy or has already finished its job
        /// </summary>
        /// <returns>if app state is in the queue proccess state, running</returns>
        internal static bool IsAppBusy()
        {
            if (RunningTask == null)
            {
                return false;
            }
            // Only the Running status counts as busy. A task that is created but still waiting to
            // run reports false.
            return RunningTask.Status == TaskStatus.Running;

        }

        static Uri SoftwareCounterURI
        {
            get
            {
                // Path.Combine joins the server path and the API route into the counter address.
                return new Uri(Path.Combine(Utils.ServerPath, "updater/api/softwareCounter"));
            }
        }

        #region SOFTWARE_COUNTER
        public static void AddToCounter(string programName)
        {
            updateCounter.Add(programName);
        }

        public static void ClearCounter()
        {
            updateCounter.Clear();
        }

        public static void CallSoftwareCount()
        {
            string webRequest = SoftwareCounterURI + "?";
            AuthJSON aut = new AuthJSON();
            aut.username = Storage.GetStorageKey(Storage.ElementSelect.Username);
            aut.pk = HardwareID.GetID();
            aut.updates = updateCounter;
            // The user name goes out under the JSON key "body", next to pk and the list of updated
            // program names.
            string jsonObj = JsonConvert.SerializeObject(new { body = aut.username, pk = aut.pk, updates = aut.updates });
            // The whole JSON is URL-encoded into a single "data" query parameter of the GET
            // request.
            string newJson = "data=" + HttpUtility.UrlEncode(jsonObj);

            using (WebClient wb = new WebClient())
            {
                // The reply is ignored, but a failing request still throws. ClearCounter is then
                // skipped, and inside the update task the task faults and its continuation logs a
                // failed update.
                wb.DownloadString(webRequest + newJson); //fire and forget
            }
            ClearCounter();
        }
        #endregion

    }
}
