/*
 * Builds a fixed-size pick list of MSForms control names entirely in code. The dialog closes with
 * OK on the OK button, Enter or a double-click, and with Cancel on Escape.
 */
using System.Windows.Forms;

namespace ObroVik.MSO
{
	/// <summary>
	/// The dialog where the document module designers pick the MSForms control to add; the
	/// designer reads the selected row of ControlsView (rows in this order).
	/// </summary>
	public class ADXMSFormsControlsForm : Form
	{
		/// <summary>
		/// Row order of the list. Any reader that maps the selected index back to a control must
		/// use this same order.
		/// </summary>
		private static readonly string[] controlNames = {
			"CommandButton", "CheckBox", "ComboBox", "Image", "Label", "ListBox",
			"OptionButton", "ScrollBar", "SpinButton", "TextBox", "ToggleButton" };

		public ADXMSFormsControlsForm()
		{
			this.Text = "MSForms Controls";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new System.Drawing.Size(260, 300);

			this.ControlsView = new ListView();
			this.ControlsView.View = View.List;
			this.ControlsView.MultiSelect = false;
			this.ControlsView.HideSelection = false;
			this.ControlsView.SetBounds(8, 8, 244, 248);
			foreach (string name in controlNames)
				this.ControlsView.Items.Add(name);
			// Preselects the first row, CommandButton, so pressing OK without clicking still
			// yields a selection.
			this.ControlsView.Items[0].Selected = true;
			// Setting DialogResult on a modal form closes it, so a double-click accepts the
			// current selection just as OK does.
			this.ControlsView.DoubleClick += (sender, e) => { this.DialogResult = DialogResult.OK; };

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(96, 266, 75, 23);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(177, 266, 75, 23);

			this.Controls.AddRange(new Control[] { this.ControlsView, ok, cancel });
			this.AcceptButton = ok;
			this.CancelButton = cancel;
		}

		public ListView ControlsView { get; private set; }
	}
}
