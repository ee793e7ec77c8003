namespace ObroVik.Projects.Common
{
	/// <summary>
	/// A custom button of a MessageBoxEx: its caption (Text), the result Show returns when it is
	/// pressed (Value), its tooltip (HelpText), and whether Enter (IsDefaultButton) or Esc and
	/// closing the box (IsCancelButton) press it.
	/// </summary>
	internal class MessageBoxExButton
	{
		private string text;
		private string value;
		private string helpText;
		private bool isCancelButton;
		private bool isDefaultButton;

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public string HelpText
		{
			get { return helpText; }
			set { helpText = value; }
		}

		public bool IsCancelButton
		{
			get { return isCancelButton; }
			set { isCancelButton = value; }
		}

		public bool IsDefaultButton
		{
			get { return isDefaultButton; }
			set { isDefaultButton = value; }
		}
	}
}
