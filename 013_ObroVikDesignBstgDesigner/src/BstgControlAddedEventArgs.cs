using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Raised before and after a control of ControlType is added under ParentID. Before the add,
	/// the host gives the new control its ID through ControlID (-1 means none) or sets Cancel.
	/// </summary>
	public class BstgControlAddedEventArgs : CancelEventArgs
	{
		private BstgControlsTypes controlType;
		private int parentID;
		private int controlID = -1;

		public BstgControlAddedEventArgs(BstgControlsTypes ControlType, int ParentID)
		{
			controlType = ControlType;
			parentID = ParentID;
		}

		public BstgControlsTypes ControlType
		{
			get { return controlType; }
		}

		public int ParentID
		{
			get { return parentID; }
		}

		public int ControlID
		{
			get { return controlID; }
			set { controlID = value; }
		}
	}
}
