using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// The second recognizer interface of the Office host (Office 2003 and later).
	/// </summary>
	[ComImport, Guid(Consts.SmartTagRecognizer2ID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagRecognizer2
	{
		void Recognize2(string text, IF_TYPE dataType, int localeID, ISmartTagRecognizerSite2 recognizerSite2, string applicationName, ISmartTagTokenList tokenList);
		bool get_PropertyPage(int smartTagID, int localeID);
		void DisplayPropertyPage(int smartTagID, int localeID);
		void SmartTagInitialize(string applicationName);
	}
}
