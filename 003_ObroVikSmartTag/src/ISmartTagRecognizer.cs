using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// A smart tag recognizer as the Office host calls it.
	/// </summary>
	[ComImport, Guid(Consts.SmartTagRecognizerID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagRecognizer
	{
		string ProgId { get; }
		string get_Name(int localeID);
		string get_Desc(int localeID);
		int SmartTagCount { get; }
		string get_SmartTagName(int smartTagID);
		string get_SmartTagDownloadURL(int smartTagID);
		void Recognize(string text, IF_TYPE dataType, int localeID, ISmartTagRecognizerSite recognizerSite);
	}
}
