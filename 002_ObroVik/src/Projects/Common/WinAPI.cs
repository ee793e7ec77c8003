using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The Win32 calls the shared code makes outside Utilities: window rectangles, the WOW64
	/// checks and the zone identifier of downloaded files.
	/// </summary>
	internal static class WinAPI
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		public static bool GetWindowRect(int hWnd, out RECT lpRect)
		{
			return GetWindowRect(new IntPtr(hWnd), out lpRect);
		}

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool IsWow64Process(IntPtr hProcess, ref bool wow64Process);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool IsWow64Process2(IntPtr hProcess, ref ushort processMachine, ref ushort nativeMachine);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetSystemWow64DirectoryW")]
		public static extern uint GetSystemWow64Directory(StringBuilder lpBuffer, uint uSize);

		/// <summary>
		/// True on Windows 10 version 1803 (build 17134) or later, where IsWow64Process2 exists.
		/// </summary>
		public static bool IsWindows10StartedWith1803()
		{
			Version v = Environment.OSVersion.Version;
			return Environment.OSVersion.Platform == PlatformID.Win32NT && v.Major >= 10 && v.Build >= 17134;
		}

		/// <summary>
		/// The zone (Internet, intranet ...) a downloaded file came from, kept in its
		/// Zone.Identifier stream.
		/// </summary>
		[ComImport, Guid("CD45F185-1B21-48E2-967B-EAD743A8914E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IZoneIdentifier
		{
			[PreserveSig]
			int GetId(out uint pdwZone);
			[PreserveSig]
			int SetId(uint dwZone);
			[PreserveSig]
			int Remove();
		}

		/// <summary>
		/// The system's zone identifier object (CLSID_PersistentZoneIdentifier); it is also an
		/// IPersistFile.
		/// </summary>
		[ComImport, Guid("0968E258-16C7-4DBA-AA86-462DD61E31A3")]
		public class PersistentZoneIdentifier
		{
		}
	}
}
