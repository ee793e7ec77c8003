using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised before a dragged control is put under NewParent at NewIndex; setting Cancel drops
	/// the move.
	/// </summary>
	public class BstgBeforeControlChangedPositionEventArgs : CancelEventArgs
	{
		private BstgControl control;
		private BstgControl newParent;
		private int newIndex;

		public BstgBeforeControlChangedPositionEventArgs(BstgControl Control, BstgControl NewParent, int NewIndex)
		{
			control = Control;
			newParent = NewParent;
			newIndex = NewIndex;
		}

		public BstgControl Control
		{
			get { return control; }
		}

		public BstgControl NewParent
		{
			get { return newParent; }
		}

		public int NewIndex
		{
			get { return newIndex; }
		}
	}
}
