namespace ObroVik.MSO
{
	public class OBDELIXOlExplorerMainMenu : OBDELIXMainMenu
	{
	}
}
