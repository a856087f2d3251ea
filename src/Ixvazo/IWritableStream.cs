namespace Ixvazo
{
    /// <summary>
    /// Write side; it also declares GetReadLength and GetReadPosition.
    /// </summary>
    internal interface IWritableStream
    {
        void Write(byte[] p0, int p1, int p2);
        void Close();
        long GetReadLength();
        void SetWriteLength(long p0);
        ByteStream2 OpenWriteStream();
        int ReadWriteCode();
        long GetReadPosition();
        void Flush();
    }
}
