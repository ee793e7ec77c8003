namespace ObroVik.MSO
{
	/// <summary>The controls of a command bar (OBDELIXCommandBar.Controls).</summary>
	public class OBDELIXCommandBarControlCollection : OBDELIXBaseControlCollection
	{
		public OBDELIXCommandBarControlCollection(OBDELIXCommandBar owner) : base(owner)
		{
		}

		/// <summary>A new collection of the same owner holding the same controls in the same order.</summary>
		public OBDELIXCommandBarControlCollection Copy()
		{
			OBDELIXCommandBarControlCollection copy = new OBDELIXCommandBarControlCollection((OBDELIXCommandBar)this.Owner);
			this.CopyTo(copy);
			return copy;
		}
	}
}
