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

		/// <summary>
		/// Releases one user's hold on module; the last release disposes it and clears SmartTagModule.
		/// </summary>
		public static void ReleaseModule(OBDELIXSmartTagModule module)
		{
			if (System.Threading.Interlocked.Decrement(ref ModuleRefCount) == 0)
			{
				if (SmartTagModule == module)
					SmartTagModule = null;
				module.Dispose();
			}
		}
	}
}
