using System.ComponentModel;
using System.Windows.Forms;

namespace ObroVik.MSO
{
	/// <summary>
	/// A command bar control that hosts a Windows Forms control. UpdateCounter counts the design
	/// time changes to it (its designer bumps it).
	/// </summary>
	[Designer("ObroVik.Design.OBDELIXCommandBarAdvancedControlDesigner, ObroVik.Design.2005")]
	public class OBDELIXCommandBarAdvancedControl : OBDELIXCommandBarControl
	{
		public OBDELIXCommandBarAdvancedControl()
		{
		}

		public OBDELIXCommandBarAdvancedControl(IContainer container) : this()
		{
			container.Add(this);
		}

		public Control Control { get; set; }

		[Browsable(false)]
		public int UpdateCounter { get; set; }
	}
}
