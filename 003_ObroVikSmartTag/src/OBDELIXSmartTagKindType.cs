namespace ObroVik.SmartTag
{
	/// <summary>
	/// How a smart tag finds its text: ktList matches its RecognizedWords, ktCustom leaves it to
	/// the tag's Recognize event.
	/// </summary>
	public enum OBDELIXSmartTagKindType
	{
		ktList,
		ktCustom
	}
}
