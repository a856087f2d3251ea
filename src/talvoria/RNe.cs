using talvoria;
namespace talvoria
{
    /// <summary>
    /// OpenPGP 公钥子包
    /// </summary>
    internal sealed class RNe : RNO
    {
        public RNe()
        {
            this.U(14);
        }
    }
}
