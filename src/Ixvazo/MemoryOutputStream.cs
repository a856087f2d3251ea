namespace Ixvazo
{
    internal sealed class MemoryOutputStream : ByteStream2
    {
        public MemoryOutputStream()
        { }

        public MemoryOutputStream(int capacity): base(capacity)
        { }

        public long GetLength()
        {
            return stream.Length;
        }
        
        public byte[] ToArray3()
        {
            return this.ToArray2();
        }

        /// <summary>
        /// Position is reset before SetLength so the stream truncates to an empty, writable state.
        /// </summary>
        public void Clear()
        {
            stream.Position = 0L;
            stream.SetLength(0L);
        }

        public long a()
        {
            return GetLength();
        }

        public long Size()
        {
            return GetLength();
        }

        public byte[] X()
        {
            return ToArray3();
        }

        public byte[] ToByteArray()
        {
            return ToArray3();
        }

        public byte[] GetBytes()
        {
            return ToArray3();
        }

        public byte[] ToArray()
        {
            return ToArray3();
        }

        public void S()
        {
            Clear();
        }
    }
}
