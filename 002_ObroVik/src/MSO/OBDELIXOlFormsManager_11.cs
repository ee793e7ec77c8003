namespace ObroVik.MSO
{
	public class OBDELIXOlFormsManager_11 : System.ComponentModel.Component
	{
	}
}
