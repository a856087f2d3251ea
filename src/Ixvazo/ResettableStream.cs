namespace Ixvazo
{
    internal sealed class ResettableStream : ByteStream2
    {
        public ResettableStream()
        { }

        public ResettableStream(int capacity): base(capacity)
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
    }
}
