using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ObroVik.Deployment.Pipes
{
	/// <summary>
	/// The server of a named pipe that carries whole messages (see PipeStream). It accepts any
	/// number of clients, each on its own thread, and hands the connection, each piece read and
	/// the disconnection to its IPCCallback, which answers by writing to the pipe.
	/// </summary>
	public class IPCServer
	{
		private readonly string pipeName;
		private readonly IPCCallback callback;
		private readonly List<PipeStream> pipes = new List<PipeStream>();
		private System.IO.Pipes.NamedPipeServerStream listening;
		private volatile bool stopped;

		public IPCServer(string pipeName, IPCCallback callback)
		{
			this.pipeName = pipeName;
			this.callback = callback;
			// The first instance is made here, so a pipe name already taken fails the caller.
			this.listening = this.NewInstance();
			Thread thread = new Thread(this.Listen);
			thread.IsBackground = true;
			thread.Name = "IPCServer " + pipeName;
			thread.Start();
		}

		private System.IO.Pipes.NamedPipeServerStream NewInstance()
		{
			return new System.IO.Pipes.NamedPipeServerStream(this.pipeName, System.IO.Pipes.PipeDirection.InOut,
				System.IO.Pipes.NamedPipeServerStream.MaxAllowedServerInstances, System.IO.Pipes.PipeTransmissionMode.Byte,
				System.IO.Pipes.PipeOptions.None);
		}

		private void Listen()
		{
			while (!this.stopped)
			{
				System.IO.Pipes.NamedPipeServerStream server;
				lock (this.pipes)
				{
					server = this.listening;
					if (server == null)
						return;
				}
				try
				{
					server.WaitForConnection();
				}
				catch (Exception)
				{
					if (this.stopped)
						return;
					continue;
				}
				PipeStream pipe = new PipeStream(server);
				lock (this.pipes)
				{
					if (this.stopped)
					{
						pipe.Dispose();
						return;
					}
					this.pipes.Add(pipe);
					this.listening = this.NewInstance();
				}
				Thread thread = new Thread(this.Serve);
				thread.IsBackground = true;
				thread.Start(pipe);
			}
		}

		private void Serve(object argument)
		{
			PipeStream pipe = (PipeStream)argument;
			object state = null;
			try
			{
				// The handle is taken while the pipe is connected, so it can still be compared
				// after the pipe is closed (OnAsyncDisconnect).
				if (pipe.InternalHandle == null)
					return;
				this.callback.OnAsyncConnect(pipe, out state);
				byte[] buffer = new byte[pipe.InBufferSize];
				while (!this.stopped)
				{
					int read = pipe.Read(buffer, 0, buffer.Length);
					if (read == 0)
						break;
					this.callback.OnAsyncMessage(pipe, buffer, read, state);
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			finally
			{
				try
				{
					this.callback.OnAsyncDisconnect(pipe, state);
				}
				finally
				{
					lock (this.pipes)
						this.pipes.Remove(pipe);
					pipe.Dispose();
				}
			}
		}

		/// <summary>
		/// Stops accepting clients and closes the pipes of the connected ones.
		/// </summary>
		public void ServerStop()
		{
			List<PipeStream> open;
			lock (this.pipes)
			{
				this.stopped = true;
				if (this.listening != null)
				{
					this.listening.Dispose();
					this.listening = null;
				}
				open = new List<PipeStream>(this.pipes);
			}
			foreach (PipeStream pipe in open)
			{
				try
				{
					pipe.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
