using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// The host's side of recognition: a recognizer commits each tag it finds in the text.
	/// </summary>
	[ComImport, Guid(Consts.SmartTagRecognizerSiteID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagRecognizerSite
	{
		/// <summary>start is the 1-based position of the tag in the text.</summary>
		void CommitSmartTag(string smartTagName, int start, int length, ISmartTagProperties properties);
		ISmartTagProperties GetNewPropertyBag();
	}
}
