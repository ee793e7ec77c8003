namespace ObroVik.MSO
{
	/// <summary>
	/// The size of the items of a ribbon menu.
	/// </summary>
	public enum OBDELIXRibbonXItemSize
	{
		rxisNormal = 0,
		adxrxisWhole = 1
	}
}
