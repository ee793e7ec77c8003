using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// The property bag of one committed smart tag, made by the host's recognizer site
	/// (GetNewPropertyBag) and handed back to the actions.
	/// </summary>
	[ComImport, Guid(Consts.SmartTagPropertiesID), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISmartTagProperties
	{
		string get_Read(string key);
		void Write(string key, string value);
		string get_KeyFromIndex(int index);
		string get_ValueFromIndex(int index);
		int Count { get; }
	}
}
