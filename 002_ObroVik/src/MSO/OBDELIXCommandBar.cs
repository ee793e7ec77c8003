using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>
	/// A command bar of an add-in module: its name, caption and controls. CommandBarTag names it
	/// in the design-time preview.
	/// </summary>
	public class OBDELIXCommandBar : Component
	{
		private OBDELIXCommandBarControlCollection controls;

		public OBDELIXCommandBar()
		{
			this.controls = new OBDELIXCommandBarControlCollection(this);
			this.CommandBarTag = Guid.NewGuid().ToString();
		}

		public OBDELIXCommandBar(IContainer container) : this()
		{
			container.Add(this);
		}

		public string CommandBarName { get; set; } = string.Empty;

		public string CommandBarTag { get; set; }

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.Design.OBDELIXCustomTreeViewCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXCommandBarControlCollection Controls
		{
			get { return this.controls; }
			set
			{
				this.controls = value;
				if (value != null)
					value.SetOwner(this);
			}
		}

		/// <summary>Whether Office drops the bar when the host closes (set on new Outlook bars and context menus).</summary>
		public bool Temporary { get; set; }
	}
}
