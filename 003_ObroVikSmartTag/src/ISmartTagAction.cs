using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// A smart tag action library as the Office host calls it.
	/// </summary>
	[ComImport, Guid(Consts.SmartTagActionID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagAction
	{
		/// <summary>
		/// The members are called through the COM vtable by position. Keep this order and these
		/// signatures.
		/// </summary>
		string ProgId { get; }
		string get_Name(int localeID);
		string get_Desc(int localeID);
		int SmartTagCount { get; }
		string get_SmartTagName(int smartTagID);
		string get_SmartTagCaption(int smartTagID, int localeID);
		int get_VerbCount(string smartTagName);
		int get_VerbID(string smartTagName, int verbIndex);
		string get_VerbCaptionFromID(int verbID, string applicationName, int localeID);
		string get_VerbNameFromID(int verbID);
		void InvokeVerb(int verbID, string applicationName, object target, ISmartTagProperties properties, string text, string xml);
	}
}
