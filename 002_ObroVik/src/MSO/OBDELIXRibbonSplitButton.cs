using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>A ribbon split button: a button and the menu that drops from it.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonSplitButton : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonSplitButton()
		{
			this.Controls = this.NewCollection();
			this.Controls.Restricted = 2;
		}

		public OBDELIXRibbonSplitButton(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "splitButton"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonMenu) };
				default:
					return null;
			}
		}

		[SupportedInVisualDesigner]
		public bool ToggleButton { get; set; }
	}
}
