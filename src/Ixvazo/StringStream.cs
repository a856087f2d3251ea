/*
 * A ByteStream2 that turns its collected bytes into text using the default encoding.
 */
namespace Ixvazo
{
    internal sealed class StringStream : ByteStream2
    {
        internal StringStream()
        { }

        public override string ToString()
        {
            byte[] buffer = ToArray2();
            return TextCodec.GetDefaultEncoding().GetString(buffer, 0, buffer.Length);
        }
    }
}
