/*
 * Subclass of iBA that only forwards its constructor arguments. Each source form, whether a byte
 * array, an RCD or a string, is paired with a standard name and a file name, and "edi.dat" is
 * passed when no file name is given. The parameterless form passes an empty source string and
 * "X12".
 */
namespace talvoria
{
    internal sealed class iCU : iBA
    {
        public iCU()
            : base("", "X12", "edi.dat")
        {
        }

        public iCU(byte[] source, string standard)
            : base(source, standard, "edi.dat")
        {
        }

        public iCU(byte[] source, string standard, string fileName)
            : base(source, standard, fileName)
        {
        }

        public iCU(RCD source, string standard)
            : base(source, standard, "edi.dat")
        {
        }

        public iCU(RCD source, string standard, string fileName)
            : base(source, standard, fileName)
        {
        }

        public iCU(string source, string standard)
            : base(source, standard, "edi.dat")
        {
        }

        public iCU(string source, string standard, string fileName)
            : base(source, standard, fileName)
        {
        }
    }
}
