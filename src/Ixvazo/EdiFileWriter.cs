/*
 * Constructs a MimeDocument2 from empty data, a byte array, a ByteStream2 or a path, passing the
 * standard and file name to the base; a missing file name becomes "edi.dat".
 */
namespace Ixvazo
{
    internal sealed class EdiFileWriter : MimeDocument2
    {
        /// <summary>
        /// With no arguments, the data is an empty string and the standard is X12.
        /// </summary>
        public EdiFileWriter() : base("", "X12", "edi.dat") { }

        public EdiFileWriter(byte[] data, string standard) : base(data, standard, "edi.dat") { }
        public EdiFileWriter(byte[] data, string standard, string fileName) : base(data, standard, fileName) { }

        public EdiFileWriter(ByteStream2 stream, string standard) : base(stream, standard, "edi.dat") { }
        public EdiFileWriter(ByteStream2 stream, string standard, string fileName) : base(stream, standard, fileName) { }

        public EdiFileWriter(string path, string standard) : base(path, standard, "edi.dat") { }
        public EdiFileWriter(string path, string standard, string fileName) : base(path, standard, fileName) { }
    }
}
