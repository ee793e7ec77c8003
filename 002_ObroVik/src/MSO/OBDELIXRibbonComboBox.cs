/*
 * A ribbon combo box, element "comboBox". Unlike its base, it makes an Items collection that takes
 * only ribbon items, and it leaves Controls null.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon combo box; its Items are ribbon items.</summary>
	[DefaultProperty("Items")]
	public class OBDELIXRibbonComboBox : OBDELIXRibbonCustomComboBox
	{
		public OBDELIXRibbonComboBox()
		{
			// Without this line, Items would stay null.
			this.Items = this.NewCollection();
		}

		public OBDELIXRibbonComboBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "comboBox"; }
		}

		/// <summary>
		/// Any other name, "Controls" included, gives null, so IsControlAllowed returns false for
		/// it.
		/// </summary>
		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Items":
					return new Type[] { typeof(OBDELIXRibbonItem) };
				default:
					return null;
			}
		}
	}
}
