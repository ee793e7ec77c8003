using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A custom task pane of an add-in module: the control it shows, by ProgID (or class name in the add-in).</summary>
	public class OBDELIXTaskPane : Component
	{
		[Editor("ObroVik.Design.OBDELIXProgIdEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string ControlProgID { get; set; } = string.Empty;
	}
}
