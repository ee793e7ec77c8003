using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The progress window of a publish run: a label, a progress bar and a Cancel button that asks
    /// the worker to cancel. The user cannot close it; the publish form closes it when the worker is
    /// done (CanClose, or the dialog result it sets).
    /// </summary>
    internal class PublishProgressForm : Form
    {
        public ProgressBar Progress;
        public Label ProgressLabel;
        public Button CancelBtn;
        private readonly BackgroundWorker worker;

        public PublishProgressForm(BackgroundWorker worker)
        {
            this.worker = worker;
            ProgressLabel = new Label { Location = new Point(12, 12), Size = new Size(360, 34) };
            Progress = new ProgressBar { Location = new Point(12, 50), Size = new Size(360, 20) };
            CancelBtn = new Button { Text = "Cancel", Location = new Point(297, 80), Size = new Size(75, 23) };
            CancelBtn.Click += CancelBtn_Click;
            Controls.AddRange(new Control[] { ProgressLabel, Progress, CancelBtn });
            Text = "Publishing...";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(384, 112);
        }

        /// <summary>
        /// True once the publish run is over; until then closing the window is refused.
        /// </summary>
        public bool CanClose { get; set; }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            CancelBtn.Enabled = false;
            if (worker != null && worker.WorkerSupportsCancellation)
                worker.CancelAsync();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!CanClose && DialogResult == DialogResult.None && e.CloseReason == CloseReason.UserClosing)
                e.Cancel = true;
            base.OnFormClosing(e);
        }
    }
}
