namespace ObroVik.MSO
{
	public class OBDELIXMainMenu : OBDELIXCommandBar
	{
	}
}
