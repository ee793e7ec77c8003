using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>A ribbon button; a toggle button when ToggleButton is set.</summary>
	public class OBDELIXRibbonButton : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonButton()
		{
		}

		public OBDELIXRibbonButton(IContainer container) : this()
		{
			container.Add(this);
		}

		[SupportedInVisualDesigner]
		public bool ToggleButton { get; set; }

		public override string XmlType
		{
			get { return this.ToggleButton ? "toggleButton" : "button"; }
		}
	}
}
