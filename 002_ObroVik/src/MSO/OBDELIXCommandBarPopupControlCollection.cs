namespace ObroVik.MSO
{
	/// <summary>The controls of a popup (OBDELIXCommandBarPopup.Controls).</summary>
	public class OBDELIXCommandBarPopupControlCollection : OBDELIXBaseControlCollection
	{
		public OBDELIXCommandBarPopupControlCollection(OBDELIXCommandBarPopup owner) : base(owner)
		{
		}
	}
}
