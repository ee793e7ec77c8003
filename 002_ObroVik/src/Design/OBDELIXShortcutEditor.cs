/*
 * Offers a drop-down of keyboard shortcut names for a string property and returns the picked name,
 * or an empty string for the first entry. The constructor builds the whole sorted list once: a
 * (none) entry, then Ctrl, Shift and Ctrl+Shift forms of each letter, each digit, F1 through F12,
 * and a fixed set of other key names. EditValue preselects the entry matching the current value
 * and drops the list down. A mouse-up on the list closes it so the new selection can be read.
 */
using System.Drawing.Design;
namespace ObroVik.Design 
{
    #region OBDELIXShortcutEditor
    [System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXShortcutEditor : System.Drawing.Design.UITypeEditor
    {
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		System.Windows.Forms.ListBox listBox;

        public OBDELIXShortcutEditor()
		{
			char ch = '\0';

			this.listBox = new System.Windows.Forms.ListBox();
			this.listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseUp);
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.HorizontalScrollbar = true;
			this.listBox.Sorted = true;
			// BeginUpdate and the EndUpdate at the end of the constructor bracket all 265
			// additions (1 + 108 + 36 + 120), so the list is not redrawn after each one.
			this.listBox.BeginUpdate();
			this.listBox.Items.Add("(none)");
			// Code points 48 to 90 cover '0' to '9', seven punctuation characters that neither
			// branch accepts, and 'A' to 'Z'; each letter or digit adds three entries, for example
			// 65 gives Ctrl+A, Shift+A and Ctrl+Shift+A, and 48 gives Ctrl+D0, Shift+D0 and
			// Ctrl+Shift+D0.
			for (int i = 48; i <= 90; i += 1)
			{
				ch = System.Convert.ToChar(i);
				// they are uppercased already...
				if(char.IsLetter(ch))
				{
					this.listBox.Items.Add("Ctrl+" + ObroVik.Projects.Common.Utilities.ToUpperOBDELIXChar(ch).ToString());
					this.listBox.Items.Add("Shift+" + ObroVik.Projects.Common.Utilities.ToUpperOBDELIXChar(ch).ToString());
					this.listBox.Items.Add("Ctrl+Shift+" + ObroVik.Projects.Common.Utilities.ToUpperOBDELIXChar(ch).ToString());
				}
				else if(char.IsDigit(ch))
				{
					this.listBox.Items.Add("Ctrl+D" + ObroVik.Projects.Common.Utilities.ToUpperOBDELIXChar(ch).ToString());
					this.listBox.Items.Add("Shift+D" + ObroVik.Projects.Common.Utilities.ToUpperOBDELIXChar(ch).ToString());
					this.listBox.Items.Add("Ctrl+Shift+D" + ObroVik.Projects.Common.Utilities.ToUpperOBDELIXChar(ch).ToString());
				}
			}
			// F1 through F12 each get the same three modifier forms, 36 entries in all.
			for (int j = 1; j <= 12; j += 1)
			{
				this.listBox.Items.Add("Ctrl+F" + j.ToString());
				this.listBox.Items.Add("Shift+F" + j.ToString());
				this.listBox.Items.Add("Ctrl+Shift+F" + j.ToString());
			}

			// additional shortcuts
			this.AddAdditionalShortcuts("Ctrl");
			this.AddAdditionalShortcuts("Shift");
			this.AddAdditionalShortcuts("Ctrl+Shift");

			this.listBox.EndUpdate();
			// Fixed size of the drop-down; the rest of the list is reached by scrolling.
			this.listBox.Height = 180;
			this.listBox.Width = 150;
		}

		/// <summary>
		/// Prefixes each of 40 fixed key names with the given modifier text and a plus sign, so
		/// each call adds 40 entries; for example Ctrl gives Ctrl+Insert through
		/// Ctrl+OemOpenBrackets.
		/// </summary>
		private void AddAdditionalShortcuts(string extension)
		{
			this.listBox.Items.Add(extension + "+Insert");
			this.listBox.Items.Add(extension + "+Delete");
			this.listBox.Items.Add(extension + "+Back");
			this.listBox.Items.Add(extension + "+Decimal");
			this.listBox.Items.Add(extension + "+Divide");
			this.listBox.Items.Add(extension + "+Multiply");
			this.listBox.Items.Add(extension + "+Subtract");
			this.listBox.Items.Add(extension + "+Clear");
			this.listBox.Items.Add(extension + "+Add");
			this.listBox.Items.Add(extension + "+Escape");
			this.listBox.Items.Add(extension + "+Space");
			this.listBox.Items.Add(extension + "+LWin");
			this.listBox.Items.Add(extension + "+RWin");
			this.listBox.Items.Add(extension + "+Apps");
			this.listBox.Items.Add(extension + "+PgUp");
			this.listBox.Items.Add(extension + "+PgDn");
			this.listBox.Items.Add(extension + "+Up");
			this.listBox.Items.Add(extension + "+Down");
			this.listBox.Items.Add(extension + "+Right");
			this.listBox.Items.Add(extension + "+Left");
			this.listBox.Items.Add(extension + "+Home");
			this.listBox.Items.Add(extension + "+End");
			this.listBox.Items.Add(extension + "+Pause");
			this.listBox.Items.Add(extension + "+Scroll");
			this.listBox.Items.Add(extension + "+Cancel");
			this.listBox.Items.Add(extension + "+Prior");
			this.listBox.Items.Add(extension + "+Next");
			this.listBox.Items.Add(extension + "+Oemtilde");
			this.listBox.Items.Add(extension + "+OemMinus");
			this.listBox.Items.Add(extension + "+OemPlus");
			this.listBox.Items.Add(extension + "+Oemcomma");
			this.listBox.Items.Add(extension + "+OemPeriod");
			this.listBox.Items.Add(extension + "+OemQuestion");
			this.listBox.Items.Add(extension + "+OemPipe");
			this.listBox.Items.Add(extension + "+Enter");
			this.listBox.Items.Add(extension + "+OemSemicolon");
			this.listBox.Items.Add(extension + "+OemQuotes");
			this.listBox.Items.Add(extension + "+OemBackslash");
			this.listBox.Items.Add(extension + "+OemCloseBrackets");
			this.listBox.Items.Add(extension + "+OemOpenBrackets");
		}

		// Displays a drop down list
		// and sets the shortcut
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
			System.IServiceProvider provider, object value)		
		{
            // Without a context, an instance and a provider, nothing is shown and value is
            // returned as passed.
            if(context != null && context.Instance != null && provider != null)
			{
				try
				{
					edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
					if (edSvc != null)
					{
						// A null value skips preselection, so whatever selection remains from the
						// previous drop-down stays in place.
						if(value != null)
                        {
                            string shortCut = (string)value;
                            if (shortCut == string.Empty)
                                this.listBox.SelectedIndex = 0;
                            else
                            {
                                // FindString returns the first entry that starts with the text,
                                // ignoring case, or -1 if none does; both 0 and -1 fall back to
                                // the first entry.
                                int idx = this.listBox.FindString(shortCut);
                                if (idx > 0)
                                    this.listBox.SelectedIndex = idx;
                                else
                                    this.listBox.SelectedIndex = 0;
                            }
                        }
						edSvc.DropDownControl(this.listBox);
						// Index 0 maps to an empty string, and with no selection (-1) value is
						// returned unchanged.
						if(this.listBox.SelectedIndex > 0)
							value = this.listBox.Items[this.listBox.SelectedIndex];
						else if(this.listBox.SelectedIndex == 0)
							value = string.Empty;
					}
				}
				catch(System.Exception ex)
				{
					// Errors are shown in a message box, and the incoming value is returned.
					System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
				}
			}
			return value;
		}
		
		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Closing on mouse-up makes one click both pick the entry and end DropDownControl.
			this.edSvc.CloseDropDown();
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			// A drop-down is offered only when there is a context with an instance.
			if(context != null && context.Instance != null)
				return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
    }
    #endregion
}
