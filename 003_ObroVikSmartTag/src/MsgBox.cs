/*
 * Shows a message box with a single OK button, built with MessageBoxEx, using a warning or error
 * icon from DPIResources or an icon the caller supplies. It returns the string that the show call
 * yields.
 */
using System.Windows.Forms;
using System.Drawing;
using ObroVik.Projects.Common;

namespace ObroVik.SmartTag
{
	internal class MsgBox
	{
		public static string ShowWarning(object parent, string text, string caption)
		{
			return MsgBox.ShowMessage(parent, text, caption, DPIResources.mb_warning_all_32_64);
		}

		public static string ShowError(object parent, string text, string caption)
		{
			return MsgBox.ShowMessage(parent, text, caption, DPIResources.mb_error_all_32_64);
		}

		public static string ShowMessage(object parent, string text, string caption, Icon icon)
		{
			MessageBoxEx ex = null;
			string sResult = string.Empty;
			try
			{
				// The box is created under the product-name key and deleted under the same key in
				// finally, even when Show throws or the parent type is rejected; a null or empty
				// caption falls back to that name.
				ex = MessageBoxExManager.CreateMessageBox("ObroVik for Microsoft Office and .NET");
				ex.Caption = string.IsNullOrEmpty(caption) ? "ObroVik for Microsoft Office and .NET" : caption;
				ex.Font = SystemFonts.MessageBoxFont;
				ex.ShowAppIcon = false;
				ex.StartPosition = FormStartPosition.CenterScreen;
				ex.AddButton(MessageBoxExButtons.Ok, true);
				ex.CustomIcon = icon;
				ex.Text = text;
				// A null parent shows an unowned box, and an IApplicationContext lends its
				// ParentWindowHandle as owner. Any type other than IApplicationContext or
				// IWin32Window throws NotSupportedException before anything is shown.
				if (parent != null)
				{
					if (parent is IApplicationContext)
						sResult = ex.Show(((IApplicationContext)parent).ParentWindowHandle);
					else if (parent is IWin32Window)
						sResult = ex.Show((IWin32Window)parent);
					else
						throw new System.NotSupportedException("Not supported type.");
				} 
				else
					sResult = ex.Show();
			}
			finally
			{
				if (ex != null)
				{
					MessageBoxExManager.DeleteMessageBox("ObroVik for Microsoft Office and .NET");
				}
			}
			return sResult;
		}
	}
}
