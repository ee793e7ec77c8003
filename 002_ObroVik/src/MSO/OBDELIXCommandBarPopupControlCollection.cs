namespace ObroVik.MSO
{
	/// <summary>The controls of a popup (OBDELIXCommandBarPopup.Controls).</summary>
	public class OBDELIXCommandBarPopupControlCollection : OBDELIXBaseControlCollection
	{
		public OBDELIXCommandBarPopupControlCollection(OBDELIXCommandBarPopup owner) : base(owner)
		{
		}

		/// <summary>A new collection of the same owner holding the same controls in the same order.</summary>
		public OBDELIXCommandBarPopupControlCollection Copy()
		{
			OBDELIXCommandBarPopupControlCollection copy = new OBDELIXCommandBarPopupControlCollection((OBDELIXCommandBarPopup)this.Owner);
			this.CopyTo(copy);
			return copy;
		}
	}
}
