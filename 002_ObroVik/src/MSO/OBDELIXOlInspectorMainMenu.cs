namespace ObroVik.MSO
{
	public class OBDELIXOlInspectorMainMenu : OBDELIXMainMenu
	{
	}
}
