using System;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// Class containing the arguments of the OnError module event.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXErrorEventArgs : EventArgs
	{
		#region Fields
		private bool handled;
		private Exception error;
		#endregion

		/// <summary>
		/// Default constructor
		/// </summary>
		public OBDELIXErrorEventArgs(Exception e)
		{
			// Handled starts false; a handler sets it to mark the error as dealt with.
			this.handled = false;
			this.error = e;
		}

		#region Properties
		public bool Handled
		{
			get{return handled;}
			set{handled = value;}
		}
        public Exception OBDELIXError 
		{
			get{return error;}
		}
		#endregion
	}
}
