namespace ObroVik.MSO
{
	/// <summary>
	/// Where the design-time preview docks a command bar (ds_None and doDockNone name the same value).
	/// </summary>
	public enum OBDELIXDockingStyle
	{
		ds_None = 0,
		doDockNone = ds_None,
		obdelixDockTop = 1
	}
}
