/*
 * Runs an IPCServer with an echo callback and checks that messages survive the length framing in
 * both directions. A message-mode client sends 100000 bytes and reads the echo in buffer-sized
 * pieces until IsMessageComplete. A plain stream client writes a four-byte length prefix and the
 * data in four timed parts and must get the same framed bytes back. Each test uses a random pipe
 * name and stops the server in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObroVik.Deployment.Pipes;
using Xunit;

namespace ObroVik.Tests.Updater
{
    // Whole messages over Mono's byte pipes: length framing in ObroVik.Deployment.Pipes.
    public class PipeTests
    {
        // Gathers each message from the pieces the server reads and sends it back whole.
        sealed class Echo : IPCCallback
        {
            /// <summary>
            /// Collects the pieces of the current message; it is emptied after each echo so the
            /// next message starts fresh.
            /// </summary>
            readonly MemoryStream message = new MemoryStream();
            /// <summary>
            /// Counts OnAsyncMessage calls, which shows whether a message arrived in more than one
            /// piece.
            /// </summary>
            public int Pieces;

            public void OnAsyncConnect(PipeStream pipe, out object state) { state = null; }

            public void OnAsyncDisconnect(PipeStream pipe, object state) { }

            public void OnAsyncMessage(PipeStream pipe, byte[] data, int bytes, object state)
            {
                Pieces++;
                message.Write(data, 0, bytes);
                // Replies only once the last piece is in; earlier pieces just accumulate.
                if (!pipe.IsMessageComplete)
                    return;
                var whole = message.ToArray();
                message.SetLength(0);
                pipe.Write(whole, 0, whole.Length);
            }
        }

        /// <summary>
        /// Byte i is i*7 cut to a byte, so index 40 gives 280 - 256 = 24; the varying content makes
        /// misordered or lost pieces show up.
        /// </summary>
        static byte[] Data(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();

        [Fact]
        public void A_message_longer_than_the_buffer_arrives_whole_in_pieces()
        {
            var name = "PipeTest_" + Guid.NewGuid().ToString("N");
            var echo = new Echo();
            var server = new IPCServer(name, echo);
            try
            {
                using (var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.None))
                {
                    pipe.Connect(5000);
                    pipe.ReadMode = PipeTransmissionMode.Message;
                    var sent = Data(100000);
                    pipe.Write(sent, 0, sent.Length);
                    var received = new MemoryStream();
                    // A buffer of the pipe's in-buffer size is far smaller than 100000 bytes,
                    // which forces several reads.
                    var buffer = new byte[pipe.InBufferSize];
                    int reads = 0;
                    do
                    {
                        received.Write(buffer, 0, pipe.Read(buffer, 0, buffer.Length));
                        reads++;
                    }
                    while (!pipe.IsMessageComplete);
                    Assert.Equal(sent, received.ToArray());
                    // Both sides must have split the message, or the test would not exercise
                    // reassembly.
                    Assert.True(reads > 1 && echo.Pieces > 1);
                }
            }
            finally
            {
                server.ServerStop();
            }
        }

        [Fact]
        public void A_message_written_in_parts_is_read_as_one()
        {
            var name = "PipeTest_" + Guid.NewGuid().ToString("N");
            var server = new IPCServer(name, new Echo());
            try
            {
                // A plain byte pipe writes the length and the data in several parts, apart in time.
                using (var raw = new System.IO.Pipes.NamedPipeClientStream(".", name, System.IO.Pipes.PipeDirection.InOut))
                {
                    raw.Connect(5000);
                    var sent = Data(3000);
                    // The frame is the length 3000 as four bytes followed by the data, 3004 bytes
                    // in all.
                    var frame = BitConverter.GetBytes(sent.Length).Concat(sent).ToArray();
                    // Parts cover bytes 0-1, 2-4 (splitting the length prefix and taking the first
                    // data byte), 5-1004, and the remaining 1999 bytes.
                    foreach (var part in new[] { (0, 2), (2, 3), (5, 1000), (1005, frame.Length - 1005) })
                    {
                        raw.Write(frame, part.Item1, part.Item2);
                        raw.Flush();
                        // The pause makes each part arrive on its own, so the server has to
                        // reassemble across reads.
                        Thread.Sleep(50);
                    }
                    var answer = new byte[frame.Length];
                    // Read may return fewer bytes than asked for, so the loop continues until the
                    // whole frame is in.
                    for (int done = 0; done < answer.Length; )
                        done += raw.Read(answer, done, answer.Length - done);
                    // The echo comes back framed the same way, so the answer equals the sent
                    // frame, prefix included.
                    Assert.Equal(frame, answer);
                }
            }
            finally
            {
                server.ServerStop();
            }
        }
    }
}
