/*
 * Encodes and decodes messages passed across a pipe as byte arrays, each starting with a 4-byte
 * MessageDataType code. IPCRequest wraps a request: GetRequestData writes the code followed by
 * either a BinaryFormatter-serialized Hashtable or raw bytes, and the byte-array constructors read
 * that back, also turning the older TypeProc layout (a message number followed by typed
 * parameters) into a Hashtable. IPCResponse builds a reply from a Hashtable, bytes, a number, a
 * bool, a string or an object array and flattens it with PrepareResponseData. On the receiving
 * side, SetResponseData classifies the bytes so that Value can return them as a typed object.
 * Every Hashtable read back goes through MessageBinder, which limits the types the formatter may
 * create.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObroVik.Projects.Common
{
  internal class IPC
  {
    public const int MSG_REGISTER_MODULE = 1;
    public const int MSG_UNREGISTER_MODULE = 2;

    /// <summary>
    /// Each value travels as a 4-byte code written with BitConverter in machine byte order. The
    /// codes follow declaration order, from TypeProc = 0 to Array = 8, so reordering or inserting
    /// members changes what both ends read.
    /// </summary>
    public enum MessageDataType
    {
      TypeProc,
      String,    
      StringUni,
      Long,
      Integer,
      Boolean,
      Bytes,
      Hashtable,
      Array
    }

    // A table read from the other end of the pipe may name only the types the messages carry:
    // the Hashtable (with its comparer fields) and the values put in it.
    private class MessageBinder : SerializationBinder
    {
      private static readonly string[] typeNames = { "System.Collections.Hashtable", "System.Collections.IComparer", "System.Collections.IHashCodeProvider",
        "System.String", "System.Int32", "System.Int64", "System.Boolean", "System.Byte[]", "System.Object[]" };

      public override Type BindToType(string assemblyName, string typeName)
      {
        // Only the type name is checked and assemblyName is ignored. A name outside the list
        // throws, which aborts the whole Deserialize call.
        if (Array.IndexOf(typeNames, typeName) < 0)
          throw new SerializationException("The type '" + typeName + "' is not allowed in a message.");
        // Each allowed type is resolved from the core library assembly that defines Hashtable,
        // whatever assembly the stream names.
        return typeof(Hashtable).Assembly.GetType(typeName);
      }
    }

    public class IPCRequest : IDisposable
    {
      private bool disposed = false;
      private Hashtable data = null;
      private MessageDataType dataType;
      private byte[] dataBuffer = null;

      public static IPCRequest New()
      {
        return new IPCRequest();
      }

      /// <summary>
      /// Set to false only by the Hashtable constructor, so that Dispose leaves a table owned by
      /// the caller intact; tables this class creates itself are cleared.
      /// </summary>
      private bool clearData = true;
      private IPCRequest()
      {
        this.data = new Hashtable();
        this.dataType = MessageDataType.Hashtable;
      }

      public IPCRequest(Hashtable data)
      {
        this.data = data;
        this.dataType = MessageDataType.Hashtable;
        this.clearData = false;
      }

      /// <summary>
      /// Reads the layout produced by GetRequestData: a 4-byte type code, then a payload that runs
      /// up to dataLength. Bytes past dataLength in the buffer are ignored.
      /// </summary>
      public IPCRequest(byte[] buffer, int dataLength)
      {
        // A null buffer, or one of 4 bytes or less, leaves dataType at its default (TypeProc) and
        // both data and dataBuffer null.
        if ((buffer != null) && (dataLength > sizeof(int)))
        {
          this.dataType = (MessageDataType)BitConverter.ToInt32(buffer, 0);
          int i = sizeof(int);
          // Any other leading code, such as Long or String, keeps that dataType but fills neither
          // data nor dataBuffer.
          if ((this.dataType == MessageDataType.Bytes) || (this.dataType == MessageDataType.Hashtable))
          {
            if (this.dataType == MessageDataType.Hashtable)
            using (MemoryStream input = new MemoryStream(buffer, i, dataLength - i))
            {
              BinaryFormatter formatter = new BinaryFormatter();
              formatter.Binder = new MessageBinder();
              // The cast with "as" yields null when the root object is an allowed type other than
              // Hashtable, such as a bare string.
              this.data = formatter.Deserialize(input) as Hashtable;
            }
            else if (this.dataType == MessageDataType.Bytes)
            {
              this.dataBuffer = new byte[dataLength - i];
              Array.Copy(buffer, i, this.dataBuffer, 0, (dataLength - i));
            }
          }
          else if (this.dataType == MessageDataType.TypeProc)
          {
            // comptible with old messages
            this.dataType = MessageDataType.Hashtable;
            this.data = new Hashtable();
            this.data["Message"] = BitConverter.ToInt32(buffer, i);
            int pNo = 0;
            const string pName = "Param";
            i += sizeof(int);
            // For example, the ints 0, 5, 4, 7 (TypeProc, message 5, Integer, 7) produce Message =
            // 5 and Param1 = 7, and i ends at 16.
            while (i < dataLength)
            {
              // A code with no case below (Bytes, Hashtable, Array, TypeProc) moves i past its own
              // 4 bytes only, but still uses up a parameter number.
              MessageDataType dt = (MessageDataType)BitConverter.ToInt32(buffer, i);
              pNo++;
              i += sizeof(int);

              switch (dt)
              {
                case MessageDataType.String:
                  int length = BitConverter.ToInt32(buffer, i);
                  i += sizeof(int);
                  // For ASCII the length prefix counts bytes, and each byte becomes one character.
                  this.data[pName + pNo.ToString()] = Encoding.ASCII.GetString(buffer, i, length);
                  i += length;
                  break;
                case MessageDataType.StringUni:
                  length = BitConverter.ToInt32(buffer, i);
                  i += sizeof(int);
                  // For StringUni the prefix counts UTF-16 characters, so a prefix of 3 reads 6
                  // bytes.
                  this.data[pName + pNo.ToString()] = Encoding.Unicode.GetString(buffer, i, length * 2);
                  i += length * 2;
                  break;
                case MessageDataType.Long:
                  this.data[pName + pNo.ToString()] = BitConverter.ToInt64(buffer, i);
                  i += sizeof(long);
                  break;
                case MessageDataType.Integer:
                  this.data[pName + pNo.ToString()] = BitConverter.ToInt32(buffer, i);
                  i += sizeof(int);
                  break;
                case MessageDataType.Boolean:
                  this.data[pName + pNo.ToString()] = BitConverter.ToBoolean(buffer, i);
                  i += sizeof(bool);
                  break;
              }
            }
          }
        }
      }

      /// <summary>
      /// This constructor takes a payload with no type prefix, because the caller supplies the
      /// type. Only Hashtable is deserialized; every other type, TypeProc included, is copied as
      /// raw bytes.
      /// </summary>
      public IPCRequest(byte[] buffer, int dataLength, MessageDataType dataType)
      {
        if (buffer != null)
        {
          this.dataType = dataType;
          if (dataType == MessageDataType.Hashtable)
          {
            // The stream is bounded by dataLength, so Deserialize cannot read past the message.
            MemoryStream stream = new MemoryStream(buffer, 0, dataLength);
            try
            {
              BinaryFormatter formatter = new BinaryFormatter();
              formatter.Binder = new MessageBinder();
              this.data = formatter.Deserialize(stream) as Hashtable;
            }
            finally
            {
              stream.Dispose();
            }
          }
          else 
          {
            this.dataBuffer = new byte[dataLength];
            Array.Copy(buffer, 0, this.dataBuffer, 0, dataLength);
          }
        }
      }

      /// <summary>
      /// The finalizer reuses Dispose. The disposed flag makes a later explicit call do nothing
      /// more.
      /// </summary>
      ~IPCRequest()
      {
        this.Dispose();
      }

      public void Dispose()
      {
        if (!this.disposed)
        {
          disposed = true;
          // A table passed in by the caller is only dropped, never cleared.
          if ((this.data != null) && (this.clearData))
          {
            this.data.Clear();
            this.data = null;
          }
          this.dataBuffer = null;
        }
        // tell the GC that the Finalize process no longer needs
        // to be run for this object.
        GC.SuppressFinalize(this);
      }

      public MessageDataType DataType
      {
        get
        {
          return this.dataType;
        }
      }

      public Hashtable DataTable
      {
        get
        {
          return this.data;
        }
      }

      public byte[] DataBuffer
      {
        get
        {
          return this.dataBuffer;
        }
      }

      /// <summary>
      /// Produces the type code followed by the payload, which is the form the (byte[], int)
      /// constructor reads. No binder is involved when writing.
      /// </summary>
      public byte[] GetRequestData()
      {
        if (this.dataType == MessageDataType.Hashtable)
        {
          using (MemoryStream stream = new MemoryStream())
          {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, this.data);
            // Marshal.SizeOf(int) and sizeof(int) are both 4 here. The array is sized from
            // stream.Length rather than GetBuffer().Length, because the stream buffer can have
            // spare capacity.
            byte[] outData = new byte[stream.Length + Marshal.SizeOf(typeof(int))];
            Array.Copy(BitConverter.GetBytes((int)MessageDataType.Hashtable), outData, sizeof(int));
            Array.Copy(stream.GetBuffer(), 0, outData, sizeof(int), stream.Length);
            return outData;
          }
        }
        else
        {
          // A non-Hashtable request needs dataBuffer to be set; otherwise the Length access
          // throws.
          byte[] outData = new byte[this.dataBuffer.Length + sizeof(int)];
          Array.Copy(BitConverter.GetBytes((int)this.dataType), outData, sizeof(int));
          Array.Copy(this.dataBuffer, 0, outData, sizeof(int), this.dataBuffer.Length);

          return outData;
        }
      }
    }

    /// <summary>
    /// A reply carries its payload in either data (Hashtable) or dataBuffer. The stream field is
    /// where PrepareResponseData assembles the outgoing bytes, and it is disposed together with the
    /// response.
    /// </summary>
    public class IPCResponse : IDisposable
    {
      private bool disposed = false;
      private Hashtable data = null;
      private byte[] dataBuffer = null;
      private MemoryStream stream = null;
      private MessageDataType dataType;

      public static IPCResponse Empty()
      {
        return new IPCResponse();
      }

      /// <summary>
      /// Bytes with no buffer. PrepareResponseData then takes its fallback and returns only the
      /// one-byte type code.
      /// </summary>
      private IPCResponse()
      {
        this.stream = new MemoryStream();
        this.dataType = MessageDataType.Bytes;
      }

      /// <summary>
      /// Creates no stream when capacity is 0 or less. PrepareResponseData then skips straight to
      /// the one-byte fallback.
      /// </summary>
      public IPCResponse(int capacity)
      {
        if (capacity > 0)
          this.stream = new MemoryStream(capacity);
        this.dataType = MessageDataType.TypeProc;
      }

      public IPCResponse(Hashtable data)
      {
        this.data = data;
        this.dataType = MessageDataType.Hashtable;
        this.stream = new MemoryStream();
      }

      public IPCResponse(byte[] data)
      {
        this.dataBuffer = data;
        this.dataType = MessageDataType.Bytes;
        this.stream = new MemoryStream();
      }

      /// <summary>
      /// Scalars become a bare payload, and PrepareResponseData adds the type code later. An object
      /// array becomes a run of values that each carry their own code. For example, new object[] {
      /// 7, true } gives the ints 4 and 7 followed by 5 and a byte 1, which is 13 bytes.
      /// </summary>
      public IPCResponse(object data)
      {
        byte[] outData = null;
        if (data is long)
        {
          this.dataType = MessageDataType.Long;
          outData = new byte[sizeof(long)];
          Array.Copy(BitConverter.GetBytes((long)data), 0, outData, 0, sizeof(long));
        }
        else if (data is int)
        {
          this.dataType = MessageDataType.Integer;
          outData = new byte[sizeof(int)];
          Array.Copy(BitConverter.GetBytes((int)data), 0, outData, 0, sizeof(int));
        }
        else if (data is bool)
        {
          this.dataType = MessageDataType.Boolean;
          outData = new byte[sizeof(bool)];
          Array.Copy(BitConverter.GetBytes((bool)data), 0, outData, 0, sizeof(bool));
        }
        else if (data is string)
        {
          string str = (string)data;
          this.dataType = MessageDataType.StringUni;
          // UTF-16 takes two bytes per char in the string's Length, so the 4-byte prefix stores
          // characters, not bytes.
          outData = new byte[sizeof(int) + str.Length*2];
          Array.Copy(BitConverter.GetBytes(str.Length), 0, outData, 0, sizeof(int));
          Array.Copy(System.Text.Encoding.Unicode.GetBytes(str), 0, outData, sizeof(int), str.Length*2);
        }
        else if (data is object[])
        {
          // The TypeProc type marks a buffer whose values already carry their own codes, so
          // PrepareResponseData writes no extra prefix.
          this.dataType = MessageDataType.TypeProc;
          int totalLength = 0;
          List<byte[]> buffList = new List<byte[]>();
          foreach (object param in (object[])data)
          {
            if (param is long)
            {
              outData = new byte[sizeof(int) + sizeof(long)];
              Array.Copy(BitConverter.GetBytes((int)MessageDataType.Long), outData, sizeof(int));
              Array.Copy(BitConverter.GetBytes((long)param), 0, outData, sizeof(int), sizeof(long));
            }
            else if (param is int)
            {
              outData = new byte[sizeof(int) + sizeof(int)];
              Array.Copy(BitConverter.GetBytes((int)MessageDataType.Integer), outData, sizeof(int));
              Array.Copy(BitConverter.GetBytes((int)param), 0, outData, sizeof(int), sizeof(int));
            }
            else if (param is bool)
            {
              outData = new byte[sizeof(int) + sizeof(bool)];
              Array.Copy(BitConverter.GetBytes((int)MessageDataType.Boolean), outData, sizeof(int));
              Array.Copy(BitConverter.GetBytes((bool)param), 0, outData, sizeof(int), sizeof(bool));
            }
            else if (param is string)
            {
              string lpString = (string)param;
              outData = new byte[sizeof(int) + sizeof(int) + lpString.Length*2];

              Array.Copy(BitConverter.GetBytes((int)MessageDataType.StringUni), outData, sizeof(int));
              Array.Copy(BitConverter.GetBytes(lpString.Length), 0, outData, sizeof(int), sizeof(int));

              Array.Copy(Encoding.Unicode.GetBytes(lpString), 0, outData, 2 * sizeof(int), lpString.Length*2);
            }
            else
              throw new ArgumentException("Unsupported response type.");

            buffList.Add(outData);
            totalLength += outData.Length;
          }

          // An empty array leaves outData null, so dataBuffer stays null.
          if (totalLength > 0)
          {
            int index = 0;
            outData = new byte[totalLength];
            foreach(byte[] buff in buffList)
            {
              Array.Copy(buff, 0, outData, index, buff.Length);
              index += buff.Length;
            }
          }
        }
        else
          throw new ArgumentException("Unsupported response type.");

        // Every branch that reaches this line has set outData. Branches with an unsupported type
        // have already thrown.
        this.dataBuffer = outData;
        this.stream = new MemoryStream();
      }

      ~IPCResponse()
      {
        this.Dispose();
      }

      public void Dispose()
      {
        if (!this.disposed)
        {
          this.disposed = true;
          if (this.data != null)
          {
            this.data.Clear();
            this.data = null;
          }
          if (this.stream != null)
          {
            // Disposing the response also disposes InternalStream, so the stream is unusable
            // afterwards.
            this.stream.Dispose();
            this.stream = null;
          }
          this.dataBuffer = null;
        }
        // tell the GC that the Finalize process no longer needs
        // to be run for this object.
        GC.SuppressFinalize(this);
      }

        public MemoryStream InternalStream
        {
            get
            {
                return this.stream;
            }
        }

        public Hashtable DataTable
        {
            get
            {
                return this.data;
            }
        }

        public byte[] DataBuffer
        {
            get
            {
                return this.dataBuffer;
            }
        }

        public MessageDataType DataType
        {
            get
            {
                return this.dataType;
            }
        }

        /// <summary>
        /// Decodes the payload according to dataType. Returns null when the payload is missing or
        /// the type has no branch, which includes TypeProc.
        /// </summary>
        public object Value
        {
            get
            {
                if (DataType == MessageDataType.Hashtable)
                {
                    if (DataTable != null)
                        return ((Hashtable)DataTable.Clone());
                }
                else if (DataType == MessageDataType.Bytes)
                {
                    if (DataBuffer != null)
                        return ((byte[])DataBuffer.Clone());
                }
                else if (DataType == MessageDataType.Boolean)
                {
                    if (DataBuffer != null)
                        return BitConverter.ToBoolean(DataBuffer, 0);
                }
                else if (DataType == MessageDataType.Integer)
                {
                    if (DataBuffer != null)
                        return BitConverter.ToInt32(DataBuffer, 0);
                }
                else if (DataType == MessageDataType.Long)
                {
                    if (DataBuffer != null)
                        return BitConverter.ToInt64(DataBuffer, 0);
                }
                else if (DataType == MessageDataType.String)
                {
                    if (DataBuffer != null)
                        return Encoding.ASCII.GetString(DataBuffer);
                }
                else if (DataType == MessageDataType.StringUni)
                {
                    if (DataBuffer != null)
                        return Encoding.Unicode.GetString(DataBuffer, sizeof(int), DataBuffer.Length - sizeof(int));
                }
                else if (DataType == MessageDataType.Array)
                {
                    // The Array buffer is a run of values, each a 4-byte code, an optional 4-byte
                    // length, then the value. Bytes and String lengths count bytes, and StringUni
                    // lengths count characters.
                    if (this.DataBuffer != null)
                    {
                        MessageDataType valType;
                        List<object> data = new List<object>();
                        int index = 0;
                        while (index < this.DataBuffer.Length)
                        {
                            valType = (MessageDataType)BitConverter.ToInt32(this.DataBuffer, index);
                            switch (valType)
                            {
                                case MessageDataType.Boolean:
                                    data.Add(BitConverter.ToBoolean(this.DataBuffer, index + sizeof(int)));
                                    index += sizeof(int) + sizeof(bool);
                                    break;
                                case MessageDataType.Bytes:
                                    int bytesLen = BitConverter.ToInt32(this.DataBuffer, index + sizeof(int));
                                    byte[] bytesData = new byte[bytesLen];
                                    Array.Copy(this.DataBuffer, index + sizeof(int) + sizeof(int), bytesData, 0, bytesLen);
                                    data.Add(bytesData);
                                    index += sizeof(int) + sizeof(int) + bytesLen;
                                    break;
                                case MessageDataType.Integer:
                                    data.Add(BitConverter.ToInt32(this.DataBuffer, index + sizeof(int)));
                                    index += sizeof(int) + sizeof(int);
                                    break;
                                case MessageDataType.Long:
                                    data.Add(BitConverter.ToInt64(this.DataBuffer, index + sizeof(int)));
                                    index += sizeof(int) + sizeof(long);
                                    break;
                                case MessageDataType.String:
                                    int strLen = BitConverter.ToInt32(this.DataBuffer, index + sizeof(int));
                                    byte[] buff = new byte[strLen];
                                    Array.Copy(this.DataBuffer, index + sizeof(int) + sizeof(int), buff, 0, strLen);
                                    data.Add(Encoding.ASCII.GetString(buff));
                                    index += sizeof(int) + sizeof(int) + strLen;
                                    break;
                                case MessageDataType.StringUni:
                                    int uniStringLen = BitConverter.ToInt32(this.DataBuffer, index + sizeof(int))*2;
                                    byte[] uniBuff = new byte[uniStringLen];
                                    Array.Copy(this.DataBuffer, index + sizeof(int) + sizeof(int), uniBuff, 0, uniStringLen);
                                    data.Add(Encoding.Unicode.GetString(uniBuff));
                                    index += sizeof(int) + sizeof(int) + uniStringLen;
                                    break;
                                default:
                                    // An unknown code ends parsing, and the values read so far are
                                    // still returned.
                                    index = this.DataBuffer.Length;
                                    break;
                            }
                        }
                        return data.ToArray();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Writes into the response's own stream and returns a copy. The stream is never rewound,
        /// so a second call returns the first result followed by the same bytes again.
        /// </summary>
        public byte[] PrepareResponseData()
        {
            if (this.stream != null)
            {
                if (this.dataType == MessageDataType.Hashtable)
                {
                    if (this.data != null)
                    {
                        using (MemoryStream myStream = new MemoryStream())
                        {
                            BinaryFormatter myFormatter = new BinaryFormatter();
                            myFormatter.Serialize(myStream, this.data);

                            // The type code comes first, then the serialized table, which is the
                            // layout SetResponseData reads.
                            this.stream.Write(BitConverter.GetBytes((int)MessageDataType.Hashtable), 0, sizeof(int));
                            myStream.WriteTo(this.stream);

                            return this.stream.ToArray();
                        }
                    }
                }
                else if (this.dataBuffer != null)
                {
                    // TypeProc buffers already begin with the first value's own code. A scalar
                    // gets its code here, so an int 7 goes out as the ints 4 and 7.
                    if (this.dataType != MessageDataType.TypeProc)
                        this.stream.Write(BitConverter.GetBytes((int)this.dataType), 0, sizeof(int));

                    this.stream.Write(this.dataBuffer, 0, this.dataBuffer.Length);
                    return this.stream.ToArray();
                }
            }
            // The fallback sends only the low byte of the type code, not the 4-byte form the other
            // branches write.
            return new byte[] {(byte)this.dataType};
        }

        /// <summary>
        /// Reads a reply built by PrepareResponseData. The return value is the payload length for
        /// Hashtable, Bytes and single values, and 0 for multi-value or empty input.
        /// </summary>
        public int SetResponseData(byte[] receivedData)
        {
            MessageDataType valType;
            // TypeProc stays in place only for empty input, and Value then returns null.
            this.dataType = MessageDataType.TypeProc;
            if (receivedData.Length > 0)
            {
                valType = (MessageDataType)BitConverter.ToInt32(receivedData, 0);
                if (valType == MessageDataType.Hashtable)
                {
                    this.dataType = MessageDataType.Hashtable;
                    using (MemoryStream ms = new MemoryStream(receivedData, sizeof(int), receivedData.Length - sizeof(int)))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new MessageBinder();
                        this.data = formatter.Deserialize(ms) as Hashtable;
                        // ms.Length is the payload length, that is, the input length minus the
                        // 4-byte code.
                        return (int)ms.Length;
                    }
                }
                else if (valType == MessageDataType.Bytes)
                {
                    this.dataType = valType;
                    this.dataBuffer = new byte[receivedData.Length - sizeof(int)];
                    Array.Copy(receivedData, sizeof(int), this.dataBuffer, 0, this.dataBuffer.Length);
                    return this.dataBuffer.Length;
                }
                else
                {
                    // Counts the values by walking the buffer from offset 0, using the same layout
                    // that Value's Array branch reads.
                    int dataCnt = 0;
                    for (int i = 0; i < receivedData.Length; )
                    {
                        switch ((MessageDataType)BitConverter.ToInt32(receivedData, i))
                        {
                            case MessageDataType.Boolean:
                                dataCnt++;
                                i += sizeof (int) + sizeof (bool);
                                break;
                            case MessageDataType.Bytes:
                                dataCnt++;
    	                        i += sizeof (int) + sizeof (int) + BitConverter.ToInt32(receivedData, i + sizeof(int));
                                break;
                            case MessageDataType.Integer:
                                dataCnt++;
    	                        i += sizeof (int) + sizeof (int);
                                break;
                            case MessageDataType.Long:
                                dataCnt++;
    	                        i += sizeof (int) + sizeof (long);
                                break;
                            case MessageDataType.String:
                                dataCnt++;
		                        i += sizeof(int) + sizeof(int) + BitConverter.ToInt32(receivedData, i + sizeof(int));
                                break;
                            case MessageDataType.StringUni:
                                dataCnt++;
		                        i += sizeof(int) + sizeof(int) + (BitConverter.ToInt32(receivedData, i + sizeof(int))*2);
                                break;
                            default:
                                // An unknown code stops the count. When it is the first code, the
                                // count is 0 and the buffer is treated as an array that decodes to
                                // no values.
                                i = receivedData.Length;
                                break;
                        }
                    }
                    // One value is unpacked into a scalar. For example, the ints 4 and 7 give
                    // dataType Integer and a 4-byte buffer. A one-element object array therefore
                    // comes back as a scalar.
                    if (dataCnt == 1) // single param
                    {
                        this.dataType = valType;
                        this.dataBuffer = new byte[receivedData.Length - sizeof(int)];
                        Array.Copy(receivedData, sizeof(int), this.dataBuffer, 0, this.dataBuffer.Length);
                        return this.dataBuffer.Length;
                    }
                    // Two or more values keep the whole buffer, including its leading code, for
                    // Value to split.
                    this.dataType = MessageDataType.Array;

                    this.dataBuffer = receivedData;
                }
            }
            return 0;
        }
    }
  }
}
