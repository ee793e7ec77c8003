/*
 * Provides a drop-down property editor that fills a list box with ProgID-style choices from the
 * root designer and returns the item the user picks. EditValue asks the provider for the editor
 * service and the designer host, then looks up the designer of the host's root component and
 * branches on its type. An AddinModuleDesigner fills the list according to the edited property's
 * name; an XLLModuleDesigner fills it only for ModuleProgID. The list box is built once in the
 * constructor and reused on every call, so each call clears it first. A mouse-up in the list
 * closes the drop-down, DropDownControl then returns, and the selection is read back.
 */
using System.Drawing.Design;

namespace ObroVik.Design
{
    #region OBDELIXProgIdEditor
    [System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXProgIdEditor : System.Drawing.Design.UITypeEditor
    {
		/// <summary>
		/// Set on each EditValue call and used by listBox_MouseUp to close the drop-down; it stays
		/// null until EditValue has obtained the service.
		/// </summary>
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		System.Windows.Forms.ListBox listBox;
		/// <summary>
		/// Holds the picked string only when it differs from the incoming value; it is reset to
		/// empty at the start of each edit, so it stays empty after a cancel or an unchanged pick.
		/// </summary>
		private string newValue = string.Empty;

        public OBDELIXProgIdEditor()
		{
			this.listBox = new System.Windows.Forms.ListBox();
			this.listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseUp);
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			// Sorting means the entries appear alphabetically whatever order the designer's scan
			// methods add them in.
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
			// Cleared first so that NewValue read after this call never shows a pick from an
			// earlier edit.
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
						// The designer looked up belongs to the host's root component, not to
						// context.Instance, so which list appears depends on the kind of module
						// being designed.
						System.ComponentModel.Design.IDesigner designer = host.GetDesigner(host.RootComponent);
                        if (designer is AddinModuleDesigner)
                        {
                            this.listBox.Items.Clear();
                            // The property name chooses the scan: ModuleProgID lists additional
                            // modules, PageProgID and PageType both list property pages (with the
                            // flag true and false), and ControlProgID lists task panes; any other
                            // name leaves the list empty, but it is still dropped down.
                            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(context.PropertyDescriptor.Name, "ModuleProgID"))
                            {
                                (designer as AddinModuleDesigner).ScanAdditionalModules(this.listBox);
                            }
                            else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(context.PropertyDescriptor.Name, "PageProgID"))
                            {
                                (designer as AddinModuleDesigner).ScanOlPropertyPages(this.listBox, true);
                            }
                            else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(context.PropertyDescriptor.Name, "PageType"))
                            {
                                (designer as AddinModuleDesigner).ScanOlPropertyPages(this.listBox, false);
                            }
                            else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(context.PropertyDescriptor.Name, "ControlProgID"))
                            {
                                (designer as AddinModuleDesigner).ScanTaskPanes(this.listBox, true);
                            }
                            // Drop down the list box
                            edSvc.DropDownControl(this.listBox);

                            // Exit if nothing was selected
                            if (this.listBox.SelectedIndex > -1)
                            {
                                // Get the selected value
                                if ((string)value != (string)this.listBox.Items[this.listBox.SelectedIndex])
                                {
                                    // A pick equal to the current value leaves NewValue empty and
                                    // value unchanged; only a different string replaces the
                                    // returned value.
                                    this.newValue = (string)this.listBox.Items[this.listBox.SelectedIndex];
                                    value = this.newValue;
                                }
                            }
                        }
                        else if (designer is XLLModuleDesigner)
                        {
                            this.listBox.Items.Clear();
                            // For an XLL module only ModuleProgID gets entries; any other property
                            // shows an empty list.
                            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(context.PropertyDescriptor.Name, "ModuleProgID"))
                            {
                                (designer as XLLModuleDesigner).ScanXLLAdditionalModules(this.listBox);
                            }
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
				// Any exception, such as one from a null provider or a null PropertyDescriptor, is
				// reported in a message box instead of propagating, and the incoming value is
				// returned.
				System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
			}
			return value;
		}
		
		/// <summary>
		/// Closing on mouse-up lets a single click both select an entry and end the drop-down, so
		/// DropDownControl returns with SelectedIndex already set.
		/// </summary>
		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.edSvc.CloseDropDown();
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			// The drop-down arrow appears only when there is a context with an instance; otherwise
			// the base style is used.
			if(context != null && context.Instance != null)
				return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
    }
    #endregion

}
