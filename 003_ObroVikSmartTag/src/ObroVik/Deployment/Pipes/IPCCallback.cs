namespace ObroVik.Deployment.Pipes
{
	/// <summary>
	/// What an IPCServer tells its owner about each client pipe: its connection, each piece of a
	/// message read from it (pipe.IsMessageComplete tells whether the message is whole) and its end.
	/// </summary>
	public interface IPCCallback
	{
		void OnAsyncConnect(PipeStream pipe, out object state);

		void OnAsyncDisconnect(PipeStream pipe, object state);

		void OnAsyncMessage(PipeStream pipe, byte[] data, int bytes, object state);
	}
}
