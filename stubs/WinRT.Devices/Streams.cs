// Stand-in for Windows.Storage.Streams: a Buffer is a byte array with a capacity and a filled length.
using System;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] Data;

        public Buffer(uint capacity)
        {
            Data = new byte[capacity];
        }

        public uint Capacity => (uint)Data.Length;

        /// <summary>
        /// Length takes any value here, even past Capacity, unlike Windows, which rejects a length
        /// larger than the capacity.
        /// </summary>
        public uint Length { get; set; }
    }

    public sealed class DataReader
    {
        private readonly Buffer m_buffer;
        private int m_position;

        private DataReader(Buffer buffer)
        {
            m_buffer = buffer;
        }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader((Buffer)buffer);

        public void ReadBytes(byte[] value)
        {
            if (m_position + value.Length > m_buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "The buffer holds fewer bytes than asked for.");
            }
            Array.Copy(m_buffer.Data, m_position, value, 0, value.Length);
            m_position += value.Length;
        }
    }

    public sealed class DataWriter
    {
        private readonly System.IO.MemoryStream m_stream = new System.IO.MemoryStream();

        public void WriteBytes(byte[] value) => m_stream.Write(value, 0, value.Length);

        public IBuffer DetachBuffer()
        {
            byte[] bytes = m_stream.ToArray();
            m_stream.SetLength(0);
            var buffer = new Buffer((uint)bytes.Length) { Length = (uint)bytes.Length };
            Array.Copy(bytes, buffer.Data, bytes.Length);
            return buffer;
        }
    }
}
