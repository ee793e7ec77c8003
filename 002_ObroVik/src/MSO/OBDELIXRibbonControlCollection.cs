namespace ObroVik.MSO
{
	/// <summary>
	/// The child controls of a ribbon component, in their order; Owner is that component, and
	/// each control's Collection is the collection that holds it.
	/// </summary>
	public class OBDELIXRibbonControlCollection : OBDELIXComponentCollection<OBDELIXRibbonCustomControl, OBDELIXRibbonCustomControl>
	{
		public OBDELIXRibbonControlCollection(OBDELIXRibbonCustomControl owner)
			: base(owner, item => item.Collection, (item, collection) => item.Collection = (OBDELIXRibbonControlCollection)collection)
		{
		}

		/// <summary>How many controls the collection may hold (0: no limit).</summary>
		public int Restricted { get; internal set; }

		/// <summary>Adds the control and gives it the Office ribbons it appears on (its parent's).</summary>
		public int Add(OBDELIXRibbonCustomControl control, OBDELIXRibbons ribbons)
		{
			control.Ribbons = ribbons;
			return this.Add(control);
		}

		protected override void CopySettingsTo(OBDELIXComponentCollection<OBDELIXRibbonCustomControl, OBDELIXRibbonCustomControl> copy)
		{
			((OBDELIXRibbonControlCollection)copy).Restricted = this.Restricted;
		}
	}
}
