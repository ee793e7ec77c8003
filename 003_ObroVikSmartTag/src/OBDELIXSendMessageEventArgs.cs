/*
 * Carries a window message number and its two pointer-sized parameters. The internal constructor
 * sets them once, and read-only properties expose them, so handlers outside the assembly can read
 * them but not create or change them.
 */
using System;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// Class containing the arguments of a window message event
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXSendMessageEventArgs : EventArgs
	{
		#region Fields
		private int message;
		private IntPtr wParam;
		private IntPtr lParam;
		#endregion

		internal OBDELIXSendMessageEventArgs(int message, IntPtr wParam, IntPtr lParam)
		{
			this.message = message;
			this.wParam = wParam;
			this.lParam = lParam;
		}

		#region Properties
		public int Message
		{
			get{return message;}
		}
		public IntPtr WParam
		{
			get{return wParam;}
		}
		public IntPtr LParam
		{
			get{return lParam;}
		}
		#endregion
	}
}
