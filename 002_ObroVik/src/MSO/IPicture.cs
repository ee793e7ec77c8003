using System.Runtime.InteropServices;

namespace ObroVik.MSO
{
	/// <summary>
	/// The OLE picture interface the preview servers take images as (IADXDesignerControls.UpdatePicture).
	/// </summary>
	[ComImport, Guid("7BF80980-BF32-101A-8BBB-00AA00300CAB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPicture
	{
	}
}
