/*
 * Round-trips IPC.IPCRequest and IPC.IPCResponse through their byte forms. A request becomes bytes
 * through GetRequestData and is rebuilt from the bytes and their length. A response becomes bytes
 * through PrepareResponseData and is read back by SetResponseData on a response made with 0. The
 * cases cover a hashtable, an array, a single long, a string and a byte array, plus a table
 * holding a Version, which both sides reject with SerializationException.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Common
{
    // The envelope the updater service and the updater app exchange over their pipe (IPC.IPCRequest / IPC.IPCResponse).
    public class IpcEnvelopeTests
    {
        [Fact]
        public void RequestAndResponseSurviveTheirByteForm()
        {
            Hashtable data = new Hashtable();
            data["Message"] = IPC.MSG_REGISTER_MODULE;
            data["Module"] = "MyAddin.AddinModule";
            // The received request is built only from the bytes, so matching values show that the
            // table survived its byte form.
            byte[] wire = new IPC.IPCRequest(data).GetRequestData();
            using (IPC.IPCRequest received = new IPC.IPCRequest(wire, wire.Length))
            {
                Assert.Equal(IPC.MessageDataType.Hashtable, received.DataType);
                Assert.Equal(IPC.MSG_REGISTER_MODULE, received.DataTable["Message"]);
                Assert.Equal("MyAddin.AddinModule", received.DataTable["Module"]);
            }

            Hashtable result = new Hashtable();
            result["Result"] = true;
            using (IPC.IPCResponse sent = new IPC.IPCResponse(result))
            using (IPC.IPCResponse received = new IPC.IPCResponse(0))
            {
                received.SetResponseData(sent.PrepareResponseData());
                Assert.Equal(true, ((Hashtable)received.Value)["Result"]);
            }

            // Several values travel as an array; one value comes back as itself.
            using (IPC.IPCResponse sent = new IPC.IPCResponse(new object[] { true, 7 }))
            using (IPC.IPCResponse received = new IPC.IPCResponse(0))
            {
                received.SetResponseData(sent.PrepareResponseData());
                // Assert.Equal compares the arrays element by element, so true and 7 must come
                // back in order and with their original types.
                Assert.Equal(new object[] { true, 7 }, (object[])received.Value);
            }
            using (IPC.IPCResponse sent = new IPC.IPCResponse(42L))
            using (IPC.IPCResponse received = new IPC.IPCResponse(0))
            {
                received.SetResponseData(sent.PrepareResponseData());
                // A single long must come back as the long itself, not wrapped in an array.
                Assert.Equal(42L, received.Value);
            }
        }

        // A table from the other end that holds a type no message carries is refused, as a request and as a reply.
        [Fact]
        public void ATableWithAnotherTypeIsRefused()
        {
            Hashtable data = new Hashtable();
            data["Message"] = 5;
            // Version is not among the types these tables carry, so reading the bytes throws
            // instead of returning the table.
            data["Param2"] = new Version(1, 0);
            byte[] wire = new IPC.IPCRequest(data).GetRequestData();
            Assert.Throws<SerializationException>(() => new IPC.IPCRequest(wire, wire.Length));
            // The response side, fed the same request bytes, also throws SerializationException.
            using (IPC.IPCResponse received = new IPC.IPCResponse(0))
                Assert.Throws<SerializationException>(() => received.SetResponseData(wire));
        }

        [Fact]
        public void OneStringOrByteArrayComesBackWhole()
        {
            // The cast to object steers overload resolution to a constructor taking object.
            using (IPC.IPCResponse sent = new IPC.IPCResponse((object)"Installing..."))
            using (IPC.IPCResponse received = new IPC.IPCResponse(0))
            {
                received.SetResponseData(sent.PrepareResponseData());
                Assert.Equal("Installing...", received.Value);
            }
            // Assert.Equal compares the byte arrays element by element, so all five bytes must
            // come back in order.
            byte[] bytes = { 0, 0, 0, 0, 1 };
            using (IPC.IPCResponse sent = new IPC.IPCResponse(bytes))
            using (IPC.IPCResponse received = new IPC.IPCResponse(0))
            {
                received.SetResponseData(sent.PrepareResponseData());
                Assert.Equal(bytes, (byte[])received.Value);
            }
        }
    }
}
