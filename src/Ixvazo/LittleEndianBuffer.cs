namespace Ixvazo
{
/// <summary>
/// Same buffer with multi-byte values in little-endian order, set through the CreateCodec override.
/// </summary>
internal sealed class LittleEndianBuffer : ByteBuffer4
{
    internal LittleEndianBuffer() : base()
    {
    }

    /**
 * Constructs a buffer with the contents of the data.
 * @param data byte array of data to construct the buffer from
 * @param offset the position in data to begin copying
 * @param length the number of bytes to copy from data
 */

    internal LittleEndianBuffer(byte[] data, int offset, int length) : this()
    {
        this.SetBytes(data, offset, length);
    }

    /**
 * Constructs a buffer with a reference to the data, not a copy.
 * The length of the buffer will be set to the length of the data.
 * @param data byte array of data to construct the buffer from
 */
    internal LittleEndianBuffer(byte[] data) : this(data, 0, data.Length)
    {
    }

    /**
 * Constructor allocates a byte array to store the buffer.
 * @param size the specified buffer size
 */
    internal LittleEndianBuffer(int size) : this(new byte[size])
    {
    }

    /// <summary>
    /// Called from the base constructor, so every constructor here ends up with the little-endian
    /// codec.
    /// </summary>
    protected internal override ByteOrderCodec CreateCodec()
    {
        return new LittleEndianCodec();
    }
}
}
