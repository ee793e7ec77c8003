using System;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised when the right mouse button is released over a control; ScreenPoint is where the
	/// host shows its own menu.
	/// </summary>
	public class BstgControlRightMouseButtonUpEventArgs : EventArgs
	{
		private BstgControl control;
		private Point screenPoint;

		public BstgControlRightMouseButtonUpEventArgs(BstgControl Control, Point ScreenPoint)
		{
			control = Control;
			screenPoint = ScreenPoint;
		}

		public BstgControl Control
		{
			get { return control; }
		}

		public Point ScreenPoint
		{
			get { return screenPoint; }
		}
	}
}
