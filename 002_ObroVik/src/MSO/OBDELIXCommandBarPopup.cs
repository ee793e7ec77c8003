/*
 * Describes a submenu control that owns its own controls list, nested under a command bar or under
 * another popup.
 */
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>A popup (submenu) of a command bar; it holds controls of its own.</summary>
	public class OBDELIXCommandBarPopup : OBDELIXCommandBarControl
	{
		private OBDELIXCommandBarPopupControlCollection controls;

		public OBDELIXCommandBarPopup()
		{
			this.controls = new OBDELIXCommandBarPopupControlCollection(this);
		}

		public OBDELIXCommandBarPopup(IContainer container) : this()
		{
			container.Add(this);
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXCommandBarPopupControlCollection Controls
		{
			get { return this.controls; }
			set
			{
				// Assigning a list goes through SetOwner, so the list's Owner becomes this popup
				// and every control in it points back to it. GetCommandBar on those controls then
				// climbs through this popup. A null value is stored without that step.
				this.controls = value;
				if (value != null)
					value.SetOwner(this);
			}
		}
	}
}
