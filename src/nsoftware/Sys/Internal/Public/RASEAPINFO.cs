/*
 * Gives the byte layout of the native RASEAPINFO: a 4-byte size at offset 0, then a pointer,
 * making structSize 4 plus PTR_SIZE.
 */
namespace nsoftware.Sys.Internal.Public
{
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class RASEAPINFO : RasBase
  {
    protected override int Size
    {
      get {return structSize;}
    }

    const int none = 0;

    internal static int posSizeofEapInfo = none;
    internal static int posPBEapInfo = posSizeofEapInfo + 4;

    internal static int structSize = posPBEapInfo + PTR_SIZE;
    
    public RASEAPINFO() : base() { }
  }

}  // namespace
