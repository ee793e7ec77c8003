namespace ObroVik.SmartTag
{
	/// <summary>
	/// The kind of text the Office host passes to ISmartTagRecognizer.Recognize (the smart tag
	/// type library's IF_TYPE).
	/// </summary>
	public enum IF_TYPE
	{
		IF_TYPE_CHAR = 1,
		IF_TYPE_SINGLE_WD = 2,
		IF_TYPE_REGEXP = 4,
		IF_TYPE_PARA = 8,
		IF_TYPE_CELL = 16
	}
}
