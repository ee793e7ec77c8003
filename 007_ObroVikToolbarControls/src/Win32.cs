using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The Win32 call AssemblyInstaller makes (the type library registration of oleaut32.dll).
	/// </summary>
	internal class Win32
	{
		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		public static extern void RegisterTypeLib(ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)]string szFullPath, [MarshalAs(UnmanagedType.LPWStr)]string szHelpDir);
	}
}
