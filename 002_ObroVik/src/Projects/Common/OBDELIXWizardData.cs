namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Data of the project wizards that the design-time code shares: the destination (host)
	/// applications, with the values of OBDELIXHostApplication that Utilities.IndexOfApp maps.
	/// </summary>
	internal class OBDELIXWizardData
	{
		internal static class DestinationApp
		{
			public const int atExcel = OBDELIXHostApplication.OfficeExcel;
			public const int atWord = OBDELIXHostApplication.OfficeWord;
		}
	}
}
