/*
 * Sealed entry type whose four constructors pass their arguments straight to the matching
 * TarEntry2 constructors, adding nothing else.
 */
namespace Ixvazo
{
    internal sealed class TarEntry : TarEntry2
    {
        public TarEntry() : base()
        {

        }

        public TarEntry(string c) : base(c)
        {

        }

        public TarEntry(string c, string d) : base(c, d)
        {

        }

        public TarEntry(string c, ByteStream2 d) : base(c, d)
        {

        }


    }
}
