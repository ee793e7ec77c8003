namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// The result of each call of the views' public ID API.
	/// </summary>
	public enum BstgResult
	{
		OK,
		ControlNotFound,
		ParentControlNotFound,
		CanNotCreateControl,
		CanNotSetControlPropery,
		Cancelled,
		IDNotSelected
	}
}
