/*
 * Builds the window behind MessageBoxEx. Callers add buttons and links, then call LayoutBox before
 * showing. LayoutBox adds URL links, sizes the message, places the check box and right-aligns the
 * button row. Each button's Tag holds its value. A click copies the Tag into Result and closes the
 * window. Any other close takes the Tag of CustomCancelButton, if one is set. Link clicks run the
 * command found for the link's text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The window of a MessageBoxEx: an icon, the message (with links), an optional "save my
	/// response" check box and a row of buttons. Result is the value of the button pressed, or the
	/// value of CustomCancelButton when the window is closed otherwise.
	/// </summary>
	internal class MessageBoxExForm : Form
	{
		/// <summary>
		/// The wrap width used when measuring the message, so long text grows taller rather than
		/// wider.
		/// </summary>
		private const int MaxTextWidth = 460;

		private PictureBox iconBox;
		private LinkLabel messageLabel;
		private CheckBox saveResponseCheck;
		private FlowLayoutPanel buttonPanel;
		private ToolTip toolTip;
		private Button customCancelButton;
		/// <summary>
		/// Stays null until a button is clicked or OnFormClosing fills it from CustomCancelButton;
		/// once set, closing does not overwrite it.
		/// </summary>
		private string result;
		private Dictionary<string, string> linkCommands;
		private bool detectUrls;
		private bool saveResponseVisible;

		public MessageBoxExForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.iconBox = new PictureBox();
			this.messageLabel = new LinkLabel();
			this.saveResponseCheck = new CheckBox();
			this.buttonPanel = new FlowLayoutPanel();
			this.toolTip = new ToolTip();
			this.SuspendLayout();
			//
			// iconBox
			//
			this.iconBox.Location = new Point(12, 12);
			this.iconBox.Name = "iconBox";
			this.iconBox.Size = new Size(32, 32);
			this.iconBox.SizeMode = PictureBoxSizeMode.CenterImage;
			this.iconBox.TabStop = false;
			//
			// messageLabel
			//
			this.messageLabel.AutoSize = false;
			this.messageLabel.Location = new Point(56, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.messageLabel_LinkClicked);
			//
			// saveResponseCheck
			//
			this.saveResponseCheck.AutoSize = true;
			this.saveResponseCheck.Name = "saveResponseCheck";
			this.saveResponseCheck.Visible = false;
			//
			// buttonPanel
			//
			this.buttonPanel.AutoSize = false;
			this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.WrapContents = false;
			//
			// MessageBoxExForm
			//
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new Size(300, 120);
			this.Controls.Add(this.iconBox);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.saveResponseCheck);
			this.Controls.Add(this.buttonPanel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageBoxExForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The button that Esc and closing the window press.
		/// </summary>
		public Button CustomCancelButton
		{
			get { return customCancelButton; }
			set
			{
				customCancelButton = value;
				// Esc then clicks this button, which goes through button_Click and sets Result
				// from its Tag.
				this.CancelButton = value;
			}
		}

		public string Result
		{
			get { return result; }
		}

		public string Message
		{
			get { return messageLabel.Text; }
			set
			{
				messageLabel.Text = value ?? string.Empty;
				// Old link ranges would point into the replaced text, so they are dropped.
				messageLabel.Links.Clear();
			}
		}

		public Image MessageIcon
		{
			get { return iconBox.Image; }
			set { iconBox.Image = value; }
		}

		public bool SaveResponseVisible
		{
			get { return saveResponseVisible; }
			set
			{
				saveResponseVisible = value;
				saveResponseCheck.Visible = value;
			}
		}

		public string SaveResponseText
		{
			get { return saveResponseCheck.Text; }
			set { saveResponseCheck.Text = value; }
		}

		public bool SaveResponseChecked
		{
			get { return saveResponseCheck.Checked; }
			set { saveResponseCheck.Checked = value; }
		}

		public Dictionary<string, string> LinkCommands
		{
			get { return linkCommands; }
			set { linkCommands = value; }
		}

		/// <summary>
		/// When set, the URLs written in the message become links that open them.
		/// </summary>
		public bool DetectUrls
		{
			get { return detectUrls; }
			set { detectUrls = value; }
		}

		/// <summary>
		/// Inserts text at position of the message and makes it a link.
		/// </summary>
		public void InsertLink(string text, int position)
		{
			string message = messageLabel.Text;
			if (position < 0)
				position = 0;
			if (position > message.Length)
				position = message.Length;
			// Links at or after the insertion point shift by the inserted length. For example,
			// inserting "here" (4) at 4 moves a link starting at 4 to 8. Links are gathered before
			// Text changes and re-added after.
			List<LinkLabel.Link> links = new List<LinkLabel.Link>();
			foreach (LinkLabel.Link link in messageLabel.Links)
			{
				if (link.Start >= position)
					link.Start += text.Length;
				links.Add(link);
			}
			messageLabel.Text = message.Substring(0, position) + text + message.Substring(position);
			messageLabel.Links.Clear();
			foreach (LinkLabel.Link link in links)
				messageLabel.Links.Add(link);
			// The LinkData is the inserted text, which messageLabel_LinkClicked looks up in
			// LinkCommands.
			messageLabel.Links.Add(position, text.Length, text);
		}

		public Button AddButton(MessageBoxExButton button)
		{
			Button b = new Button();
			b.Text = button.Text;
			// The Tag carries Value; button_Click and OnFormClosing read it as Result.
			b.Tag = button.Value;
			b.AutoSize = true;
			b.MinimumSize = new Size(75, 23);
			b.Click += new EventHandler(this.button_Click);
			if (!string.IsNullOrEmpty(button.HelpText))
				toolTip.SetToolTip(b, button.HelpText);
			buttonPanel.Controls.Add(b);
			// The panel flows right to left, so the first button added must come leftmost.
			buttonPanel.Controls.SetChildIndex(b, 0);
			// Each default button replaces AcceptButton, so the last one added wins.
			if (button.IsDefaultButton)
				this.AcceptButton = b;
			if (button.IsCancelButton)
				this.CustomCancelButton = b;
			return b;
		}

		/// <summary>
		/// Sizes the window to its message and buttons.
		/// </summary>
		public void LayoutBox()
		{
			if (detectUrls)
			{
				// Matches that overlap an existing link are skipped. Ranges are half-open: a link
				// at 10 with length 5 ends before 15, so a match at 15 is kept.
				foreach (Match m in Regex.Matches(messageLabel.Text, @"\b(https?|ftp)://[^\s]+|\bwww\.[^\s]+"))
				{
					bool overlaps = false;
					foreach (LinkLabel.Link link in messageLabel.Links)
						overlaps |= m.Index < link.Start + link.Length && link.Start < m.Index + m.Length;
					if (!overlaps)
						messageLabel.Links.Add(m.Index, m.Length, m.Value);
				}
			}
			Size textSize = TextRenderer.MeasureText(messageLabel.Text + " ", this.Font, new Size(MaxTextWidth, int.MaxValue), TextFormatFlags.WordBreak);
			bool hasIcon = iconBox.Image != null;
			iconBox.Visible = hasIcon;
			int left = hasIcon ? 56 : 12;
			messageLabel.Location = new Point(left, 12);
			// With an icon, the label is at least 32 high so it lines up with the 32-pixel icon
			// box.
			messageLabel.Size = new Size(textSize.Width + 4, Math.Max(textSize.Height, hasIcon ? 32 : 0) + 4);
			int y = messageLabel.Bottom + 12;
			if (saveResponseVisible)
			{
				saveResponseCheck.Location = new Point(left, y);
				y = saveResponseCheck.Bottom + 8;
			}
			Size panelSize = new Size(0, 0);
			// Width sums each button's preferred size, raised to MinimumSize, plus margins; height
			// is the tallest. For example, two 75-wide buttons with 3-pixel margins give 162.
			foreach (Control b in buttonPanel.Controls)
			{
				Size size = b.GetPreferredSize(Size.Empty);
				size = new Size(Math.Max(size.Width, b.MinimumSize.Width), Math.Max(size.Height, b.MinimumSize.Height));
				panelSize.Width += size.Width + b.Margin.Horizontal;
				panelSize.Height = Math.Max(panelSize.Height, size.Height + b.Margin.Vertical);
			}
			buttonPanel.Size = panelSize;
			// Keeps 12 pixels right of the message and 12 on each side of the buttons. For
			// example, a label right edge of 400 and a panel of 162 give 412, and the panel sits
			// at 412-162-12=238.
			int width = Math.Max(messageLabel.Right + 12, panelSize.Width + 24);
			if (saveResponseVisible)
				width = Math.Max(width, saveResponseCheck.Right + 12);
			buttonPanel.Location = new Point(width - panelSize.Width - 12, y);
			this.ClientSize = new Size(width, y + panelSize.Height + 12);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// A close without a click takes the cancel button's value; with no cancel button,
			// Result stays null.
			if (result == null && customCancelButton != null)
				result = customCancelButton.Tag as string;
			base.OnFormClosing(e);
		}

		private void button_Click(object sender, EventArgs e)
		{
			result = ((Button)sender).Tag as string;
			// Every button reports OK, so callers read Result, not DialogResult.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void messageLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string command;
			string text = e.Link.LinkData as string;
			if (text == null)
				return;
			// LinkCommands is checked first. Without an entry, the link text itself is run only
			// when DetectUrls is set.
			if (linkCommands == null || !linkCommands.TryGetValue(text, out command))
				command = detectUrls ? text : null;
			if (!string.IsNullOrEmpty(command))
			{
				try
				{
					// Any exception from starting the command is ignored, and the box stays open
					// unchanged.
					Process.Start(command);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
