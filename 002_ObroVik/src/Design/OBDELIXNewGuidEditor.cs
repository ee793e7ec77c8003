/*
 * Modal editor that asks for confirmation and then replaces the value with a newly generated GUID
 * string; answering No keeps the value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class OBDELIXNewGuidEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			if( System.Windows.Forms.MessageBox.Show
				(
				"The OfficeTag property is generated automatically and will be used by ObroVik when the command bar control is refreshed. Do you want to change it?",
				"ObroVik .NET", 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question
				) == DialogResult.Yes)
			{
				// Guid.ToString() without a format gives the 36-character hyphenated form.
				return System.Guid.NewGuid().ToString();
			}

			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if( context != null && context.Instance != null )
			{
				// The Modal style puts an ellipsis button in the grid, and clicking it calls
				// EditValue.
				return  UITypeEditorEditStyle.Modal;
			}

			return base.GetEditStyle(context);
		}
	}
}
