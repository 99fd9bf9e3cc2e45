using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdaterTool.Tests
{
    /// <summary>
    /// A UI thread with its own message loop, as the program has; test steps run on it.
    /// </summary>
    static class Gui
    {
        static Control _marshal;
        static int _exited;

        /// <summary>
        /// The control that runs steps on the UI thread. The thread runs the message loop again
        /// after the program exits, as a new start of the program would: under Mono only the
        /// first UI thread receives the quit message of Application.Exit.
        /// </summary>
        static Control Marshal
        {
            get
            {
                lock (typeof(Gui))
                {
                    if (_marshal == null) StartUiThread();
                    return _marshal;
                }
            }
        }

        /// <summary>True once the message loop has ended since the last time this was read.</summary>
        public static bool Exited
        {
            get { return Interlocked.Exchange(ref _exited, 0) == 1; }
        }

        static void StartUiThread()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                _marshal = new Control();
                _marshal.CreateControl();
                // Touching the timers starts them: stopped, so that no tick runs amid a test.
                UpdaterTimer.UpdaterTimerInstance.Stop();
                ExpirationTimer.ExpirationTimerInstance.Stop();
                UpdaterTimer.uiContext = SynchronizationContext.Current;
                ready.Set();
                while (true)
                {
                    Application.Run();
                    _exited = 1;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
        }

        public static void Run(Action action) { Marshal.Invoke(action); }

        public static T Run<T>(Func<T> func) { return (T)Marshal.Invoke(func); }

        /// <summary>Starts a step that waits on a modal message box.</summary>
        public static void Start(Action action) { Marshal.BeginInvoke(action); }

        public static T Form<T>() where T : Form
        {
            return Run(() => Application.OpenForms.OfType<T>().FirstOrDefault());
        }

        public static T WaitFor<T>(Func<T> probe) where T : class
        {
            for (int i = 0; i < 600; i++)
            {
                T found = probe();
                if (found != null) return found;
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }

        /// <summary>Waits for a message box with the answer's button, answers it and returns its text.</summary>
        public static string Answer(DialogResult result)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            return WaitFor(() => Run(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                Button button = box == null ? null : ((Button[])box.GetType().GetField("buttons", flags).GetValue(box)).FirstOrDefault(b => b != null && (b.DialogResult == result || b.Text == result.ToString()));
                if (button == null) return null;
                button.PerformClick();
                return (string)box.GetType().GetField("msgbox_text", flags).GetValue(box);
            }));
        }
    }

    /// <summary>
    /// The update server's stand-in from stubs/, on the port of the tests' ServerPath, with a
    /// copy of its data that tests may change.
    /// </summary>
    static class StandIn
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string Data = Path.Combine(Path.GetTempPath(), "stand-in-data");
        static Process _server;

        static string FindRoot(string dir)
        {
            return File.Exists(Path.Combine(dir, "stubs", "server.py")) ? dir : FindRoot(Path.GetDirectoryName(dir));
        }

        public static void Start()
        {
            if (_server != null && !_server.HasExited) return;
            Reset();
            _server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --data \"{2}\"", Path.Combine(Root, "stubs", "server.py"), new Uri(Utils.ServerPath).Port, Data)) { UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            Gui.WaitFor(() => Utils.IsInternetConnectionAvailable() ? Data : null);
        }

        /// <summary>The stand-in's own data again, in place of what a test changed.</summary>
        public static void Reset()
        {
            Directory.CreateDirectory(Data);
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "stubs", "data")))
            {
                File.Copy(file, Path.Combine(Data, Path.GetFileName(file)), true);
            }
        }

        public static void Stop()
        {
            if (_server == null || _server.HasExited) return;
            _server.Kill();
            _server.WaitForExit();
        }

        public static string Get(string path)
        {
            using (WebClient webClient = new WebClient()) return webClient.DownloadString(Utils.ServerPath + path);
        }
    }

    /// <summary>
    /// Each test starts from no storage, no log, the stand-in server's own data and an
    /// Uninstall registry holding only what the test seeds.
    /// </summary>
    public abstract class Job : IDisposable
    {
        public static readonly string OpenedLog = Environment.GetEnvironmentVariable("XDG_OPEN_LOG");

        protected Job()
        {
            StandIn.Start();
            string storageFolder = Path.GetDirectoryName(Storage.GetStoragePathAndFile());
            if (Directory.Exists(storageFolder)) Directory.Delete(storageFolder, true);
            Directory.Delete(Utils.GetAppTempPath(), true);
            File.Delete(OpenedLog);
            StandIn.Reset();
            Registry.LocalMachine.DeleteSubKeyTree(Utils.Win32RegistryString, false);
            Registry.LocalMachine.DeleteSubKeyTree(Utils.Win64RegistryString, false);
            Registry.LocalMachine.CreateSubKey(Utils.Win32RegistryString).Close();
            Registry.LocalMachine.CreateSubKey(Utils.Win64RegistryString).Close();
            Registry.CurrentUser.CreateSubKey(Utils.Win32RegistryString).Close();
            // No one signed in, as at a new start of the program.
            typeof(UserPrincipal).GetField("_loggedIdentity", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Gui.Run(() => Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(string.Empty), null));
        }

        public void Dispose()
        {
            Gui.WaitFor(() => UpdatesManager.IsAppBusy() ? null : "idle");
            Gui.Run(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
                // Left are forms that refuse to close (ViewProgress hides itself); a new start of
                // the program has none of them.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                // Mono still lists a form that the program's exit disposed amid its OnLoad.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    typeof(FormCollection).GetMethod("Remove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Application.OpenForms, new object[] { form });
                }
            });
        }

        protected static void Seed(string name, string version, string uninstallKey = Utils.Win32RegistryString)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(uninstallKey + @"\" + name))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", version);
            }
        }

        protected static string Installed(string name)
        {
            return SystemInfoUtils.GetListOfInstalledApps().Where(a => a.Name == name).Select(a => a.Version).FirstOrDefault();
        }

        protected static string ActivityLog()
        {
            return File.Exists(LoggerActivity.LogPathAndFile) ? File.ReadAllText(LoggerActivity.LogPathAndFile) : string.Empty;
        }

        /// <summary>Starts the tray program as Program.Main does, once its storage is checked.</summary>
        protected static Updater Start()
        {
            return Gui.Run(() =>
            {
                Updater main = new Updater { ShowInTaskbar = false };
                main.Show();
                return main;
            });
        }

        protected static string Menu(Updater main)
        {
            return Gui.Run(() => string.Join(",", main.IconTray.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text)));
        }

        protected static string Balloon(Updater main)
        {
            return Gui.Run(() => main.IconTray.BalloonTipText);
        }

        protected static void WaitForBalloon(Updater main, string text)
        {
            Gui.WaitFor(() => Balloon(main) == text ? text : null);
        }

        /// <summary>
        /// Checks for updates and views the progress, on the UI thread: the update's first report
        /// waits for that thread, so the update is still running when this returns.
        /// </summary>
        protected static void CheckAndViewProgress(Updater main)
        {
            main.OnCheckUpdates(null, EventArgs.Empty);
            Gui.WaitFor(() => UpdatesManager.IsAppBusy() ? "busy" : null);
            main.OnViewProgress(null, EventArgs.Empty);
        }

        /// <summary>A first start, where the user starts the trial from the login form.</summary>
        protected static Updater StartTrial()
        {
            Updater main = Start();
            Gui.Run(() =>
            {
                Forms.LoginForm login = (Forms.LoginForm)Application.OpenForms["LoginForm"];
                login.TxtUsername.Text = "ann";
                login.BtnTrial.PerformClick();
            });
            return main;
        }
    }
}
