using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised before a view changes its selected control. ControlPart names the part of the
	/// control that was hit (for example "TopItems" or "PrimaryItem") or carries an error text.
	/// Setting Cancel keeps the old selection.
	/// </summary>
	public class BstgBeforeSelectedChangedEventArgs : CancelEventArgs
	{
		private BstgControl control;
		private string controlPart;

		public BstgBeforeSelectedChangedEventArgs(BstgControl Control, string ControlPart)
		{
			control = Control;
			controlPart = ControlPart;
		}

		public BstgControl Control
		{
			get { return control; }
		}

		public string ControlPart
		{
			get { return controlPart; }
		}
	}
}
