namespace Ixvazo
{
    /// <summary>
    /// Read takes (array, int, int) and returns an int.
    /// </summary>
    internal interface IReadableStream
    {
        int Read(byte[] p0, int p1, int p2);
        long GetReadPosition();
        void Close();
        long GetReadLength();
        ByteStream2 OpenReadStream();
    }
}
