/*
 * Base element of a small BER reader and writer. Decoding is incremental: DecodeFrom parses the
 * header and then the content. Either step can return early when the buffer is too short, and the
 * state it leaves (headerParsed, complete, the lengths) lets a later call continue. OnDecoded runs
 * once the element is complete. Encoding runs WriteTo on a fresh BerCodec; subclasses set
 * expectedTag in their constructors and override WriteTo, DecodeContent or OnDecoded.
 */
namespace Ixvazo
{
    internal class Asn1Sequence
    {
        public const int TypeMismatchErrorCode = 222;
        /// <summary>
        /// Bytes used by the tag and length; added to contentLength it gives the full size, which
        /// Asn1Constructed uses to advance.
        /// </summary>
        internal int headerLength;
        internal int tag;
        internal int contentLength;
        internal bool indefinite;
        internal bool headerParsed;
        internal bool complete;
        /// <summary>
        /// Running count of content bytes an indefinite element has consumed over successive calls.
        /// </summary>
        private int indefiniteLength;
        public void SetExpectedTag(int value)
        {
            expectedTag = value;
        }
        public void SetCheckTag(bool value)
        {
            checkTag = value;
        }
        public void SetIncludeHeader(bool value)
        {
            includeHeader = value;
        }
        public bool IsIncludeHeader()
        {
            return includeHeader;
        }
        public virtual void WriteTo(BerCodec codec)
        {
            codec.WriteTaggedBytes(content, expectedTag);
        }
        public void DecodeComplete(byte[] data)
        {
            // Decodes the whole buffer from offset 0; a buffer that ends early raises 447 rather
            // than leaving a partial element.
            DecodeFrom(data, 0);
            if (!complete)
            {
                throw new PgpException(447, "No more data.");
            }
        }
        public virtual int DecodeFrom(byte[] data, int offset)
        {
            if (complete)
            {
                return offset;
            }
            if (!headerParsed)
            {
                offset = DecodeHeader(data, offset);
                // The buffer was too short for the header or its length bytes, so return and let a
                // later call try again.
                if (!headerParsed)
                {
                    return offset;
                }
                // A definite zero-length element completes here, before the tag check, and
                // OnDecoded does not run for it.
                if (!indefinite && contentLength == 0)
                {
                    complete = true;
                    return offset;
                }
                if (checkTag)
                {
                    CheckTag();
                }
            }
            int start = offset;
            offset = DecodeContent(data, offset);
            if (indefinite)
            {
                // An indefinite element counts the bytes its content used, end-of-contents included.
                indefiniteLength += offset - start;
                if (complete)
                {
                    // Setting headerLength to 2 and contentLength to the counted bytes lets
                    // Asn1Constructed add this element's size the same way it does for a definite
                    // element.
                    headerLength = 2;
                    contentLength = indefiniteLength;
                }
            }
            if (complete)
            {
                this.OnDecoded();
            }
            return offset;
        }
        protected internal virtual int DecodeContent(byte[] data, int offset)
        {
            // Indefinite content raises 702 in this base; Asn1Constructed overrides this method to
            // decode children.
            if (indefinite)
            {
                throw new PgpException(702, "Not implemented.");
            }
            // Content is copied only when all of it is present; otherwise the offset comes back
            // unchanged and complete stays false.
            if (headerParsed && contentLength >= 0 && contentLength <= data.Length - offset)
            {
                content = StringHelper.CopyRange(data, offset, contentLength);
                offset += contentLength;
                complete = true;
            }
            else
            {
                return offset;
            }
            offset = SkipEndOfContents(data, offset);
            return offset;
        }
        protected internal virtual void OnDecoded()
        {
        }
        public int DecodeHeader(byte[] data, int offset)
        {
            // With fewer than two bytes, nothing is consumed and headerParsed stays false.
            if (data.Length - offset < 2)
            {
                return offset;
            }
            tag = ReadByte(data, offset++);
            int length = 1;
            // High-tag-number form, with all five low bits set, is rejected.
            if ((tag & 31) == 31)
            {
                throw new PgpException(305, "Unsupported version.");
            }
            int lengthByte = ReadByte(data, offset++);
            length++;
            // A tag and length byte that are both zero apart from bit 0x20, such as the 00 00
            // end-of-contents pair, mark the element complete without parsing a header.
            complete = (tag & ~32) == 0 && (lengthByte & ~32) == 0;
            if (complete)
            {
                return offset;
            }
            // Long form: the low seven bits give the number of length bytes that follow, and zero
            // means indefinite length.
            if ((lengthByte & 128) > 0)
            {
                lengthByte = (byte)(lengthByte & ~128);
                indefinite = lengthByte == 0;
                if (indefinite)
                {
                    headerParsed = true;
                    headerLength = length;
                    return offset;
                }
                // More than four length bytes cannot fit an int.
                if (lengthByte > 4)
                {
                    throw new PgpException(446, "Error decoding.");
                }
                contentLength = 0;
                if (offset + lengthByte > data.Length)
                {
                    // Not all length bytes are present yet, so rewind to the tag and let a later
                    // call read the whole header again.
                    return offset - 2;
                }
                for (int i = 0; i < lengthByte; i++)
                {
                    // Big-endian: 82 01 00 gives contentLength 256 and headerLength 4.
                    contentLength = contentLength << 8 | ReadByte(data, offset++);
                    length++;
                }
                // Four length bytes with the top bit set overflow to a negative int.
                if (contentLength < 0)
                {
                    throw new PgpException(446, "Error decoding.");
                }
            }
            else
            {
                // Short form: the byte itself is the length, 0 to 127.
                contentLength = lengthByte;
            }
            headerParsed = true;
            headerLength = length;
            return offset;
        }
        protected internal int ReadByte(byte[] data, int offset)
        {
            return data[offset] & 255;
        }
        public byte[] GetEncoded()
        {
            return this.Encode().Bytes;
        }

        public byte[] D()
        {
            return GetEncoded();
        }

        public void X(byte[] data)
        {
            DecodeComplete(data);
        }
        public EncodedPart Encode()
        {
            BerCodec codec = new BerCodec();
            this.WriteTo(codec);
            return codec.EncodeToPart();
        }
        protected internal void CheckTag()
        {
            // Bit 0x20 (the constructed bit) is ignored, so an expected tag of 16 also matches 48.
            if ((tag & ~32) != (expectedTag & ~32))
            {
                throw new PgpException(222, "ASN type mismatch. Expected: " + expectedTag.ToString() + " Found: " + tag.ToString());
            }
        }
        public void AdoptTag()
        {
            expectedTag = tag;
        }
        public int SkipEndOfContents(byte[] data, int offset)
        {
            if (indefinite)
            {
                // With fewer than two bytes left, it returns without marking the element complete.
                if (offset + 1 >= data.Length)
                {
                    return offset;
                }
                // An indefinite element must end in 00 00, which is consumed; any other pair
                // raises 446.
                if (ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0)
                {
                    offset += 2;
                }
                else
                {
                    throw new PgpException(446, "Error decoding.");
                }
            }
            complete = true;
            return offset;
        }
        /// <summary>
        /// Tag used by CheckTag and WriteTo; it stays 5 unless a subclass constructor sets another.
        /// </summary>
        internal int expectedTag = 5;
        internal byte[] content = new byte[0];
        internal bool checkTag = true;
        internal bool includeHeader = true;
    }
}
