using System;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Deployment
{
	/// <summary>
	/// OBDELIXUpdaterModule.OnPipeClosed: a client's pipe was closed; CrashDetected tells that
	/// the client had not unregistered first.
	/// </summary>
	public class OBDELIXUpdaterModulePipeClosedEventArgs : EventArgs
	{
		private readonly SafePipeHandle pipeHandle;
		private readonly bool crashDetected;

		public OBDELIXUpdaterModulePipeClosedEventArgs(SafePipeHandle pipeHandle, bool crashDetected)
		{
			this.pipeHandle = pipeHandle;
			this.crashDetected = crashDetected;
		}

		public SafePipeHandle PipeHandle
		{
			get { return this.pipeHandle; }
		}

		public bool CrashDetected
		{
			get { return this.crashDetected; }
		}
	}
}
