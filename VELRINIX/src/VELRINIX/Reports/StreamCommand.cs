/*
 * Carries report bytes as a serializable command: the constructor copies a stream into mBuffer,
 * and each Stream read wraps that buffer in a new MemoryStream.
 */
using System.IO;
using Newtonsoft.Json;

namespace VELRINIX.Reports
{
	internal class StreamCommand : Command
	{
        [JsonProperty]
        protected byte[] mBuffer;

        public StreamCommand() { }
        public StreamCommand(Stream inStream)
        { 
            mBuffer = new byte[inStream.Length];
            inStream.Read(mBuffer, 0, (int)inStream.Length);
        }

        public Stream Stream { get { return new MemoryStream(mBuffer); } }
    }
}
