using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design
{
    /// <summary>
    /// The product's About box: product name, version and the licence status the caller sets
    /// (the designers and the smart tag runtime show it with Status = "Trial").
    /// </summary>
    internal class About : Form
    {
        private readonly Label productLabel;
        private readonly Label versionLabel;
        private readonly Label statusLabel;
        private readonly Button okButton;

        public About()
        {
            productLabel = new Label { Text = "ObroVik for Microsoft Office and .NET", AutoSize = true, Location = new Point(16, 16), Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
            versionLabel = new Label { Text = "Version " + typeof(About).Assembly.GetName().Version, AutoSize = true, Location = new Point(16, 44) };
            statusLabel = new Label { AutoSize = true, Location = new Point(16, 68) };
            okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(236, 100), Size = new Size(75, 23) };

            Text = "About ObroVik for Microsoft Office and .NET";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(327, 139);
            AcceptButton = okButton;
            CancelButton = okButton;
            Controls.AddRange(new Control[] { productLabel, versionLabel, statusLabel, okButton });
            Status = string.Empty;
        }

        /// <summary>
        /// The licence status shown in the box, e.g. "Trial".
        /// </summary>
        public string Status
        {
            get { return status; }
            set
            {
                status = value ?? string.Empty;
                statusLabel.Text = status.Length > 0 ? "Status: " + status : string.Empty;
            }
        }
        private string status;
    }
}
