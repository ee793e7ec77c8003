using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// Reports an error of the updater manager (OBDELIXUpdaterManager.OnError).
	/// </summary>
	internal delegate void OBDELIXUpdaterManagerError_EventHandler(Exception e);
}
