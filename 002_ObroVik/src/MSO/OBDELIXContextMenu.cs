namespace ObroVik.MSO
{
	public class OBDELIXContextMenu : OBDELIXCommandBar
	{
	}
}
