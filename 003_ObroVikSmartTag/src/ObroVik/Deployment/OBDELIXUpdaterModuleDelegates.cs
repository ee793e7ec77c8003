namespace ObroVik.Deployment
{
	// The events of OBDELIXUpdaterModule.

	public delegate void OBDELIXUpdaterModuleInitialize_EventHandler(object sender, OBDELIXUpdaterModuleInitializeEventArgs e);

	public delegate void OBDELIXUpdaterModuleDataReceived_EventHandler(object sender, OBDELIXUpdaterModuleDataReceivedEventArgs e);

	public delegate void OBDELIXUpdaterModulePipeClosed_EventHandler(object sender, OBDELIXUpdaterModulePipeClosedEventArgs e);
}
