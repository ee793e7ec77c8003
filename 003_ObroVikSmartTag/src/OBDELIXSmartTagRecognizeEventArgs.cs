/*
 * Carries what a custom smart tag needs to recognise text: the raw text, its data type, locale,
 * application name, token list and a commit callback. The recognizer fills these in. Recognize
 * passes an empty application name and a null token list, while Recognize2 passes the host's
 * values. All properties are read-only.
 */
using System;

namespace ObroVik.SmartTag
{
	#region OBDELIXSmartTagRecognizeEventArgs
	/// <summary>
	/// Class containing the arguments of the smart tag's recognize event
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXSmartTagRecognizeEventArgs : EventArgs
	{
        #region Fields
        private string	text;
		private object dataType;
		private int localeID;
		private string appName;
		private object tokenListObj;
		/// <summary>
		/// The handler calls this to commit a tag over a range of Text. The recognizer's callbacks
		/// ignore calls where the index or length is zero or less.
		/// </summary>
		private OBDELIXSmartTagCommitProc_EventHandler commitProc;

		#endregion

		public OBDELIXSmartTagRecognizeEventArgs(string text, object dataType, int localeID, string appName, object tokenListObj, OBDELIXSmartTagCommitProc_EventHandler commitProc)
		{
			this.text = text;
			this.dataType = dataType;
			this.localeID = localeID;
			this.appName = appName;
			this.commitProc = commitProc;
			this.tokenListObj = tokenListObj;

		}
		#region Properties
        public string Text 
		{
			get{return this.text;}
		}
        public object DataType 
		{
			get{return this.dataType;}
		}
        public int LocaleID 
		{
			get{return this.localeID;}
		}
        public string AppName 
		{
			get{return this.appName;}
		}

        public object TokenListObj
		{
			get{return this.tokenListObj;}
		}
        public OBDELIXSmartTagCommitProc_EventHandler CommitProc
		{
			get{return this.commitProc;}
		}
		#endregion
	}
	#endregion
}
