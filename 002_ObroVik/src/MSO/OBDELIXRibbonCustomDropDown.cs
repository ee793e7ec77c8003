/*
 * Abstract base for ribbon drop-downs with two collections. Controls takes buttons, set by the
 * base constructor. Items is made in the constructor and takes only ribbon items, enforced by
 * GetAllowedTypes.
 */
using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>The common part of the ribbon drop-down and gallery: items, and buttons below them.</summary>
	[DefaultProperty("Controls")]
	public abstract class OBDELIXRibbonCustomDropDown : OBDELIXRibbonCustomControl
	{
		protected OBDELIXRibbonCustomDropDown()
			: base(typeof(OBDELIXRibbonButton))
		{
			this.Items = this.NewCollection();
		}

		[SupportedInVisualDesigner]
		public bool ShowItemCaption { get; set; } = true;

		public string SizeString { get; set; } = string.Empty;

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			// Any other collection name, Controls included, gets the base's answer.
			return collectionName == "Items" ? new Type[] { typeof(OBDELIXRibbonItem) } : base.GetAllowedTypes(collectionName);
		}
	}
}
