/*
 * Carries a text, a caption, an array of processes and a Handled flag to handlers of the
 * before-display event. Handlers can rewrite Text and Caption and set Handled. Processes has no
 * setter, and the internal constructor is the only place all four values are supplied.
 */
using System;
using System.Diagnostics;

namespace ObroVik.SmartTag{
	#region OBDELIXBeforeDisplayEventArgs
	/// <summary>
	/// Class containing the arguments of the OBDELIXBeforeDisplay module event
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXBeforeDisplayEventArgs : EventArgs
	{
		
		#region Fields
		private string	text;
		private string	caption;
		private bool	handled;
        private Process[] plist;
		#endregion

		internal OBDELIXBeforeDisplayEventArgs(string text, string caption, Process[] plist, bool handled)
		{
			this.text = text;
			this.caption = caption;
			this.plist = plist;
			this.handled = handled;
		}
		#region Properties
        public string Text
		{
			get{return text;}
			set {text = value;}
		}
        public string Caption
		{
			get{return caption;}
			set{caption = value;}
		}
        public Process[] Processes
		{
			// Returns the array reference the constructor received, so handlers can change its
			// elements but cannot replace it.
			get{return plist;}
		}
        public bool Handled
		{
			get{return handled;}
			set {handled = value;}
		}
		#endregion
	}
	#endregion
}
