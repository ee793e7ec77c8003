namespace ObroVik.MSO
{
	public class OBDELIXBuiltInControl : System.ComponentModel.Component
	{
	}
}
