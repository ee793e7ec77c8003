using System;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Deployment.Pipes
{
	/// <summary>
	/// A registered client of an updater pipe: the pipe it talks through, its process and its
	/// window.
	/// </summary>
	public class ConnectionData : IDisposable
	{
		private SafePipeHandle pipeHandle;
		private int processId;
		private IntPtr nativeWindowHandle;

		public ConnectionData(SafePipeHandle pipeHandle, int processId, IntPtr nativeWindowHandle)
		{
			this.pipeHandle = pipeHandle;
			this.processId = processId;
			this.nativeWindowHandle = nativeWindowHandle;
		}

		public SafePipeHandle PipeHandle
		{
			get { return this.pipeHandle; }
		}

		public int ProcessId
		{
			get { return this.processId; }
		}

		public IntPtr NativeWindowHandle
		{
			get { return this.nativeWindowHandle; }
		}

		/// <summary>
		/// Forgets the pipe; the pipe itself belongs to the server that accepted it.
		/// </summary>
		public void Dispose()
		{
			this.pipeHandle = null;
		}
	}
}
