/*
 * Lets a property grid pick one MS Forms control name from a drop-down list. EditValue goes from
 * the edited component to its ADXMSFormsControlDesigner, then to the designer of that designer's
 * Module, and that IMSFormsDesigner fills the ListBox. The chosen string becomes the new value.
 * The list box is built once per editor and refilled on each edit. The MouseUp handler closes the
 * drop-down through the service stored by the latest EditValue call.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class ADXMSFormsControlNameEditor : UITypeEditor
	{
		/// <summary>
		/// Stored by EditValue and read by listBox_MouseUp, so the handler closes the drop-down
		/// that EditValue opened.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;
		private ListBox listBox = null;

		public ADXMSFormsControlNameEditor()
		{
			listBox = new ListBox();
			listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
			listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			// Sorted, so names appear alphabetically whatever order the scan adds them in.
			listBox.Sorted = true;
			listBox.HorizontalScrollbar = true;
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			if( context != null && context.Instance != null && provider != null )
			{
				
				try
				{
					edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
					if( edSvc != null )
					{
						IDesignerHost dh = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
						if( dh != null )
						{
							IDesigner desd = dh.GetDesigner((IComponent)context.Instance);
							// Any other designer, here or for the module, ends the edit with no
							// drop-down and the value unchanged.
							if (desd is ADXMSFormsControlDesigner)
							{
								desd = dh.GetDesigner((IComponent)(desd as ADXMSFormsControlDesigner).Module);
								if (desd is IMSFormsDesigner)
								{
									listBox.Items.Clear();
									(desd as IMSFormsDesigner).ScanMSFormsControls(listBox, context.Instance as ObroVik.MSO.ADXMSFormsControl);
									// Blocks until the drop-down closes; a mouse-up on the list
									// closes it, so one click picks an item.
									edSvc.DropDownControl(listBox);
									// The index is -1 when the drop-down closed with nothing
									// picked; the incoming value is then returned as is.
									if(listBox.SelectedIndex > -1)
										value = (string)listBox.Items[listBox.SelectedIndex];															
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					// Any failure is shown to the user, and the incoming value is returned.
					System.Windows.Forms.MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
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
