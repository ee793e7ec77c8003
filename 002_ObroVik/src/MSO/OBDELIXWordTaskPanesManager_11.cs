namespace ObroVik.MSO
{
	public class OBDELIXWordTaskPanesManager_11 : System.ComponentModel.Component
	{
	}
}
