namespace ObroVik.MSO
{
	public class OBDELIXKeyboardShortcut : System.ComponentModel.Component
	{
	}
}
