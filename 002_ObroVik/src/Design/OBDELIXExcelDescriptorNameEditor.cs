namespace ObroVik.Design
{
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using ObroVik.MSO;

	/// <summary>
	/// Drop-down editor of a name on an Excel function or parameter descriptor: it lists the names
	/// the XLL module's root designer finds in the project's code (Scan). NewValue holds the name
	/// picked in the last edit; the designer checks it when the property changes and then clears it.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class OBDELIXExcelDescriptorNameEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc = null;
		private ListBox listBox;
		private string newValue = string.Empty;

		protected OBDELIXExcelDescriptorNameEditor()
		{
			this.listBox = new ListBox();
			this.listBox.MouseUp += new MouseEventHandler(this.listBox_MouseUp);
			this.listBox.BorderStyle = BorderStyle.None;
			this.listBox.Sorted = true;
		}

		public string NewValue
		{
			get { return this.newValue; }
			set { this.newValue = value; }
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			this.newValue = string.Empty;
			try
			{
				this.edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
				IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (this.edSvc != null && host != null)
				{
					ArrayList names = this.Scan(host.GetDesigner(host.RootComponent), context.Instance, this.listBox);
					if (names != null)
					{
						this.listBox.Items.Clear();
						foreach (object name in names)
							this.listBox.Items.Add(name);
						this.edSvc.DropDownControl(this.listBox);
						if (this.listBox.SelectedIndex > -1 && (string)value != (string)this.listBox.Items[this.listBox.SelectedIndex])
						{
							this.newValue = (string)this.listBox.Items[this.listBox.SelectedIndex];
							value = this.newValue;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return value;
		}

		/// <summary>The names to offer for the edited descriptor, or null when the root designer has none.</summary>
		protected abstract ArrayList Scan(IDesigner designer, object instance, ListBox listBox);

		private void listBox_MouseUp(object sender, MouseEventArgs e)
		{
			this.edSvc.CloseDropDown();
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance != null)
				return UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
	}
}
