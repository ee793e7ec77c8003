namespace ObroVik.MSO
{
	public class OBDELIXSolutionModule_11 : System.ComponentModel.Component
	{
	}
}
