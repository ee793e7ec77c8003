namespace ObroVik.MSO
{
	/// <summary>
	/// The Office applications (and Outlook item windows) whose context menus a ribbon context menu
	/// extends (flags).
	/// </summary>
	[System.Flags]
	public enum OBDELIXRibbonXMLNamespaces
	{
		Excel = 0x1,
		InfoPathDesigner = 0x2,
		InfoPathFiller = 0x4,
		OneNote = 0x8,
		OutlookAppointment = 0x10,
		OutlookContact = 0x20,
		OutlookExplorer = 0x40,
		OutlookMail = 0x80,
		OutlookMailRead = 0x100,
		OutlookMeetingRequest = 0x200,
		OutlookMultimediaMessage = 0x400,
		OutlookPost = 0x800,
		OutlookReport = 0x1000,
		OutlookResponse = 0x2000,
		OutlookResponseSend = 0x4000,
		OutlookRss = 0x8000,
		OutlookTask = 0x10000,
		PowerPoint = 0x20000,
		Project = 0x40000,
		Publisher = 0x80000,
		Visio = 0x100000,
		Word = 0x200000
	}
}
