namespace ObroVik.MSO
{
	public class OBDELIXOlExplorerCommandBar : OBDELIXCommandBar
	{
	}
}
