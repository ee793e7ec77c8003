using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>
	/// A control of a command bar or popup. Collection is the collection that holds it (its Owner
	/// is the command bar or popup); ControlTag names it in the design-time preview.
	/// </summary>
	public class OBDELIXCommandBarControl : Component
	{
		public OBDELIXCommandBarControl()
		{
			this.ControlTag = Guid.NewGuid().ToString();
		}

		public OBDELIXCommandBarControl(IContainer container) : this()
		{
			container.Add(this);
		}

		[Browsable(false)]
		public OBDELIXBaseControlCollection Collection { get; internal set; }

		[Browsable(false)]
		public OBDELIXCommandBarButton AsButton
		{
			get { return this as OBDELIXCommandBarButton; }
		}

		[Browsable(false)]
		public OBDELIXCommandBarComboBox AsComboBox
		{
			get { return this as OBDELIXCommandBarComboBox; }
		}

		[Browsable(false)]
		public OBDELIXCommandBarDropDownList AsDropDownList
		{
			get { return this as OBDELIXCommandBarDropDownList; }
		}

		[Browsable(false)]
		public OBDELIXCommandBarEdit AsEdit
		{
			get { return this as OBDELIXCommandBarEdit; }
		}

		public string ControlTag { get; set; }

		[SupportedInVisualDesigner]
		public string Caption { get; set; } = string.Empty;

		[SupportedInVisualDesigner]
		public string TooltipText { get; set; } = string.Empty;

		[SupportedInVisualDesigner]
		public bool BeginGroup { get; set; }

		[SupportedInVisualDesigner]
		public bool Enabled { get; set; } = true;

		[SupportedInVisualDesigner]
		public bool Visible { get; set; } = true;

		[SupportedInVisualDesigner]
		public int Width { get; set; }

		[SupportedInVisualDesigner]
		public int Height { get; set; }

		/// <summary>The command bar the control is on, through the popups that hold it.</summary>
		public OBDELIXCommandBar GetCommandBar()
		{
			object owner = this.Collection != null ? this.Collection.Owner : null;
			if (owner is OBDELIXCommandBarControl)
				return ((OBDELIXCommandBarControl)owner).GetCommandBar();
			return owner as OBDELIXCommandBar;
		}
	}
}
