using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// The second action interface of the Office host (Office 2003 and later).
	/// </summary>
	[ComImport, Guid(Consts.SmartTagAction2ID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagAction2
	{
		/// <summary>
		/// Called by position through the COM vtable, so the member order must not change.
		/// </summary>
		void SmartTagInitialize(string applicationName);
		bool get_ShowSmartTagIndicator(int verbID, string applicationName, int localeID);
		bool get_IsCaptionDynamic(int verbID, string applicationName, int localeID);
		string get_VerbCaptionFromID2(int verbID, string applicationName, int localeID, ISmartTagProperties properties, string text, string xml, object target);
		void InvokeVerb2(int verbID, string applicationName, object target, ISmartTagProperties properties, string text, string xml, int localeID);
	}
}
