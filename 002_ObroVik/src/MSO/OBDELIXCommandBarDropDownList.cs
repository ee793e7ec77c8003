/*
 * The drop-down list kind of command bar control; it adds nothing to the shared combo box
 * settings.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	public class OBDELIXCommandBarDropDownList : OBDELIXCustomCommandBarComboBox
	{
		public OBDELIXCommandBarDropDownList()
		{
		}

		public OBDELIXCommandBarDropDownList(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
