namespace Ixvazo
{
    /// <summary>
    /// Key sink with two members.
    /// </summary>
    internal interface IKeyWriter
    {
        void WriteKeyCode(int p0, string p1);
        void WriteKeyBytes(string p0, byte[] p1);
    }
}
