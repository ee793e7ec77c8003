namespace ObroVik.Deployment
{
	/// <summary>
	/// The add-in's side of the updater's messages.
	/// </summary>
	internal static class OBDELIXUpdaterClient
	{
		/// <summary>
		/// Messages an add-in sends to its updater (the "Message" entry of a request).
		/// </summary>
		internal enum MODULE_MSG
		{
			/// <summary>Allow the updater to disconnect and close: answers true or false.</summary>
			MODULE_MSG_SHUTDOWN = 10,
			/// <summary>The windows of the connected clients: a table index to window handle.</summary>
			MODULE_MSG_GETCONNECTEDWINDOWS = 11
		}
	}
}
