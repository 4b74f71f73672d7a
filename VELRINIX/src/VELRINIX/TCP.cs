/*
 * Frames messages over a NetworkStream as UTF-8 text, each ended by a zero byte, or by a carriage
 * return for WriteLine and ReadLine. Objects go as two frames, the type's full name then its JSON,
 * and byte arrays and streams go as their JSON form, so each TCPWriter.Write overload pairs with
 * the TCPReader read method of the same shape. The reader keeps one growing byte buffer where
 * mBufferDataLength marks the end of received bytes and mBufferDataUsed the start of the next
 * unread frame; reads poll the stream and give up after 30 seconds without a complete frame.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using VELRINIX.DevSupport;
using VELRINIX;


namespace VELRINIX
{
    public class TCPReader
    {
        NetworkStream           mStream;
        byte[]                  mBuffer;
        int                     mBufferDataLength;
        int                     mBufferDataUsed;
        JsonSerializer          mSerializer;
        TcpClient               mClient;


        public TCPReader(NetworkStream inStream, TcpClient inClient)
        {
            mStream = inStream;
            mClient = inClient;
            mSerializer = JsonConverters.CreateSerializer();
        }

        /// <summary>
        /// Makes room for more input. When unread bytes remain they are copied to the start of a
        /// new array of inLength plus that count; e.g. length 1000 and used 900 give a 1124-byte
        /// array holding the 100 unread bytes with 1024 free. With nothing unread the counters
        /// reset and the old array is kept if it is at least inLength long.
        /// </summary>
        void CreateBuffer(int inLength = 1024)
        {
            int unconsumedBytes = mBufferDataLength - mBufferDataUsed;
            if (mBuffer != null && unconsumedBytes > 0)
            {
                byte[] newBuffer = new byte[inLength + unconsumedBytes];
                int src = mBufferDataUsed;
                int dest = 0;
                while (dest < unconsumedBytes)
                {
                    newBuffer[dest++] = mBuffer[src++];
                }
                mBuffer = newBuffer;
                mBufferDataLength = unconsumedBytes;
                mBufferDataUsed = 0;
            }
            else
            {
                if (mBuffer == null || inLength > mBuffer.Length)
                    mBuffer = new byte[inLength];
                mBufferDataLength = 0;
                mBufferDataUsed = 0;
            }
            return;
        }

        /// <summary>
        /// Drains whatever the stream has ready into the buffer without waiting for more; returns
        /// false only when nothing was ready. Space is topped up whenever fewer than 512 bytes are
        /// free, which may move unread data to offset 0.
        /// </summary>
        bool Buffer()
        {
            if (!mStream.DataAvailable)
                return false;

            while(mStream.DataAvailable)
            {
                // Determine the number of bytes we can read
                int available = mBuffer == null ? 0 : mBuffer.Length - mBufferDataLength;
                // If low on buffer space, increase
                if (available < 512)
                {
                    CreateBuffer(1024);
                    available = mBuffer.Length - mBufferDataLength;
                }
                // Read in data
                int bytesRead = mStream.Read(mBuffer, mBufferDataLength, available);
                mBufferDataLength += bytesRead;
            }
            return true;
        }

        /// <summary>
        /// Returns the decoded bytes in a MemoryStream rewound to position 0, ready for reading.
        /// </summary>
        public Stream ReadStream()
        {
            byte[] buffer = ReadByteArray();
            if (buffer == null)
                return null;
            MemoryStream s = new MemoryStream();
            s.Write(buffer, 0, buffer.Length);
            s.Position = 0;
            return s;
        }

        public byte[] ReadByteArray()
        {
            string s = ReadString();
            if (string.IsNullOrEmpty(s))
                return null;
            StringReader reader = new StringReader(s);
            return mSerializer.Deserialize(reader, typeof(byte[])) as byte[];
        }

        /// <summary>
        /// Reads the type-name frame, resolves it only in this class's assembly, then reads the
        /// JSON frame and converts it to that type; a blank name, unknown type or blank JSON gives
        /// null.
        /// </summary>
        public object ReadObject()
        {
            string typeName = ReadString();
            if (string.IsNullOrEmpty(typeName))
                return null;
            Type type = typeof(TCPReader).Assembly.GetType(typeName, false);
            if (type == null)
                return null;
            JObject  jobj = ReadJObject();
            if (jobj == null)
                return null;
            return  jobj.ToObject(type, mSerializer);
        }

        public JObject ReadJObject()
        {
            string s = ReadString();
            if (string.IsNullOrEmpty(s))
                return null;
            return JObject.Parse(s);
        }

        /// <summary>
        /// Reads up to the next zero or carriage-return byte and returns the text before it,
        /// consuming the terminator; a lone terminator yields "". Returns null when the client
        /// disconnects, 30 seconds pass from the call without a terminator, or an exception occurs.
        /// </summary>
        public string ReadLine()
        {
            try
            {
                DateTime            start = DateTime.Now;
                int                 start_index = mBufferDataUsed;
                int                 i = start_index;
                while (mClient.Connected)
                {
                    if (i >= mBufferDataLength)
                    {
                        if (!Buffer())
                        {
                            if ((DateTime.Now - start).TotalSeconds > 30)
                                return null;
                            System.Threading.Thread.Yield();
                        }
                        else
                            i = start_index = mBufferDataUsed;
                        continue;
                    }
                    byte    b = mBuffer[i++];
                    if (b == '\0' || b == '\r')
                    {
                        // cb counts the terminator, so the text is cb - 1 bytes; e.g. bytes 'o',
                        // 'k', '\0' at start_index give cb = 3 and "ok".
                        int cb = i - start_index;
                        if (cb == 1)
                        {
                            mBufferDataUsed += cb;
                            return "";
                        }

                        string  s = Encoding.UTF8.GetString(mBuffer, start_index, cb - 1);
                        mBufferDataUsed += cb;
                        return s;
                    }
                }
            }
            catch(Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Like ReadLine, but only a zero byte ends a frame, the connection is checked only when
        /// the buffer runs dry, and an idle wait sleeps one second when Yield finds no other thread
        /// to run. Exceptions are logged and return null.
        /// </summary>
        public string ReadString()
        {
            try
            {
                // The 30-second limit runs from the start of the call, not from the last data
                // received.
                DateTime        start = DateTime.Now;
                int             start_index = mBufferDataUsed;
                int             i = start_index;
                while (true)
                {
                    if (i >= mBufferDataLength)
                    {
                        if (!mClient.Connected)
                            return null;

                        if (!Buffer())
                        {
                            if ((DateTime.Now - start).TotalSeconds > 30)
                                return null;
                            if (!System.Threading.Thread.Yield())
                                System.Threading.Thread.Sleep(1000);
                        }
                        else
                            i = start_index = mBufferDataUsed;
                        continue;
                    }
                    byte b = mBuffer[i++];
                    if (b == '\0')
                    {
                        int cb = i - start_index;
                        string s = Encoding.UTF8.GetString(mBuffer, start_index, cb - 1);
                        mBufferDataUsed += cb;
                        return s;
                    }
                }
            }
            catch(Exception x)
            {
                VELRINIX.App.Logger.gLogger.Error(x, "TCPReader - ReadString");
            }
            return null;
        }
    }

    public class TCPWriter
    {
        NetworkStream           mStream;
        JsonSerializer          mSerializer;


        public TCPWriter(NetworkStream inStream)
        {
            mStream = inStream;
            mSerializer = JsonConverters.CreateSerializer();
        }

        /// <summary>
        /// Copies the stream from its current position with one Read of Length bytes and sends it
        /// as a byte-array frame.
        /// </summary>
        public void Write(Stream inStream)
        {
            byte[]  buffer = new byte[inStream.Length];
            inStream.Read(buffer, 0, (int)inStream.Length);
            Write(buffer);
        }

        public void Write(byte[] inBuffer)
        {
            StringWriter  writer = new StringWriter();
            mSerializer.Serialize(writer, inBuffer);
            string  serialized = writer.ToString();
            Write(serialized);
        }

        /// <summary>
        /// Sends the runtime type's full name first, which ReadObject needs to rebuild the object,
        /// then its JSON; Command.Send reaches this overload.
        /// </summary>
        public void Write(Object data)
        {
            Write(data.GetType().FullName);
            JObject jobj = JObject.FromObject(data, mSerializer);
            Write(jobj);
        }

        public void Write(JObject data)
        {
            string  serialized = data.ToString();
            Write(serialized);
        }

        /// <summary>
        /// Ends with a carriage return, a terminator ReadLine accepts, rather than the zero byte of
        /// Write(string).
        /// </summary>
        public void WriteLine(string line)
        {
            byte[]  buffer = Encoding.UTF8.GetBytes(line);
            mStream.Write(buffer, 0, buffer.Length);
            mStream.WriteByte((byte)'\r');
        }

        /// <summary>
        /// Every other Write overload except WriteLine ends here; the zero byte marks the end of
        /// the frame for ReadString. Write errors are caught and ignored.
        /// </summary>
        public void Write(string line)
        {
            try
            {
                byte[] buffer = Encoding.UTF8.GetBytes(line);
                mStream.Write(buffer, 0, buffer.Length);
                mStream.WriteByte(0);
            }
            catch
            {
            }
        }
    }
}
