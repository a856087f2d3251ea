using System;

namespace Ixvazo
{
    /// <summary>
    /// Strips the armour lines from CMS data framed in PEM. Feed exposes the body through the
    /// output buffer fields, and no Base64 decoding is done here.
    /// </summary>
    internal sealed class PemBlockReader
    {
        private bool inBody;
        private byte[] outputBuffer;
        private int outputOffset;
        private int outputLength;
        public byte[] GetOutputBuffer()
        {
            return outputBuffer;
        }
        public int GetOutputOffset() { return outputOffset; }
        public int GetOutputLength() { return outputLength; }
        public bool IsInBody() { return inBody; }
        /// <summary>
        /// Fails if the body was entered but the end marker was never collected. If only a partial
        /// begin marker was buffered, those bytes are returned as ordinary content.
        /// </summary>
        public byte[] TakeDecodedBlock()
        {
            if (inBody && !ByteBuffer2.AreEqual(buffer.ToByteArray(), EndMarker))
            {
                throw new PgpException(10000, "Invalid PEM data.");
            }

            if (lookingForHeader && !inBody && buffer.GetLength() > 0)
            {
                byte[] pending = buffer.ToByteArray();
                buffer.Clear();
                lookingForHeader = inBody = false;
                return pending;
            }

            return null;
        }
        public bool Feed(byte[] data, int offset, int count)
        {
            bool hasOutput = false;

            if (lookingForHeader)
            {

                // Collects bytes until a buffer the size of the marker can be compared, even when
                // the marker is split across chunks.
                int take = BeginMarker.Length - buffer.GetLength();
                if (count < take) { take = count; }
                buffer.Append(data, offset, offset + take);
                if (ByteBuffer2.StartsWith(BeginMarker, buffer.ToByteArray()))
                {
                    //Found a match
                    if (buffer.GetLength() == BeginMarker.Length)
                    {
                        //We found the PEM header
                        inBody = true;
                        lookingForHeader = false;
                        buffer.Clear();
                        offset += take;
                        count -= take;
                        outputBuffer = data;
                        outputOffset = offset;
                        outputLength = count;
                        hasOutput = true;
                    }
                    else
                    {
                        //found a partial but not sufficient match.  continue matching.
                        outputBuffer = SecurityProvider.EmptyBytes2;
                        outputOffset = outputLength = 0;
                        return true;
                    }
                }
                else
                {
                    //did not find a match.  no longer looking for PEM header
                    lookingForHeader = false;
                    // A mismatch inside this chunk alone yields no output. A mismatch after
                    // earlier buffering outputs the buffered bytes together with the rest of the
                    // chunk.
                    if (take == buffer.GetLength())
                    {
                        //there was no more data for us to look through
                        hasOutput = false;
                    }
                    else
                    {
                        //there was more data for us to continue looking
                        buffer.Append(data, offset + take, offset + count);
                        outputBuffer = buffer.ToByteArray();
                        outputOffset = 0;
                        outputLength = (outputBuffer.Length);
                        hasOutput = true;
                    }
                }
                buffer.Clear();
            }
            if (inBody)
            {
                // Bytes already buffered mean a footer has started, so everything that follows is
                // treated as footer and produces no output.
                if (buffer.GetLength() > 0)
                {
                    //we definitely have a footer.  look for the last n-chars to make sure
                    buffer.Append(data, offset, (offset + count));
                    if (buffer.GetLength() > EndMarker.Length)
                    {
                        //we may have had a partial footer formed with spaces or something, so
                        //we need to strip them from the footer and verify it.
                        byte[] trailing = buffer.SliceFrom(EndMarker.Length);
                        for (int index = 0; index < trailing.Length; index++)
                        {
                            if (trailing[index] != ' ' && trailing[index] != '\t' && trailing[index] != '\r' && trailing[index] != '\n')
                            {
                                throw new PgpException(10000, "Invalid PEM data.");
                            }
                        }
                        buffer.RemoveLast(EndMarker.Length);
                    }
                    outputBuffer = SecurityProvider.EmptyBytes2;
                    outputOffset = 0;
                    outputLength = 0;
                    return true;
                }

                //look for a '-' at start of footer and the end of input;  we don't want to return data until
                //we're pretty sure we hit the footer.
                for (int position = Math.Max(offset, (offset + count) - EndMarker.Length - 8); position < (offset + count); position++)
                {
                    if (data[position] == '-')
                    {
                        buffer.Append(data, position, offset + count);
                        if (buffer.GetLength() > EndMarker.Length)
                        {
                            //we may have had a partial footer formed with spaces or something, so
                            //we need to strip them from the footer and verify it.
                            byte[] trailing = buffer.SliceFrom(EndMarker.Length);
                            for (int index = 0; index < trailing.Length; index++)
                            {
                                if (trailing[index] != ' ' && trailing[index] != '\t' && trailing[index] != '\r' && trailing[index] != '\n')
                                {
                                    throw new PgpException(10000, "Invalid PEM data.");
                                }
                            }
                            buffer.RemoveLast(EndMarker.Length);
                        }
                        outputBuffer = data;
                        outputOffset = offset;
                        outputLength = position - offset;
                        return true;
                    }
                }


            }

            return hasOutput;
        }
        private bool lookingForHeader = true;
        private ByteBuffer2 buffer = new ByteBuffer2();
        public static byte[] BeginMarker = StringHelper.FromHexString("-----BEGIN CMS-----");
        public static byte[] EndMarker = StringHelper.FromHexString("-----END CMS-----");
    }
}
