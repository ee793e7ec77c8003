/*
 * Builds a fixed-layout error dialog whose three buttons share one click handler. The caller sets
 * the labels, the details text and the button captions, and the handler turns the clicked caption
 * into the dialog result, which closes the form when it is shown with ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The error dialog OBDELIXExceptionManager shows: an icon, what happened (ErrorBox), where it
	/// happened (ScopeBox), the technical details (txtMore) and up to three buttons, btn3 being the
	/// rightmost. Each button closes the dialog with the result its caption names.
	/// </summary>
	internal class OBDELIXErrorForm : Form
	{
		internal PictureBox PictureBox1;
		internal Label ErrorBox;
		internal Label ScopeBox;
		internal Label lblDetails;
		internal TextBox txtMore;
		internal Button btn1;
		internal Button btn2;
		internal Button btn3;

		public OBDELIXErrorForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.PictureBox1 = new PictureBox();
			this.ErrorBox = new Label();
			this.ScopeBox = new Label();
			this.lblDetails = new Label();
			this.txtMore = new TextBox();
			this.btn1 = new Button();
			this.btn2 = new Button();
			this.btn3 = new Button();
			((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
			this.SuspendLayout();
			//
			// PictureBox1
			//
			this.PictureBox1.Location = new Point(12, 12);
			this.PictureBox1.Name = "PictureBox1";
			this.PictureBox1.Size = new Size(32, 32);
			this.PictureBox1.TabStop = false;
			//
			// ErrorBox
			//
			this.ErrorBox.Location = new Point(56, 12);
			this.ErrorBox.Name = "ErrorBox";
			this.ErrorBox.Size = new Size(416, 40);
			//
			// ScopeBox
			//
			this.ScopeBox.Location = new Point(56, 56);
			this.ScopeBox.Name = "ScopeBox";
			this.ScopeBox.Size = new Size(416, 40);
			//
			// lblDetails
			//
			this.lblDetails.Location = new Point(12, 100);
			this.lblDetails.Name = "lblDetails";
			this.lblDetails.Size = new Size(100, 16);
			this.lblDetails.Text = "Details";
			//
			// txtMore
			//
			this.txtMore.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.txtMore.Location = new Point(12, 120);
			this.txtMore.Multiline = true;
			this.txtMore.Name = "txtMore";
			this.txtMore.ReadOnly = true;
			this.txtMore.ScrollBars = ScrollBars.Both;
			this.txtMore.Size = new Size(460, 180);
			this.txtMore.TabIndex = 3;
			this.txtMore.WordWrap = false;
			//
			// btn1
			//
			this.btn1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btn1.Location = new Point(235, 312);
			this.btn1.Name = "btn1";
			this.btn1.Size = new Size(75, 23);
			this.btn1.TabIndex = 0;
			this.btn1.Text = "Button1";
			this.btn1.Click += new EventHandler(this.btn_Click);
			//
			// btn2
			//
			this.btn2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btn2.Location = new Point(316, 312);
			this.btn2.Name = "btn2";
			this.btn2.Size = new Size(75, 23);
			this.btn2.TabIndex = 1;
			this.btn2.Text = "Button2";
			this.btn2.Click += new EventHandler(this.btn_Click);
			//
			// btn3
			//
			this.btn3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btn3.Location = new Point(397, 312);
			this.btn3.Name = "btn3";
			this.btn3.Size = new Size(75, 23);
			this.btn3.TabIndex = 2;
			this.btn3.Text = "Button3";
			this.btn3.Click += new EventHandler(this.btn_Click);
			//
			// OBDELIXErrorForm
			//
			this.ClientSize = new Size(484, 347);
			this.Controls.Add(this.PictureBox1);
			this.Controls.Add(this.ErrorBox);
			this.Controls.Add(this.ScopeBox);
			this.Controls.Add(this.lblDetails);
			this.Controls.Add(this.txtMore);
			this.Controls.Add(this.btn1);
			this.Controls.Add(this.btn2);
			this.Controls.Add(this.btn3);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(400, 300);
			this.Name = "OBDELIXErrorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Error";
			((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void btn_Click(object sender, EventArgs e)
		{
			// Ampersands are stripped so that a caption with a mnemonic, such as "&Retry", still
			// matches. Any caption not listed, including the designer default "Button1", gives OK.
			switch (((Button)sender).Text.Replace("&", string.Empty))
			{
				case "Abort": this.DialogResult = DialogResult.Abort; break;
				case "Retry": this.DialogResult = DialogResult.Retry; break;
				case "Ignore": this.DialogResult = DialogResult.Ignore; break;
				case "Yes": this.DialogResult = DialogResult.Yes; break;
				case "No": this.DialogResult = DialogResult.No; break;
				case "Cancel": this.DialogResult = DialogResult.Cancel; break;
				default: this.DialogResult = DialogResult.OK; break;
			}
		}
	}
}
