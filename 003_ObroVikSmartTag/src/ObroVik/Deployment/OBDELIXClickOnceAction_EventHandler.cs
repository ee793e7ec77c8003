namespace ObroVik.Deployment
{
	/// <summary>
	/// OBDELIXClickOnceModule.OnClickOnceAction.
	/// </summary>
	public delegate void OBDELIXClickOnceAction_EventHandler(object sender, OBDELIXClickOnceActionEventArgs e);
}
