namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The Office host applications an add-in module can target (Utilities.IndexOfApp).
	/// </summary>
	internal static class OBDELIXHostApplication
	{
		public const int OfficeExcel = 0;
		public const int OfficeWord = 1;
		public const int OfficePowerPoint = 2;
		public const int OfficeFrontPage = 3;
		public const int OfficeOutlook = 4;
		public const int OfficeAccess = 5;
		public const int OfficePublisher = 6;
		public const int OfficeProject = 7;
		public const int OfficeInfoPath = 8;
		public const int OfficeVisio = 9;
		public const int OfficeSharePointDesigner = 10;
		public const int OfficeOneNote = 11;
	}
}
