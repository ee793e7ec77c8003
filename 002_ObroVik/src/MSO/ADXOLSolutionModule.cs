namespace ObroVik.MSO
{
	public class ADXOLSolutionModule : System.ComponentModel.Component
	{
	}
}
