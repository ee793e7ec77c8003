using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// The recognizer site passed to ISmartTagRecognizer2.Recognize2.
	/// </summary>
	[ComImport, Guid(Consts.SmartTagRecognizerSite2ID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagRecognizerSite2 : ISmartTagRecognizerSite
	{
	}
}
