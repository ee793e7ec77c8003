namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// The Office colour scheme a view paints in.
	/// </summary>
	public enum BstgOfficeThemeStyleEnum
	{
		Blue,
		Silver,
		Black,
		Office2007Aqua
	}

	/// <summary>
	/// The Office application whose colours and borders a view copies.
	/// </summary>
	public enum BstgOfficeApplicationStyleEnum
	{
		Unknown,
		Word,
		Excel,
		PowerPoint,
		Outlook,
		Access,
		InfoPath,
		OneNote,
		Project,
		Publisher
	}
}
