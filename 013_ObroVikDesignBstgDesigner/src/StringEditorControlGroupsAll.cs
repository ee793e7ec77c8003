using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// The property-grid editor of a command bar edit box's Text: drops down a multi-line text
	/// box under the grid row and hands the edited text back when it closes.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StringEditorControlGroupsAll : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService editorService = null;
			if (provider != null)
			{
				editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			}
			if (editorService == null)
			{
				return value;
			}

			TextBox textBox = new TextBox();
			textBox.Multiline = true;
			textBox.AcceptsReturn = true;
			textBox.ScrollBars = ScrollBars.Vertical;
			textBox.Height = 80;
			textBox.Text = value as string;
			editorService.DropDownControl(textBox);
			string result = textBox.Text;
			textBox.Dispose();
			return result;
		}
	}
}
