/*
 * Flags for the Outlook item kinds an Inspector command bar or main menu shows for. Each kind has
 * its own bit, so kinds combine with OR.
 */
namespace ObroVik.MSO
{
	/// <summary>
	/// The Outlook item types an Inspector command bar shows for (flags).
	/// </summary>
	[System.Flags]
	public enum OBDELIXOlInspectorItemTypes
	{
		/// <summary>
		/// Zero means no kind is chosen.
		/// </summary>
		OlNotInitialized = 0,
		OlRecipientItem = 0x1,
		OlAppointmentItem = 0x2,
		OlMeetingRequestItem = 0x4,
		OlMeetingCancellationItem = 0x8,
		OlMeetingResponseNegativeItem = 0x10,
		OlMeetingResponsePositiveItem = 0x20,
		OlMeetingResponseTentativeItem = 0x40,
		OlContactItem = 0x80,
		OlJournalItem = 0x100,
		/// <summary>
		/// Mail together with task gives 0x200 | 0x800 = 0xA00.
		/// </summary>
		OlMailItem = 0x200,
		OlPostItem = 0x400,
		OlTaskItem = 0x800,
		OlTaskRequestItem = 0x1000,
		OlTaskRequestUpdateItem = 0x2000,
		OlTaskRequestAcceptItem = 0x4000,
		OlTaskRequestDeclineItem = 0x8000,
		OlDistributionListItem = 0x10000,
		OlReportItem = 0x20000
	}
}
