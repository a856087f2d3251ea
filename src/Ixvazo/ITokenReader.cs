namespace Ixvazo
{
    /// <summary>
    /// Returns a bool.
    /// </summary>
    internal interface ITokenReader
    {
        bool ReadToken(FilePath p0, string p1);
    }
}
