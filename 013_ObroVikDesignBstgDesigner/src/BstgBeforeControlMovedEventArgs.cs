using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised before a control moves one place up or down among its siblings; setting Cancel
	/// keeps it where it is.
	/// </summary>
	public class BstgBeforeControlMovedEventArgs : CancelEventArgs
	{
		private BstgControl control;
		private BstgMoveAvenues avenue;

		public BstgBeforeControlMovedEventArgs(BstgControl Control, BstgMoveAvenues Avenue)
		{
			control = Control;
			avenue = Avenue;
		}

		public BstgControl Control
		{
			get { return control; }
		}

		public BstgMoveAvenues Avenue
		{
			get { return avenue; }
		}
	}
}
