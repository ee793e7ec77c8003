using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// A message box with custom buttons that returns the value of the button pressed as a
	/// string, with an optional "save my response" check box and links in its text. Made and
	/// removed by name through MessageBoxExManager.
	/// </summary>
	internal class MessageBoxEx
	{
		private readonly string name;
		private MessageBoxExForm form = new MessageBoxExForm();
		private string caption = string.Empty;
		private Icon appIcon;
		private bool showAppIcon;
		private MessageBoxExIcon icon = MessageBoxExIcon.None;
		private Icon customIcon;
		private IntPtr mainWindowHandle = IntPtr.Zero;
		private bool visualStudioStyle = true;
		private bool allowSaveResponse;
		private bool useSavedResponse = true;
		private bool saveResponse;

		public event MessageBoxClosedEventHandler OnClosed;

		internal MessageBoxEx(string name)
		{
			this.name = name;
			form.FormClosed += new FormClosedEventHandler(this.form_FormClosed);
		}

		/// <summary>
		/// The window; its CustomCancelButton is the button Esc presses.
		/// </summary>
		public MessageBoxExForm NativeForm
		{
			get { return form; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? string.Empty; }
		}

		public string Text
		{
			get { return form.Message; }
			set { form.Message = value; }
		}

		public Font Font
		{
			get { return form.Font; }
			set { form.Font = value; }
		}

		/// <summary>
		/// The icon of the window's title bar, shown when ShowAppIcon is set.
		/// </summary>
		public Icon AppIcon
		{
			get { return appIcon; }
			set { appIcon = value; }
		}

		public bool ShowAppIcon
		{
			get { return showAppIcon; }
			set { showAppIcon = value; }
		}

		/// <summary>
		/// The standard icon beside the text; CustomIcon, when set, is shown instead.
		/// </summary>
		public MessageBoxExIcon Icon
		{
			get { return icon; }
			set { icon = value; }
		}

		public Icon CustomIcon
		{
			get { return customIcon; }
			set { customIcon = value; }
		}

		public FormStartPosition StartPosition
		{
			get { return form.StartPosition; }
			set { form.StartPosition = value; }
		}

		/// <summary>
		/// With StartPosition Manual, the box is centred on this window.
		/// </summary>
		public IntPtr MainWindowHandle
		{
			get { return mainWindowHandle; }
			set { mainWindowHandle = value; }
		}

		public bool VisualStudioStyle
		{
			get { return visualStudioStyle; }
			set { visualStudioStyle = value; }
		}

		public bool AllowSaveResponse
		{
			get { return allowSaveResponse; }
			set { allowSaveResponse = value; }
		}

		/// <summary>
		/// When set, Show returns the response saved earlier for this box's name without showing
		/// the box.
		/// </summary>
		public bool UseSavedResponse
		{
			get { return useSavedResponse; }
			set { useSavedResponse = value; }
		}

		public string SaveResponseText
		{
			get { return form.SaveResponseText; }
			set { form.SaveResponseText = value; }
		}

		/// <summary>
		/// Whether the user checked "save my response" when the box closed.
		/// </summary>
		public bool SaveResponse
		{
			get { return saveResponse; }
		}

		/// <summary>
		/// The command each link's text starts when clicked (InsertLink).
		/// </summary>
		public Dictionary<string, string> LinkCommands
		{
			get { return form.LinkCommands; }
			set { form.LinkCommands = value; }
		}

		public void InsertLink(string text, int position)
		{
			form.InsertLink(text, position);
		}

		public Button AddButton(MessageBoxExButton button)
		{
			return form.AddButton(button);
		}

		/// <summary>
		/// Adds a button with a caption and a result value.
		/// </summary>
		public Button AddButton(string text, string value, bool isDefault)
		{
			MessageBoxExButton button = new MessageBoxExButton();
			button.Text = text;
			button.Value = value;
			button.IsDefaultButton = isDefault;
			return form.AddButton(button);
		}

		/// <summary>
		/// Adds a standard button; its result is its name (Ok, Cancel, Yes ...).
		/// </summary>
		public Button AddButton(MessageBoxExButtons button, bool isDefault)
		{
			string text;
			switch (button)
			{
				case MessageBoxExButtons.Ok: text = "OK"; break;
				case MessageBoxExButtons.Cancel: text = "Cancel"; break;
				case MessageBoxExButtons.Yes: text = "&Yes"; break;
				case MessageBoxExButtons.No: text = "&No"; break;
				case MessageBoxExButtons.Abort: text = "&Abort"; break;
				case MessageBoxExButtons.Retry: text = "&Retry"; break;
				case MessageBoxExButtons.Ignore: text = "&Ignore"; break;
				default: text = button.ToString(); break;
			}
			return AddButton(text, button.ToString(), isDefault);
		}

		public string Show()
		{
			return Show(null, true);
		}

		public string Show(IWin32Window owner)
		{
			return Show(owner, true);
		}

		/// <summary>
		/// Shows the box. Modal: waits and returns the value of the button pressed. Modeless:
		/// returns at once with null; OnClosed gives the result.
		/// </summary>
		public string Show(IWin32Window owner, bool modal)
		{
			string saved;
			if (useSavedResponse && MessageBoxExManager.TryGetSavedResponse(name, out saved))
				return saved;
			Prepare(owner);
			if (!modal)
			{
				if (owner != null)
					form.Show(owner);
				else
					form.Show();
				return null;
			}
			if (owner != null)
				form.ShowDialog(owner);
			else
				form.ShowDialog();
			return form.Result;
		}

		private void Prepare(IWin32Window owner)
		{
			form.Text = caption;
			if (appIcon != null)
				form.Icon = appIcon;
			form.ShowIcon = showAppIcon && appIcon != null;
			form.MessageIcon = (customIcon != null) ? customIcon.ToBitmap() : StandardIcon(icon);
			form.SaveResponseVisible = allowSaveResponse;
			if (owner == null)
				form.StartPosition = (form.StartPosition == FormStartPosition.CenterParent) ? FormStartPosition.CenterScreen : form.StartPosition;
			form.LayoutBox();
			if (form.StartPosition == FormStartPosition.Manual)
			{
				Control main = (mainWindowHandle != IntPtr.Zero) ? Control.FromHandle(mainWindowHandle) : null;
				Rectangle bounds = (main != null) ? main.RectangleToScreen(main.ClientRectangle) : Screen.PrimaryScreen.WorkingArea;
				form.Location = new Point(bounds.Left + (bounds.Width - form.Width) / 2, bounds.Top + (bounds.Height - form.Height) / 2);
			}
		}

		private static Image StandardIcon(MessageBoxExIcon icon)
		{
			switch (icon)
			{
				case MessageBoxExIcon.Error: return SystemIcons.Error.ToBitmap();
				case MessageBoxExIcon.Warning: return SystemIcons.Warning.ToBitmap();
				case MessageBoxExIcon.Information: return SystemIcons.Information.ToBitmap();
				case MessageBoxExIcon.Exclamation: return SystemIcons.Exclamation.ToBitmap();
				case MessageBoxExIcon.Question: return SystemIcons.Question.ToBitmap();
				default: return null;
			}
		}

		private void form_FormClosed(object sender, FormClosedEventArgs e)
		{
			saveResponse = allowSaveResponse && form.SaveResponseChecked;
			if (saveResponse && form.Result != null)
				MessageBoxExManager.SaveResponse(name, form.Result);
			if (OnClosed != null)
				OnClosed(this, form.Result, e.CloseReason);
		}

		internal void Dispose()
		{
			if (!form.IsDisposed)
				form.Dispose();
		}
	}
}
