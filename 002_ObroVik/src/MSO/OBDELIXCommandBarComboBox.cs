/*
 * The combo box kind of command bar control; all its settings come from the shared combo box base.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	public class OBDELIXCommandBarComboBox : OBDELIXCustomCommandBarComboBox
	{
		public OBDELIXCommandBarComboBox()
		{
		}

		public OBDELIXCommandBarComboBox(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
