namespace ObroVik.Deployment
{
	/// <summary>
	/// What an add-in asks of its updater (the value stored under the product code's key of a
	/// request): the IPC.MSG_REGISTER_MODULE and IPC.MSG_UNREGISTER_MODULE codes.
	/// </summary>
	internal enum IPCRequestCode
	{
		Register = ObroVik.Projects.Common.IPC.MSG_REGISTER_MODULE,
		Unregister = ObroVik.Projects.Common.IPC.MSG_UNREGISTER_MODULE
	}
}
