namespace ObroVik.MSO
{
	public class OBDELIXOlFormsManager : System.ComponentModel.Component
	{
	}
}
