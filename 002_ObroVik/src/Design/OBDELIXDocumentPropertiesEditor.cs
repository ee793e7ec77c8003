using System.Drawing.Design;

namespace ObroVik.Design
{
	#region OBDELIXDocumentPropertiesEditor
	/// <summary>
	/// Drop-down editor that lists custom document properties for the document named by the edited
	/// OBDELIXDocumentModule and also writes the matching key into its PropertyValue property.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXDocumentPropertiesEditor : System.Drawing.Design.UITypeEditor
    {
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		System.Windows.Forms.ListBox listBox;
		private string newValue = string.Empty;

        /// <summary>
        /// One list box is built per editor instance and reused on every drop-down, so EditValue
        /// must clear it before filling.
        /// </summary>
        public OBDELIXDocumentPropertiesEditor()
		{
			this.listBox = new System.Windows.Forms.ListBox();
			// Closing on MouseUp makes a single click both select an item and end the drop-down.
			this.listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseUp);
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.Sorted = false;
			this.listBox.HorizontalScrollbar = true;
		}

		public string NewValue
		{
			get{return this.newValue;}
			set{this.newValue = value;}
		}

		// Displays a drop down list
		// and gets the selected value
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
			System.IServiceProvider provider, object value)		
		{
			// NewValue stays empty unless a different item is picked, so callers can tell "no
			// change" from "changed".
			this.newValue = string.Empty;
			try
			{
				// Get the Editor Service
				this.edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)
					provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
				if (this.edSvc != null)
				{
					// Clear the list and add options based on the component
					// being edited
					System.ComponentModel.Design.IDesignerHost host = provider.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) 
						as System.ComponentModel.Design.IDesignerHost;
					if(host != null)
					{
						System.ComponentModel.Design.IDesigner designer =
							host.GetDesigner((System.ComponentModel.IComponent)context.Instance);
						if(designer is IMSFormsDesigner)
						{
							this.listBox.Items.Clear();
							// ScanProperties fills keys in step with the list items; the selected
							// index is reused below to read keys, so both must stay the same
							// length and order.
							System.Collections.ArrayList keys = new System.Collections.ArrayList();
							(designer as IMSFormsDesigner).ScanProperties(this.listBox, 
								(context.Instance as ObroVik.MSO.OBDELIXDocumentModule).GetDocumentName(), keys);

							// Drop down the list box
							edSvc.DropDownControl(this.listBox);

							// Exit if nothing was selected
							if (this.listBox.SelectedIndex > -1)
							{
								// Get the selected value
								if((string)value != (string)this.listBox.Items[this.listBox.SelectedIndex])
								{
									this.newValue = (string)this.listBox.Items[this.listBox.SelectedIndex];
									value = this.newValue;
								}

								// PropertyValue is set even when the picked name equals the
								// current value, so the key is refreshed on every selection.
								System.ComponentModel.PropertyDescriptor descr = System.ComponentModel.TypeDescriptor.GetProperties(context.Instance)["PropertyValue"];
								if (descr != null)
								{
									descr.SetValue(context.Instance, keys[this.listBox.SelectedIndex].ToString());
								}

							}
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				// Any failure is shown to the user and the original value is returned unchanged.
				System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
			}
			return value;
		}
		
		/// <summary>
		/// edSvc is set in EditValue before the drop-down opens, so this handler only runs while it
		/// is assigned.
		/// </summary>
		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.edSvc.CloseDropDown();
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			// Without a component instance there is nothing to scan, so the default edit style
			// applies.
			if(context != null && context.Instance != null)
				return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
	}
	#endregion
}
