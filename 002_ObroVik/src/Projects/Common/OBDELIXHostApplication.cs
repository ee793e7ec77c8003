namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The Office host applications an add-in module can target (Utilities.IndexOfApp), as the
	/// bits of a module's SupportedApps: the registrar passes those bits (Excel 1, Word 2 ...).
	/// </summary>
	internal static class OBDELIXHostApplication
	{
		public const int OfficeExcel = 0x1;
		public const int OfficeWord = 0x2;
		public const int OfficePowerPoint = 0x8;
		public const int OfficeFrontPage = 0x40;
		public const int OfficeOutlook = 0x4;
		public const int OfficeAccess = 0x10;
		public const int OfficePublisher = 0x200;
		public const int OfficeProject = 0x20;
		public const int OfficeInfoPath = 0x400;
		public const int OfficeVisio = 0x100;
		public const int OfficeSharePointDesigner = 0x1000;
		public const int OfficeOneNote = 0x800;
	}
}
