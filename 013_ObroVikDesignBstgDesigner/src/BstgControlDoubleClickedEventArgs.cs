using System;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised when the user double-clicks a control, so that the host can open its handler.
	/// </summary>
	public class BstgControlDoubleClickedEventArgs : EventArgs
	{
		private BstgControl control;

		public BstgControlDoubleClickedEventArgs(BstgControl Control)
		{
			control = Control;
		}

		public BstgControl Control
		{
			get { return control; }
		}
	}
}
