namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// What a ribbon tab control shows: its caption, its image, or both.
	/// </summary>
	public enum RibbonTabDisplayMode
	{
		CaptionOnly,
		ImageOnly,
		Image16,
		Image16AndCaption,
		Image32AndCaption
	}

	/// <summary>
	/// The row layout of a ribbon tab group section, or a divider line.
	/// </summary>
	public enum RibbonTabSectionType
	{
		OneRow,
		TwoRows,
		ThreeRows,
		Divider
	}

	/// <summary>
	/// The vertical alignment of the controls in a ribbon tab group section; Top is the default.
	/// </summary>
	public enum RibbonTabSectionAlignment
	{
		Top,
		Middle
	}
}
