namespace ObroVik.MSO
{
	/// <summary>The controls of a command bar (OBDELIXCommandBar.Controls).</summary>
	public class OBDELIXCommandBarControlCollection : OBDELIXBaseControlCollection
	{
		public OBDELIXCommandBarControlCollection(OBDELIXCommandBar owner) : base(owner)
		{
		}
	}
}
