// Stand-in part (Linux/Mono): the managed side of the user32 stand-in (stubs/win32/user32.c).
// PostMessage and SendMessage to a window of this program reach its Windows Forms window
// procedure, as they do on Windows: posted messages through the window's message queue
// (BeginInvoke), sent ones at once on the window's thread. On Windows nothing is installed.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.Deployment.Updater
{
	internal static class MessageHook
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate IntPtr Hook(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam, int post);

		private static Hook hook;

		[DllImport("user32.dll")]
		private static extern void SetMessageHook(Hook hook);

		public static void Install()
		{
			if (Environment.OSVersion.Platform != PlatformID.Unix)
				return;
			hook = Deliver;
			SetMessageHook(hook);
		}

		private static IntPtr Deliver(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam, int post)
		{
			Control control = Control.FromHandle(hwnd);
			if (control == null || control.IsDisposed)
				return IntPtr.Zero;
			if (post != 0)
			{
				control.BeginInvoke(new Func<Control, IntPtr, uint, IntPtr, IntPtr, IntPtr>(Dispatch), control, hwnd, msg, wParam, lParam);
				return (IntPtr)1;
			}
			if (control.InvokeRequired)
				return (IntPtr)control.Invoke(new Func<Control, IntPtr, uint, IntPtr, IntPtr, IntPtr>(Dispatch), control, hwnd, msg, wParam, lParam);
			return Dispatch(control, hwnd, msg, wParam, lParam);
		}

		private static IntPtr Dispatch(Control control, IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			object[] args = { Message.Create(hwnd, (int)msg, wParam, lParam) };
			typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
			return ((Message)args[0]).Result;
		}
	}
}
