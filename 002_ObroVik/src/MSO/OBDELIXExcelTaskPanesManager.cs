namespace ObroVik.MSO
{
	public class OBDELIXExcelTaskPanesManager : System.ComponentModel.Component
	{
	}
}
