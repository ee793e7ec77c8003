namespace ObroVik.Deployment.Pipes
{
	/// <summary>
	/// The client end of a named pipe that carries whole messages (see PipeStream).
	/// </summary>
	public class NamedPipeClientStream : PipeStream
	{
		public NamedPipeClientStream(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
			: base(new System.IO.Pipes.NamedPipeClientStream(serverName, pipeName,
				(System.IO.Pipes.PipeDirection)direction, (System.IO.Pipes.PipeOptions)options))
		{
		}

		/// <summary>
		/// Connects to the server, waiting at most timeout milliseconds (TimeoutException).
		/// </summary>
		public void Connect(int timeout)
		{
			((System.IO.Pipes.NamedPipeClientStream)this.BasePipe).Connect(timeout);
		}
	}
}
