/*
 * Checks the IPC request and response encodings without a pipe. A request in the older byte layout
 * is built by hand and parsed into a Hashtable. Responses are serialized by PrepareResponseData
 * and read back with SetResponseData into an empty response.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Updater
{
    // The request and answer encodings the updater's pipes carry (IPC).
    public class IpcTests
    {
        [Fact]
        public void An_old_style_request_gives_Message_and_numbered_parameters()
        {
            // TypeProc, message 5, then an Integer and a StringUni parameter.
            var text = "setup.msi";
            // Each int becomes four bytes in the machine's byte order; the string length counts
            // characters (9 here), followed by the UTF-16 bytes (18), 42 bytes in all.
            var bytes = new[] { 0, 5, (int)IPC.MessageDataType.Integer, 0x1006, (int)IPC.MessageDataType.StringUni, text.Length }
                .SelectMany(BitConverter.GetBytes).Concat(Encoding.Unicode.GetBytes(text)).ToArray();
            using (var request = new IPC.IPCRequest(bytes, bytes.Length))
            {
                // The older layout still parses into a table: the message number is stored under
                // Message, and each parameter under Param1, Param2 in order.
                Assert.Equal(IPC.MessageDataType.Hashtable, request.DataType);
                Assert.Equal(5, request.DataTable["Message"]);
                Assert.Equal(0x1006, request.DataTable["Param1"]);
                Assert.Equal(text, request.DataTable["Param2"]);
            }
        }

        [Fact]
        public void Answers_keep_their_type_across_the_pipe()
        {
            Assert.Equal(new object[] { true, "Installing..." }, RoundTrip(new IPC.IPCResponse(new object[] { true, "Installing..." })));
            Assert.Equal(1602, RoundTrip(new IPC.IPCResponse((object)1602)));
            var table = (Hashtable)RoundTrip(new IPC.IPCResponse(new Hashtable { ["Result"] = true }));
            Assert.Equal(true, table["Result"]);
        }

        static object RoundTrip(IPC.IPCResponse sent)
        {
            using (sent)
            using (var received = new IPC.IPCResponse(0))
            {
                // The serialized bytes feed a fresh response built with 0, and Value then gives
                // back what was sent.
                received.SetResponseData(sent.PrepareResponseData());
                return received.Value;
            }
        }
    }
}
