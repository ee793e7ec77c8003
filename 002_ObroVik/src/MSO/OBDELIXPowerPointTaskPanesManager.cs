namespace ObroVik.MSO
{
	public class OBDELIXPowerPointTaskPanesManager : System.ComponentModel.Component
	{
	}
}
