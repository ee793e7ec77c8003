/*
 * Declares the handler signatures for the view events. Five of them take a CancelEventArgs
 * subclass, so a handler can stop the action.
 */
namespace ObroVik.Design.BstgDesigner
{
	// The delegates of the 8 events every view raises.
	public delegate void BstgBeforeSelectedChanged_EventHandler(object sender, BstgBeforeSelectedChangedEventArgs e);
	/// <summary>
	/// The before-add and after-add handlers share BstgControlAddedEventArgs. Its settable
	/// ControlID is how a before-add handler assigns an ID.
	/// </summary>
	public delegate void BstgBeforeControlAdded_EventHandler(object sender, BstgControlAddedEventArgs e);
	public delegate void BstgAfterControlAdded_EventHandler(object sender, BstgControlAddedEventArgs e);
	public delegate void BstgBeforeControlRemoved_EventHandler(object sender, BstgBeforeControlRemovedEventArgs e);
	public delegate void BstgBeforeControlMoved_EventHandler(object sender, BstgBeforeControlMovedEventArgs e);
	public delegate void BstgBeforeControlChangedPosition_EventHandler(object sender, BstgBeforeControlChangedPositionEventArgs e);
	public delegate void BstgControlDoubleClicked_EventHandler(object sender, BstgControlDoubleClickedEventArgs e);
	public delegate void BstgControlRightMouseButtonUp_EventHandler(object sender, BstgControlRightMouseButtonUpEventArgs e);
}
