/*
 * Builds a resizable tool-window dialog whose grid fills the form and grows with it. OK and Cancel
 * stay anchored bottom-right and close the dialog with their result.
 */
namespace ObroVik.Design
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The dialog of OBDELIXRibbonCTXNamesCollectionEditor: a grid of drop-down cells (column
	/// CTXName), one row per context-menu name, with OK and Cancel.
	/// </summary>
	internal class StringListEditor : Form
	{
		internal DataGridView dataGridView;
		internal DataGridViewComboBoxColumn CTXName;
		private Button okButton;
		private Button cancelButton;

		public StringListEditor()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Grid initialization and layout are suspended so every property applies as one batch
		/// before the first layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			this.dataGridView = new DataGridView();
			this.CTXName = new DataGridViewComboBoxColumn();
			this.okButton = new Button();
			this.cancelButton = new Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView
			// 
			this.dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange(new DataGridViewColumn[] { this.CTXName });
			this.dataGridView.Location = new Point(12, 12);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.Size = new Size(410, 270);
			this.dataGridView.TabIndex = 0;
			// 
			// CTXName
			// 
			this.CTXName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.CTXName.HeaderText = "Context Menu Name";
			this.CTXName.Name = "CTXName";
			this.CTXName.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
			// 
			// okButton
			// 
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(266, 292);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(347, 292);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// StringListEditor
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(434, 327);
			this.Controls.Add(this.dataGridView);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Name = "StringListEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Context Menu Names";
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
