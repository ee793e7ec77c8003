namespace ObroVik.MSO
{
	public class OBDELIXPowerPointTaskPanesManager_11 : System.ComponentModel.Component
	{
	}
}
