/*
 * The edit box kind of command bar control, sharing the combo box settings unchanged.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	public class OBDELIXCommandBarEdit : OBDELIXCustomCommandBarComboBox
	{
		public OBDELIXCommandBarEdit()
		{
		}

		public OBDELIXCommandBarEdit(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
