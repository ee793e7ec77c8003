namespace ObroVik.MSO
{
	/// <summary>
	/// The size of a ribbon control (rxcs* and the plain names are the same values).
	/// </summary>
	public enum OBDELIXRibbonXControlSize
	{
		rxcsNormal = 0,
		Normal = rxcsNormal,
		rxcsLarge = 1,
		Large = rxcsLarge
	}
}
