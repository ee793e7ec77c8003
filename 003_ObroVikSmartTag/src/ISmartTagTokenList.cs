using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// The host's list of the tokens of the text passed to ISmartTagRecognizer2.Recognize2.
	/// </summary>
	[ComImport, Guid(Consts.SmartTagTokenListID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagTokenList
	{
		int Count { get; }
	}
}
