namespace ObroVik.MSO
{
	public class OBDELIXWordTaskPanesManager : System.ComponentModel.Component
	{
	}
}
