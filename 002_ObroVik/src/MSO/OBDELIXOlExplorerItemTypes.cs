namespace ObroVik.MSO
{
	/// <summary>
	/// The Outlook folder item types an Explorer command bar shows for (flags).
	/// </summary>
	[System.Flags]
	public enum OBDELIXOlExplorerItemTypes
	{
		OlNotInitialized = 0,
		OlMailItem = 0x1,
		OlAppointmentItem = 0x2,
		OlContactItem = 0x4,
		OlTaskItem = 0x8,
		OlJournalItem = 0x10,
		OlNoteItem = 0x20,
		OlPostItem = 0x40,
		OlDistributionListItem = 0x80
	}
}
