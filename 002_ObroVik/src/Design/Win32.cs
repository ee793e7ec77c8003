namespace ObroVik.Design
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The user32 call of VisualDesigner's keyboard hook: the state of a virtual key (bit 0x8000
	/// or 0x100 set while it is down).
	/// </summary>
	internal static class Win32
	{
		[DllImport("user32.dll")]
		public static extern short GetKeyState(int virtualKey);
	}
}
