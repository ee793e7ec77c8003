namespace ObroVik.SmartTag
{
	/// <summary>OBDELIXSmartTag.PropertyPage: the host asks the tag to show its property page.</summary>
	public delegate void OBDELIXSmartTagPropertyPage_EventHandler(object sender, int localeID);

	/// <summary>OBDELIXSmartTag.Recognize: custom recognition of a ktCustom tag.</summary>
	public delegate void OBDELIXSmartTagRecognize_EventHandler(object sender, OBDELIXSmartTagRecognizeEventArgs e);

	/// <summary>OBDELIXSmartTag.Recognized: the tag was found; propertiesObj is its property bag.</summary>
	public delegate void OBDELIXSmartTagRecognized_EventHandler(object sender, object propertiesObj);

	/// <summary>OBDELIXSmartTagAction.Click: the user chose the action.</summary>
	public delegate void OBDELIXSmartTagAction_EventHandler(object sender, OBDELIXSmartTagActionEventArgs e);

	/// <summary>OBDELIXSmartTagModule.OnError: an exception in the smart tag code.</summary>
	public delegate void OBDELIXError_EventHandler(object sender, OBDELIXErrorEventArgs e);

	/// <summary>Commits a tag found by custom recognition (1-based index, length).</summary>
	public delegate void OBDELIXSmartTagCommitProc_EventHandler(int index, int length);
}
