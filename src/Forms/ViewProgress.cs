/*
 * Shows update progress in a fixed-size window kept off the taskbar, with an image, a details
 * label, a progress bar, percent and downloaded labels, and a cancel button. Other code updates
 * the display through the public label, button and progress-bar accessors. Cancel asks
 * UpdatesManager to abort only while it reports the app busy. A user close only hides the window,
 * so the same instance can be shown again with its contents intact.
 */
using System;
using System.Windows.Forms;
using UpdaterTool;
using UpdaterTool.Forms;
using UpdaterTool.Properties;
using System.Management;
using System.Threading.Tasks;
using System.Drawing;

namespace UpdaterTool.Forms
{
    public class ViewProgress : Form
    {
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox;
        private ProgressBar progressBarCurrent;
        private Label lblDetails;
        private Label lblPercent;
        private Button btnCancel;
        private Label lblDownloaded;

        #region Vars
            /// <summary>
            /// Static, so every instance shares one value, and each construction overwrites it with
            /// the scheduler of the constructing thread.
            /// </summary>
            public static TaskScheduler TSContext { get; set; }
            public Label LblPercent
            {
                get
                {
                    return lblPercent;
                }
                set
                {
                    lblPercent = value;
                }
            }
            public Label LblDownloaded
            {
                get
                {
                    return lblDownloaded;
                }
                set
                {
                    lblDownloaded = value;
                }
            }
            public Label LblDetails
            {
                get
                {
                    return lblDetails;
                }
                set
                {
                    lblDetails = value;
                }
            }
            public Button BtnCancel
            {
                get
                {
                    return btnCancel;
                }
                set
                {
                    btnCancel = value;
                }
            }
            public ProgressBar ProgBar
            {
                get { return progressBarCurrent; }
            }
        #endregion

        /// <summary>
        /// Name is assigned after InitializeComponent, which would otherwise leave it as
        /// "ViewProgress". TSContext comes from the current synchronization context, so tasks
        /// scheduled on it run on the thread that built this form.
        /// </summary>
        public ViewProgress( string name, TaskScheduler ts )
        {
            InitializeComponent();
            Name = name;
            btnCancel.Text = Resources.BTN_CANCEL;
            ViewProgress.TSContext = TaskScheduler.FromCurrentSynchronizationContext();
        }


        private void ViewProgress_Load(object sender, EventArgs e)
        {
            Icon = UpdaterTool.IconManager.GetIconFromResource(Resources.ICON_default);
            Text = Resources.TRAYICON_MENU_VIEWPROGRESS;
            pictureBox.Image = Resources.ICON_128x128; 
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // A click while the app is not busy does nothing. Otherwise the button is disabled
            // first so a second click cannot request another cancel, and the pending notice is
            // shown before CancelTask is called.
            if (UpdatesManager.IsAppBusy())
            {
                btnCancel.Text = Resources.BTN_CANCEL_BUSY;
                btnCancel.Enabled = false;
                CancelPendingForm f = new CancelPendingForm();
                f.Show();

                UpdatesManager.CancelTask(null, Resources.USERABORT);
            }
        }

        private void ViewProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the event is raised off the UI thread, the handler reruns itself on that thread
            // through the synchronous Invoke. The same event args object is passed, so the caller
            // sees any Cancel value set there once Invoke returns.
            if (this.InvokeRequired)
            {
                MethodInvoker o = delegate { ViewProgress_FormClosing(sender, e); };
                this.Invoke(o);
                return;
            }

            // A close by the user is cancelled, so the same instance and its labels stay alive to be
            // shown again; the application's exit and Windows' shutdown go through.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox = new PictureBox();
            this.progressBarCurrent = new ProgressBar();
            this.lblDetails = new Label();
            this.lblPercent = new Label();
            this.btnCancel = new Button();
            this.lblDownloaded = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new Point(12, 12);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(128, 128);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // progressBarCurrent
            // 
            this.progressBarCurrent.Location = new Point(155, 62);
            this.progressBarCurrent.Name = "progressBarCurrent";
            this.progressBarCurrent.Size = new Size(255, 23);
            this.progressBarCurrent.TabIndex = 1;
            // 
            // lblDetails
            // 
            this.lblDetails.Location = new Point(158, 13);
            this.lblDetails.Name = "lblDetails";
            this.lblDetails.Size = new Size(252, 42);
            this.lblDetails.TabIndex = 2;
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new Point(155, 88);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new Size(0, 13);
            this.lblPercent.TabIndex = 3;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(335, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // lblDownloaded
            // 
            this.lblDownloaded.AutoSize = true;
            this.lblDownloaded.Location = new Point(155, 107);
            this.lblDownloaded.Name = "lblDownloaded";
            this.lblDownloaded.Size = new Size(0, 13);
            this.lblDownloaded.TabIndex = 5;
            // 
            // ViewProgress
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(437, 157);
            this.Controls.Add(this.lblDownloaded);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblPercent);
            this.Controls.Add(this.lblDetails);
            this.Controls.Add(this.progressBarCurrent);
            this.Controls.Add(this.pictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewProgress";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.ViewProgress_FormClosing);
            this.Load += new EventHandler(this.ViewProgress_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
