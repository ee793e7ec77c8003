namespace ObroVik.MSO
{
	/// <summary>
	/// The Office ribbons a ribbon tab or command applies to (flags). Where the tree names one
	/// ribbon two ways (Excel and ExcelWorkbook, Explorer and OutlookExplorer ...), both names
	/// stand for the same flag.
	/// </summary>
	[System.Flags]
	public enum OBDELIXRibbons
	{
		AccessDatabase = 0x1,
		ExcelWorkbook = 0x2,
		Excel = ExcelWorkbook,
		PowerPointPresentation = 0x4,
		PowerPointExplorer = PowerPointPresentation,
		WordDocument = 0x8,
		MailItemCompose = 0x10,
		OutlookMailRead = 0x20,
		MailItemRead = OutlookMailRead,
		OutlookAppointment = 0x40,
		AppointmentItem = OutlookAppointment,
		OutlookContact = 0x80,
		ContactItem = OutlookContact,
		OutlookMeetingRequestRead = 0x100,
		MeetingRequestItemRead = OutlookMeetingRequestRead,
		OutlookMeetingResponsePropose = 0x200,
		MeetingResponseItemPropose = OutlookMeetingResponsePropose,
		OutlookMeetingResponseRead = 0x400,
		MeetingResponseItemRead = OutlookMeetingResponseRead,
		OutlookPostRead = 0x800,
		PostItemRead = OutlookPostRead,
		OutlookReport = 0x1000,
		ReportItem = OutlookReport,
		OutlookRss = 0x2000,
		RssItem = OutlookRss,
		OutlookTask = 0x4000,
		TaskItem = OutlookTask,
		OutlookExplorer = 0x8000,
		Explorer = OutlookExplorer,
		OutlookMultimediaMessageRead = 0x10000,
		MultimediaMessageRead = OutlookMultimediaMessageRead,
		ResponseSend = 0x20000,
		InfoPathDesigner = 0x40000,
		InfoPathFiller = 0x80000,
		InfoPathPrintPreview = 0x100000,
		OneNote = 0x200000,
		Project = 0x400000,
		Publisher = 0x800000,
		VisioDrawing = 0x1000000
	}
}
