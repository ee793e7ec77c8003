namespace ObroVik.MSO
{
	public class OBDELIXOlInspectorCommandBar : OBDELIXCommandBar
	{
	}
}
