namespace ObroVik.MSO
{
	public class OBDELIXOlBarShortcutManager : System.ComponentModel.Component
	{
	}
}
