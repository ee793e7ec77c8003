/*
 * Offers a sorted drop-down of shim project names for a property on an add-in module and returns
 * the chosen name. EditValue gets the editor service and designer host. Only when the host's root
 * designer is an AddinModuleDesigner does it clear the reused list box, fill it through
 * ScanShimProjects and drop it down; a mouse-up on the list closes it so the selection can be
 * read. A differing pick is stored in NewValue and returned; otherwise the incoming value comes
 * back unchanged.
 */
using System.Drawing.Design;

namespace ObroVik.Design
{
    #region OBDELIXShimProgIdEditor
    [System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXShimProgIdEditor : System.Drawing.Design.UITypeEditor
    {
		/// <summary>
		/// Stored per edit so that the mouse-up handler can close the drop-down that EditValue
		/// opened.
		/// </summary>
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		System.Windows.Forms.ListBox listBox;
		private string newValue = string.Empty;

        public OBDELIXShimProgIdEditor()
		{
			this.listBox = new System.Windows.Forms.ListBox();
			this.listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseUp);
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.Sorted = true;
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
			// Reset on each call; it stays empty when the user cancels, clicks outside the list,
			// or picks the current value.
			this.newValue = string.Empty;
			try
			{
				// Get the Editor Service
				edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)
					provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
				if (edSvc != null)
				{
					// Clear the list and add options based on the component
					// being edited
                    System.ComponentModel.Design.IDesignerHost host = provider.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost;
					if(host != null)
					{
						System.ComponentModel.Design.IDesigner designer = host.GetDesigner(host.RootComponent);
                        // For any other root designer nothing is shown, and the value is returned
                        // as passed.
                        if (designer is AddinModuleDesigner)
                        {
                            // The list box lives as long as the editor, so old entries must be
                            // removed before rescanning or they would be listed twice.
                            this.listBox.Items.Clear();
                            (designer as AddinModuleDesigner).ScanShimProjects(this.listBox);
                            // Drop down the list box
                            edSvc.DropDownControl(this.listBox);

                            // Exit if nothing was selected
                            if (this.listBox.SelectedIndex > -1)
                            {
                                // Get the selected value
                                if ((string)value != (string)this.listBox.Items[this.listBox.SelectedIndex])
                                {
                                    this.newValue = (string)this.listBox.Items[this.listBox.SelectedIndex];
                                    value = this.newValue;
                                }
                            }
                        }
					}
				}
			}
			catch(System.Exception ex)
			{
				// Errors, including a null provider, are shown to the user, and the original value
				// is returned.
				System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
			}
			return value;
		}
		
		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.edSvc.CloseDropDown();
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			if(context != null && context.Instance != null)
				return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
    }
    #endregion

}
