namespace ObroVik.MSO
{
	/// <summary>
	/// The Office hosts an add-in module supports (flags); the registrar reads them as an int with
	/// the same bits (Registrator.OBDELIXOfficeHostApp). ohaMSProject and ohaMSVisio name the
	/// Project and Visio bits.
	/// </summary>
	[System.Flags]
	public enum OBDELIXOfficeHostApp
	{
		ohaUnknown = 0x0,
		ohaExcel = 0x1,
		ohaWord = 0x2,
		ohaOutlook = 0x4,
		ohaPowerPoint = 0x8,
		ohaAccess = 0x10,
		ohaProject = 0x20,
		ohaMSProject = ohaProject,
		ohaFrontPage = 0x40,
		ohaMapPoint = 0x80,
		ohaVisio = 0x100,
		ohaMSVisio = ohaVisio,
		ohaPublisher = 0x200,
		ohaInfoPath = 0x400,
		ohaOneNote = 0x800
	}
}
