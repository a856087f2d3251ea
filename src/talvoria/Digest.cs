/*
 * An iGf subclass with no added members, used as DigestInfo's Digest field.
 */
namespace talvoria
{
    using aktb;

    internal sealed class Digest : iGf
    {
        public Digest()
        {
        }
    }
}
