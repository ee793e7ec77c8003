using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the ribbon components at the top of a ribbon tree (tab, quick access
	/// toolbar, Office menu, ribbon context menu, backstage view): their Controls are edited as a
	/// tree.
	/// </summary>
	[DefaultProperty("Controls")]
	public abstract class OBDELIXRibbonRootControl : OBDELIXRibbonCustomControl
	{
		protected OBDELIXRibbonRootControl(params Type[] controlTypes)
			: base(controlTypes)
		{
		}

		// The designer's pane reads the attributes of this override alone (not the base's).
		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.Design.OBDELIXCustomTreeViewCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public override OBDELIXRibbonControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}
	}
}
