namespace ObroVik.Deployment
{
	/// <summary>
	/// The registration log shared by the smart tag classes' COM register functions
	/// (OBDELIXSmartTagRecognizerImpl.Register, OBDELIXSmartTagActionImpl.Register): while LogFile
	/// is open, they append a line per registry key they check; while it is null they log nothing.
	/// </summary>
	internal class OBDELIXRegistrator
	{
		public static System.IO.FileStream LogFile;
	}
}
