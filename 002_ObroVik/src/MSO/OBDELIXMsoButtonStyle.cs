namespace ObroVik.MSO
{
	/// <summary>
	/// The style of a command bar button (msoButton* and obdelixMsoButton* name the same values;
	/// the numbers are Office's MsoButtonStyle).
	/// </summary>
	public enum OBDELIXMsoButtonStyle
	{
		msoButtonAutomatic = 0,
		obdelixMsoButtonAutomatic = msoButtonAutomatic,
		msoButtonCaption = 2,
		obdelixMsoButtonCaption = msoButtonCaption,
		msoButtonIcon = 1,
		obdelixMsoButtonIcon = msoButtonIcon,
		msoButtonIconAndCaption = 3,
		obdelixMsoButtonIconAndCaption = msoButtonIconAndCaption,
		msoButtonIconAndCaptionBelow = 11,
		obdelixMsoButtonIconAndCaptionBelow = msoButtonIconAndCaptionBelow,
		msoButtonIconAndWrapCaption = 7,
		obdelixMsoButtonIconAndWrapCaption = msoButtonIconAndWrapCaption,
		msoButtonIconAndWrapCaptionBelow = 15,
		obdelixMsoButtonIconAndWrapCaptionBelow = msoButtonIconAndWrapCaptionBelow,
		msoButtonWrapCaption = 14,
		obdelixMsoButtonWrapCaption = msoButtonWrapCaption
	}
}
