using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// What a host (the Visual Studio package, the loader support, the publish form) tells the
	/// shared code about the application it runs for.
	/// </summary>
	internal interface IApplicationContext
	{
		string ProductName { get; }
		string ModuleName { get; }
		string TypeName { get; }
		string ProductCode { get; }
		string InstallationUrl { get; }
		string Privileges { get; }
		string Language { get; }
		IWin32Window ParentWindowHandle { get; }
	}
}
