using System;
using ObroVik.Deployment.Pipes;

namespace ObroVik.Deployment
{
	/// <summary>
	/// OBDELIXUpdaterModule.OnDataReceived: a request (Hashtable or byte[]) read from a client's
	/// pipe; the handler sets ResponseData, which is written back as the answer.
	/// </summary>
	public class OBDELIXUpdaterModuleDataReceivedEventArgs : EventArgs
	{
		private readonly object requestData;
		private readonly PipeStream pipe;

		public OBDELIXUpdaterModuleDataReceivedEventArgs(object requestData, PipeStream pipe)
		{
			this.requestData = requestData;
			this.pipe = pipe;
		}

		public object RequestData
		{
			get { return this.requestData; }
		}

		public PipeStream Pipe
		{
			get { return this.pipe; }
		}

		public object ResponseData { get; set; }
	}
}
