using System;
using System.Runtime.InteropServices;

namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// The Windows calls and constants of the updater program and the updater service.
	/// </summary>
	internal static class Win32
	{
		public const uint WM_USER = 0x0400;

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, string pwszReason);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

		[DllImport("kernel32.dll")]
		public static extern int GetLastError();

		[DllImport("kernel32.dll")]
		public static extern int GetCurrentProcessId();

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);
	}
}
