namespace ObroVik.MSO
{
	public class OBDELIXExcelTaskPanesManager_11 : System.ComponentModel.Component
	{
	}
}
