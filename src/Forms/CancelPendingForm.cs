/*
 * A dialog that only shows a message that a cancellation is pending; it has no button of its own,
 * so it stays up until other code closes it.
 */
using System.Drawing;
using System.Windows.Forms;
using UpdaterTool.Properties;

namespace UpdaterTool.Forms
{
    /// <summary>
    /// Closed by UpdatesManager, which finds it by its Name, CANCELFORM_TITLE.
    /// </summary>
    public class CancelPendingForm : Form
    {
        private Label lblMessage;

        public CancelPendingForm()
        {
            InitializeComponent();
            Icon = IconManager.GetIconFromResource(Resources.ICON_default);
        }

        private void InitializeComponent()
        {
            lblMessage = new Label();
            SuspendLayout();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(260, 30);
            lblMessage.Text = Resources.CANCEL_PENDING;
            ClientSize = new Size(284, 54);
            Controls.Add(lblMessage);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = Resources.CANCELFORM_TITLE;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.CANCELFORM_TITLE;
            ResumeLayout(false);
        }
    }
}
