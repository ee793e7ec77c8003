namespace ObroVik.SmartTag
{
	/// <summary>
	/// Summary description for SmartTagGlobal.
	/// </summary>
	internal class OBDELIXSmartTagGlobal
	{
		public OBDELIXSmartTagGlobal()
		{
		}
		/// <summary>
		/// Set by the first recognizer created and shared by all later ones.
		/// </summary>
		public static OBDELIXSmartTagModule SmartTagModule;
		/// <summary>
		/// The recognizers and actions that use SmartTagModule; the last one disposed disposes it.
		/// </summary>
		public static int ModuleRefCount;
	}
}
