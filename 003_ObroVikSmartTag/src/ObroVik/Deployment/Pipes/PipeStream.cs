using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Deployment.Pipes
{
	/// <summary>
	/// One end of a named pipe that carries whole messages. Mono's pipes carry bytes only, so each
	/// Write sends one message framed by its length (4 bytes, little-endian) and Read gives the
	/// bytes of the current message; IsMessageComplete tells when its last byte has been read, as
	/// a Windows pipe in message mode does.
	/// </summary>
	public class PipeStream : Stream
	{
		private const int HeaderSize = 4;
		private const int BufferSize = 4096;

		private readonly System.IO.Pipes.PipeStream pipe;
		private readonly object writeLock = new object();
		private SafePipeHandle handle;
		private int remaining;
		private PipeTransmissionMode readMode = PipeTransmissionMode.Message;

		internal PipeStream(System.IO.Pipes.PipeStream pipe)
		{
			this.pipe = pipe;
		}

		internal System.IO.Pipes.PipeStream BasePipe
		{
			get { return this.pipe; }
		}

		/// <summary>
		/// The handle of the connected pipe; it stays the same object after the pipe is closed.
		/// </summary>
		public SafePipeHandle InternalHandle
		{
			get
			{
				if (this.handle == null)
					this.handle = this.pipe.SafePipeHandle;
				return this.handle;
			}
		}

		public PipeTransmissionMode ReadMode
		{
			get { return this.readMode; }
			set { this.readMode = value; }
		}

		public int InBufferSize
		{
			get { return BufferSize; }
		}

		public bool IsConnected
		{
			get { return this.pipe.IsConnected; }
		}

		/// <summary>
		/// True when the last Read reached the end of its message.
		/// </summary>
		public bool IsMessageComplete
		{
			get { return this.remaining == 0; }
		}

		public override bool CanRead
		{
			get { return this.pipe.CanRead; }
		}

		public override bool CanWrite
		{
			get { return this.pipe.CanWrite; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Reads up to count bytes of the current message (the next one when the last was read
		/// whole). Gives 0 when the other end has closed the pipe.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (this.remaining == 0)
			{
				byte[] header = new byte[HeaderSize];
				if (!this.ReadAll(header))
					return 0;
				this.remaining = BitConverter.ToInt32(header, 0);
				if (this.remaining == 0)
					return 0;
			}
			int read = this.pipe.Read(buffer, offset, Math.Min(count, this.remaining));
			if (read == 0)
			{
				this.remaining = 0;
				throw new EndOfStreamException("The pipe was closed within a message.");
			}
			this.remaining -= read;
			return read;
		}

		private bool ReadAll(byte[] data)
		{
			int done = 0;
			while (done < data.Length)
			{
				int read = this.pipe.Read(data, done, data.Length - done);
				if (read == 0)
				{
					if (done == 0)
						return false;
					throw new EndOfStreamException("The pipe was closed within a message header.");
				}
				done += read;
			}
			return true;
		}

		private static byte[] Frame(byte[] buffer, int offset, int count)
		{
			byte[] frame = new byte[HeaderSize + count];
			Array.Copy(BitConverter.GetBytes(count), frame, HeaderSize);
			Array.Copy(buffer, offset, frame, HeaderSize, count);
			return frame;
		}

		/// <summary>
		/// Sends the bytes as one message.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] frame = Frame(buffer, offset, count);
			lock (this.writeLock)
			{
				this.pipe.Write(frame, 0, frame.Length);
				this.pipe.Flush();
			}
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			byte[] frame = Frame(buffer, offset, count);
			return this.pipe.BeginWrite(frame, 0, frame.Length, callback, state);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			this.pipe.EndWrite(asyncResult);
		}

		public override void Flush()
		{
			this.pipe.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.pipe.Dispose();
			base.Dispose(disposing);
		}
	}
}
