using System;

namespace ObroVik.SmartTag
{
    #region OBDELIXClickTwiceVersionInfo
    ///<summary>
    /// Represents the structure specifying the new version of the add-in passed to the OBDELIXClickTwiceBeforeCheckVersion event.
    ///</summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct OBDELIXClickTwiceVersionInfo
    {
        ///<summary>
        /// Represents the version of the updated add-in.
        ///</summary>
        public string Version;
        ///<summary>
        /// Represents the installation URL of the updated add-in.
        ///</summary>
        public string InstallationUrl;
        ///<summary>
        /// Represents the product code of the updated add-in.
        ///</summary>
        public string ProductCode;
        ///<summary>
        /// Represents the MSI component of the updated add-in.
        ///</summary>
        public string MSIComponent;
        ///<summary>
        /// Represents the language of the updated add-in.
        ///</summary>
        public string Language;
        ///<summary>
        /// Reperesents the supported languages of the updated add-in.
        ///</summary>
        public string SupportedLanguages;
        ///<summary>
        /// Represents the update type of the updated add-in.
        ///</summary>
        /// <remarks>
        /// Possible values are Manual, Optional and Required.
        /// </remarks>
        public string UpdateType;
        ///<summary>
        /// Represents the edition of the updated add-in (IA64, AMD64 or blank).
        ///</summary>
        public string Edition;
        ///<summary>
        /// Represents the content of the updated add-in (empty for the standard distribution).
        ///</summary>
        public string Content;

        /// <summary>
        /// Returns a new instance each time, with every field set to an empty string rather than
        /// null.
        /// </summary>
        internal static OBDELIXClickTwiceVersionInfo Empty
        {
            get 
            {
                return new OBDELIXClickTwiceVersionInfo()
                {
                    Version = string.Empty, InstallationUrl = string.Empty, ProductCode = string.Empty, MSIComponent=string.Empty, 
                        Language = string.Empty, SupportedLanguages = string.Empty, UpdateType = string.Empty, 
                        Edition = string.Empty, Content = string.Empty
                };
            }
        }
    }
    #endregion
	/// <summary>
	/// Class containing the arguments of the smart tag's action event
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXSmartTagActionEventArgs : EventArgs
	{
		#region Fields
		private string appName;
		private object targetObj;
		private string text;
		private string xml;
		private int localeID;
		private object propBag;
		#endregion

		/// <summary>
		/// Stores the values as given; all properties are read-only afterwards.
		/// </summary>
		public OBDELIXSmartTagActionEventArgs(string appName, object targetObj, string text, string xml, int localeID, object propBag)
		{
			this.appName = appName;
			this.targetObj = targetObj;
			this.text = text;
			this.xml = xml;
			this.localeID = localeID;
			this.propBag = propBag;
		}

		#region Properties
        public string AppName
		{
			get{return this.appName;}
		}
        public object TargetObj
		{
			get{return this.targetObj;}
		}
        public string Text
		{
			get{return this.text;}
		}
        public string Xml
		{
			get{return this.xml;}
		}
        public int LocaleID
		{
			get{return this.localeID;}
		}
        /// <summary>
        /// The property bag object for the recognized tag, exposed as a plain object.
        /// </summary>
        public object Properties
		{
			get{return this.propBag;}
		}
		#endregion

	}
}
