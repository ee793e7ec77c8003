/*
 * Drop-down editor that lists the worksheets of the document named by the edited
 * OBDELIXDocumentModule and returns the sheet the user picks. The component's designer, used as an
 * MSFormsExcelDesigner, fills the sorted ListBox through ScanWorksheets. The drop-down closes on
 * the first mouse-up. NewValue is cleared at the start of each call and set only when a different
 * sheet is chosen.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObroVik.Projects.Common;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class OBDELIXExcelWorksheetNameEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc = null;
		private ListBox listBox = null;
		/// <summary>
		/// Empty after an edit that left the value unchanged, otherwise the newly picked sheet
		/// name.
		/// </summary>
		private string newValue = string.Empty;

		public OBDELIXExcelWorksheetNameEditor()
		{
			listBox = new ListBox();
			listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
			listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			listBox.Sorted = true;
			listBox.HorizontalScrollbar = true;
		}

		public string NewValue
		{
			get { return newValue; }
			set { newValue = value; }
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			newValue = string.Empty;

			try
			{
				edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
				if( edSvc != null )
				{
					IDesignerHost dh = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if( dh != null )
					{
						IDesigner desd = dh.GetDesigner((IComponent)context.Instance);
						if ( desd is IMSFormsDesigner) 
						{ 
							listBox.Items.Clear();

							(desd as MSFormsExcelDesigner).ScanWorksheets(listBox, (context.Instance as ObroVik.MSO.OBDELIXDocumentModule).GetDocumentName());

							// Blocks until the drop-down closes; the MouseUp handler closes it
							// after one click.
							edSvc.DropDownControl(listBox);

							if(listBox.SelectedIndex > -1)
							{
								// No pick, or a pick equal to the current value, returns the value
								// untouched.
								if((string)value != (string)listBox.Items[listBox.SelectedIndex])
								{
									newValue = (string)listBox.Items[listBox.SelectedIndex];
									value = newValue;
								}
							}															
						}
					}
				}
			}
			catch(Exception e)
			{
				// Errors appear in a message box, and the incoming value is returned.
				System.Windows.Forms.MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			return value;
		}

		private void listBox_MouseUp(object sender, MouseEventArgs e)
		{
			edSvc.CloseDropDown();
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if( context != null && context.Instance != null )
			{
				return  UITypeEditorEditStyle.DropDown;
			}

			return base.GetEditStyle(context);
		}
	}
}
