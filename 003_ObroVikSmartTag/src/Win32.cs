/*
 * Gathers Win32 message and print-flag constants, a native RECT layout with conversions to and
 * from System.Drawing.Rectangle, and P/Invoke declarations. These cover type-library registration,
 * the running object table, window messaging, process and thread ids, and visual-style drawing.
 * The class holds no state, and the theme functions take RECT by reference, so its layout must
 * stay byte-identical to the native structure.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing;
using System.Security;

namespace ObroVik.SmartTag
{
	/// <summary>
	///  Used to get some handles to windows etc.
	/// </summary>
	internal class Win32 
	{
		#region Constants

		/// <summary>
		/// Decimal message numbers; for example 512 is 0x0200 and 675 is 0x02A3.
		/// </summary>
		public const int WM_MOUSEMOVE = 512;
		public const int WM_LBUTTONDOWN = 513;
		public const int WM_LBUTTONUP = 514;
		public const int WM_RBUTTONDOWN = 516;
		public const int WM_LBUTTONDBLCLK = 515;
		public const int WM_MOUSELEAVE = 675;
		public const int WM_PAINT = 0x000F;
		public const int WM_ERASEBKGND = 0x0014;
		public const int WM_PRINT = 0x0317;
		public const int WM_HSCROLL = 276; // Horizontal scroll
		public const int WM_VSCROLL = 277; // Vertical scroll
		public const int EM_GETSEL = 0x00B0;
		public const int EM_LINEINDEX = 0x00BB;
		public const int EM_LINEFROMCHAR = 0x00C9;
		public const int EM_POSFROMCHAR = 0x00D6;
		public const int WM_PRINTCLIENT = 0x0318;
		/// <summary>
		/// Bit flags ORed into lParam of WM_PRINT or WM_PRINTCLIENT; for example PRF_CLIENT |
		/// PRF_CHILDREN = 0x14. They are long, so they must be converted to IntPtr for SendMessage.
		/// </summary>
		public const long PRF_CHECKVISIBLE = 0x00000001L;
		public const long PRF_NONCLIENT = 0x00000002L;
		public const long PRF_CLIENT = 0x00000004L;
		public const long PRF_ERASEBKGND = 0x00000008L;
		public const long PRF_CHILDREN = 0x00000010L;
		public const long PRF_OWNED = 0x00000020L;
		public const int WM_USER = 0x0400;
		/// <summary>
		/// Private messages above the WM_USER base: 0x0400 + 700 = 1724 and 0x0400 + 800 = 1824.
		/// </summary>
		public const int WM_UPDATER_ERROR_EVENT = WM_USER + 700;
		public const int WM_UPDATER_STARTED_EVENT = WM_USER + 800;
		#endregion

		#region Structs

		/// <summary>
		/// Four 32-bit fields at offsets 0, 4, 8 and 12 give the 16-byte native layout, which
		/// stores edges rather than width and height.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct RECT
		{
			[FieldOffset(0)]
			public int Left;
			[FieldOffset(4)]
			public int Top;
			[FieldOffset(8)]
			public int Right;
			[FieldOffset(12)]
			public int Bottom;

			public RECT(int left, int top, int right, int bottom)
			{
				this.Left = left;
				this.Top = top;
				this.Right = right;
				this.Bottom = bottom;
			}

			/// <summary>
			/// Rectangle.Right is X plus Width, so Rectangle(10, 20, 30, 40) becomes Left 10, Top
			/// 20, Right 40, Bottom 60.
			/// </summary>
			public RECT(System.Drawing.Rectangle rect)
			{
				this.Left = rect.Left;
				this.Top = rect.Top;
				this.Right = rect.Right;
				this.Bottom = rect.Bottom;
			}

			/// <summary>
			/// Subtracts the edges to restore the size: Right 40 minus Left 10 gives width 30.
			/// </summary>
			public System.Drawing.Rectangle ToRectangle()
			{
				return new Rectangle(this.Left, this.Top, this.Right - this.Left, this.Bottom - this.Top);
			}
		}

		#endregion

		#region PInvoke methods

		/// <summary>
		/// PreserveSig=false turns a failing HRESULT into a thrown exception, which is why these
		/// declarations return void.
		/// </summary>
		[DllImport("oleaut32.dll", EntryPoint="RegisterTypeLib", CharSet = CharSet.Unicode, PreserveSig=false)]
		public static extern void RegisterTypeLib(ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)]string szFullPath, [MarshalAs(UnmanagedType.LPWStr)]string szHelpDir);

		[DllImport("oleaut32.dll", EntryPoint="UnRegisterTypeLib", CharSet = CharSet.Unicode, PreserveSig=false)]
		public static extern void UnRegisterTypeLib(
			ref Guid g,
			ushort wVerMajor,
			ushort wVerMinor,
			System.Int32 LCID,
			System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

		/// <summary>
		/// Both return an HRESULT, 0 on success, and hand back the COM object through the out
		/// parameter.
		/// </summary>
		[DllImport("ole32.dll")]
		public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
 
		[DllImport("ole32.dll")]
		public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

		[DllImport("user32.dll")]
		public static extern uint GetCaretBlinkTime();

		/// <summary>
		/// SendMessage waits until the target window has handled the message and returns its
		/// result, while PostMessage only queues it and returns nonzero if queuing succeeded.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentProcessId();

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Every process that registers the same string gets the same message id; 0 means
		/// registration failed.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int RegisterWindowMessage(string str);
		#endregion

		[DllImport("kernel32.dll")]
		public static extern int GetCurrentThreadId();

		#region PInvokes

		[DllImport("uxtheme.dll")]
		public static extern int IsThemeActive();

		/// <summary>
		/// Returns IntPtr.Zero when no theme data matches classList; a non-zero handle must be
		/// released with CloseThemeData.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr OpenThemeData(
			IntPtr hWnd,
			[MarshalAs(UnmanagedType.LPTStr)]string classList);

		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void CloseThemeData(IntPtr hTheme);

		/// <summary>
		/// rect is the area to paint and clipRect bounds the painting; both are passed by reference
		/// because the native side expects RECT pointers.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void DrawThemeBackground(
			IntPtr hTheme,
			IntPtr hDC,
			int partId,
			int stateId,
			ref Win32.RECT rect, 
			ref Win32.RECT clipRect);

		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void DrawThemeEdge(
			IntPtr hTheme,
			IntPtr hDC,
			int partId,
			int stateId,
			ref Win32.RECT destRect, 
			uint edge,
			uint flags,
			ref Win32.RECT contentRect);

		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void DrawThemeIcon(
			IntPtr hTheme,
			IntPtr hDC,
			int partId,
			int stateId,
			ref Win32.RECT rect, 
			IntPtr hIml,
			int imageIndex);

		/// <summary>
		/// A charCount of -1 draws the text up to its terminating null; textFlags takes
		/// DrawText-style format flags.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void DrawThemeText(
			IntPtr hTheme,
			IntPtr hDC,
			int partId,
			int stateId,
			[MarshalAs(UnmanagedType.LPTStr)]string text, 
			int charCount,
			uint textFlags,
			uint textFlags2,
			ref Win32.RECT rect);

		/// <summary>
		/// Paints the parent window's background into hDC within rect, so a control can show
		/// through to the parent behind it.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void DrawThemeParentBackground(
			IntPtr hWnd,
			IntPtr hDC,
			ref Win32.RECT rect);

		/// <summary>
		/// The two strings replace the application name and class list that visual styles use for
		/// hWnd.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern void SetWindowTheme(
			IntPtr hWnd,
			string subAppName,
			string subIdList);
		#endregion
	}
}
