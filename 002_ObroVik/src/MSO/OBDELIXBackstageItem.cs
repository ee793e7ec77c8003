/*
 * Describes one backstage tab or group. The constructor fills six child collections, and
 * GetAllowedTypes says, by collection name, which control types each one accepts.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An item of the backstage view: a tab with two columns, or a group with a primary item and top and bottom items.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXBackstageItem : OBDELIXRibbonCustomControl
	{
		public OBDELIXBackstageItem()
		{
			// Each collection is created inside this() before the container's Add runs, so all six
			// exist by the time the item joins a container.
			this.Controls = this.NewCollection();
			this.FirstColumn = this.NewCollection();
			this.SecondColumn = this.NewCollection();
			this.TopItems = this.NewCollection();
			this.BottomItems = this.NewCollection();
			this.PrimaryItem = this.NewCollection();
		}

		public OBDELIXBackstageItem(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "backstageItem"; }
		}

		/// <summary>
		/// The name decides the types. Controls, FirstColumn and SecondColumn take only backstage
		/// items. TopItems and BottomItems also take ribbon buttons. PrimaryItem takes a ribbon
		/// button or menu and no backstage item.
		/// </summary>
		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXBackstageItem) };
				case "FirstColumn":
					return new Type[] { typeof(OBDELIXBackstageItem) };
				case "SecondColumn":
					return new Type[] { typeof(OBDELIXBackstageItem) };
				case "TopItems":
					return new Type[] { typeof(OBDELIXBackstageItem), typeof(OBDELIXRibbonButton) };
				case "BottomItems":
					return new Type[] { typeof(OBDELIXBackstageItem), typeof(OBDELIXRibbonButton) };
				case "PrimaryItem":
					return new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonMenu) };
				// Any other name, including a misspelled one, gives null rather than an empty
				// array.
				default:
					return null;
			}
		}
	}
}
