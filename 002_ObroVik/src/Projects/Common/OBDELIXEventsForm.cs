/*
 * Adds no items itself: ChkBox is exposed for the caller to fill and to read after the dialog
 * closes. Enter and Escape press OK and Cancel.
 */
namespace ObroVik.Projects.Common
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The "Add Events" dialog of the add-in module designer: a check box per Office
	/// application whose events component the module should have.
	/// </summary>
	internal class OBDELIXEventsForm : Form
	{
		private CheckedListBox chkBox;
		private Label infoLabel;
		private Button okButton;
		private Button cancelButton;

		public OBDELIXEventsForm()
		{
			this.InitializeComponent();
		}

		public CheckedListBox ChkBox
		{
			get { return this.chkBox; }
		}

		private void InitializeComponent()
		{
			this.chkBox = new CheckedListBox();
			this.infoLabel = new Label();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new Point(12, 9);
			this.infoLabel.Size = new Size(266, 18);
			this.infoLabel.Text = "Choose the application events to handle:";
			// 
			// chkBox
			// 
			this.chkBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.chkBox.CheckOnClick = true;
			this.chkBox.IntegralHeight = false;
			this.chkBox.Location = new Point(12, 30);
			this.chkBox.Name = "chkBox";
			this.chkBox.Size = new Size(266, 210);
			this.chkBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(122, 250);
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(203, 250);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// OBDELIXEventsForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(290, 285);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.chkBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OBDELIXEventsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add Events";
			this.ResumeLayout(false);
		}
	}
}
