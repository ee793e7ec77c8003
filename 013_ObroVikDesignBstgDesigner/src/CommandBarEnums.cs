namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// How a command bar button shows its caption and icon.
	/// </summary>
	public enum CommandBarButtonStyles
	{
		None,
		ButtonCaption,
		ButtonIcon,
		ButtonIconAndCaption,
		ButtonIconAndCaptionBelow,
		ButtonIconAndWrapCaption,
		ButtonIconAndWrapCaptionBelow,
		ButtonWrapCaption
	}

	/// <summary>
	/// The pressed state of a command bar button.
	/// </summary>
	public enum CommandBarButtonStates
	{
		ButtonUp,
		ButtonDown,
		ButtonMixed
	}

	/// <summary>
	/// Whether a command bar edit or combo box shows its caption beside the box.
	/// </summary>
	public enum CommandBarEditBoxStyles
	{
		ComboNormal,
		ComboLabel
	}
}
