/*
 * Wraps an editable OBDELIXListView whose combo choices are Default, then each version
 * Utilities.GetFrameworkVersions returns. Callers supply the rows and columns through HostList,
 * and OK first ends any open cell edit so that its text is kept.
 */
namespace ObroVik.Projects.Common
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The "Host Configuration" dialog (HostConfig.RunHostConfig): one row per Office host with
	/// the .NET runtime its .exe.config asks for; a click on the Host Config cell offers "Default"
	/// and the framework versions installed on this machine.
	/// </summary>
	internal class OBDELIXHostConfigForm : Form
	{
		private OBDELIXListView hostList;
		private Label infoLabel;
		private Button okButton;
		private Button cancelButton;

		public OBDELIXHostConfigForm()
		{
			// hostList exists only after this call.
			this.InitializeComponent();
			this.hostList.ComboItems.Add("Default");
			foreach (string version in Utilities.GetFrameworkVersions())
				this.hostList.ComboItems.Add(version);
		}

		public OBDELIXListView HostList
		{
			get { return this.hostList; }
		}

		private void InitializeComponent()
		{
			this.hostList = new OBDELIXListView();
			this.infoLabel = new Label();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new Point(12, 9);
			this.infoLabel.Size = new Size(296, 30);
			this.infoLabel.Text = "Choose the .NET Framework version each host application loads:";
			// 
			// hostList
			// 
			this.hostList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.hostList.Location = new Point(12, 42);
			this.hostList.Name = "hostList";
			this.hostList.Size = new Size(296, 215);
			this.hostList.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(152, 267);
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += delegate { this.hostList.EndEdit(); };
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(233, 267);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// OBDELIXHostConfigForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(320, 302);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.hostList);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OBDELIXHostConfigForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Host Configuration";
			this.ResumeLayout(false);
		}
	}
}
