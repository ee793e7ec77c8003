using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised before a control is deleted; setting Cancel keeps it.
	/// </summary>
	public class BstgBeforeControlRemovedEventArgs : CancelEventArgs
	{
		private BstgControl control;

		public BstgBeforeControlRemovedEventArgs(BstgControl Control)
		{
			control = Control;
		}

		public BstgControl Control
		{
			get { return control; }
		}
	}
}
