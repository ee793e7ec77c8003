namespace ObroVik.MSO
{
	/// <summary>
	/// The child controls of a ribbon component, in their order; Owner is that component, and
	/// each control's Collection is the collection that holds it.
	/// </summary>
	public class OBDELIXRibbonControlCollection : OBDELIXComponentCollection<OBDELIXRibbonCustomControl, OBDELIXRibbonCustomControl>
	{
		public OBDELIXRibbonControlCollection(OBDELIXRibbonCustomControl owner) : base(owner)
		{
		}

		/// <summary>How many controls the collection may hold (0: no limit).</summary>
		public int Restricted { get; internal set; }

		/// <summary>A new collection of the same owner holding the same controls in the same order.</summary>
		public OBDELIXRibbonControlCollection Copy()
		{
			OBDELIXRibbonControlCollection copy = new OBDELIXRibbonControlCollection(this.Owner);
			copy.Restricted = this.Restricted;
			this.CopyTo(copy);
			return copy;
		}

		protected override void SetItemCollection(OBDELIXRibbonCustomControl item, OBDELIXComponentCollection<OBDELIXRibbonCustomControl, OBDELIXRibbonCustomControl> collection)
		{
			item.Collection = (OBDELIXRibbonControlCollection)collection;
		}

		protected override OBDELIXComponentCollection<OBDELIXRibbonCustomControl, OBDELIXRibbonCustomControl> GetItemCollection(OBDELIXRibbonCustomControl item)
		{
			return item.Collection;
		}
	}
}
