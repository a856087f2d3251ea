/*
 * Turns a ContentInfo stream that may be PEM-armoured or Base64-encoded into decompressed bytes
 * for an IBlockWriter2. Decode strips PEM and Base64 from each piece. It then prefixes the piece
 * with bytes left over from the previous call and hands it to a ContentInfo parser that has this
 * object as its sink. Write collects the bytes it receives into a 64 KB buffer and runs them
 * through DeflateCodec once the buffer would overflow. Finish must come last: it drains leftover
 * PEM data and buffered bytes with the last flag set, checks that the ContentInfo is complete, and
 * closes the codec.
 */
using System;

namespace Ixvazo
{
    internal sealed class ContentDecoder : IBufferSink
    {
        private IBlockWriter2 writer;

        /// <summary>
        /// Bytes the ContentInfo parser has not consumed yet; they are prepended to the next Decode
        /// input.
        /// </summary>
        private byte[] pending = new byte[0];

        private ContentInfo contentInfo;

        private byte[] buffer = new byte[65536];

        private int bufferedLength;

        private DeflateCodec codec = new DeflateCodec();

        private Base64Decoder base64Decoder;

        private PemBlockReader pemReader = new PemBlockReader();

        /// <summary>
        /// Chooses whether decompressed output goes to ProcessSignedContent or to
        /// ProcessDecompressedData.
        /// </summary>
        private bool signedOutput;

        internal ContentDecoder(IBlockWriter2 output, string contentType, bool returnSignedContent)
        {
            writer = output;
            signedOutput = returnSignedContent;
            contentInfo = new ContentInfo(this);
            // The header is lower-cased with the invariant culture, so the check below ignores
            // case. Only the exact spelling with a single space after the colon turns on Base64
            // decoding here.
            contentType = contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (contentType.Contains("content-transfer-encoding: base64"))
            {
                base64Decoder = new Base64Decoder();
            }
        }

        public int Decode(byte[] data, int offset, int count)
        {
            try
            {
                // When the PEM reader takes the input, its output window replaces the caller's. An
                // empty window means nothing is ready yet, so 0 is returned.
                if (pemReader.Feed(data, offset, count))
                {
                    data = pemReader.GetOutputBuffer();
                    offset = pemReader.GetOutputOffset();
                    count = pemReader.GetOutputLength();
                    if (count == 0)
                    {
                        return 0;
                    }

                    if (base64Decoder == null && pemReader.IsInBody())
                    {
                        base64Decoder = new Base64Decoder();
                    }
                }

                if (base64Decoder != null)
                {
                    data = base64Decoder.Decode(data, offset, count);
                    offset = 0;
                    count = data.Length;
                }

                byte[] combined = new byte[pending.Length + count];
                SystemUtils.CopyElements(pending, 0, combined, 0, pending.Length);
                SystemUtils.CopyElements(data, offset, combined, pending.Length, count);
                // DecodeFrom returns how many bytes it consumed, and the rest is kept in pending.
                // Example: 5 pending bytes plus 100 new, with 90 consumed, leaves 15 pending.
                int result = contentInfo.DecodeFrom(combined, 0);
                pending = new byte[combined.Length - result];
                SystemUtils.CopyElements(combined, result, pending, 0, combined.Length - result);
                return result;
            }
            catch (Exception ex)
            {
                // Only code 447 keeps its own code. Every other failure, including PEM or Base64
                // errors, is reported as code 501.
                if (ex is PgpException && 447 == ((PgpException)ex).GetErrorCode())
                {
                    throw new DecodingException(ex, 447, "Missing data.");
                }

                throw new DecodingException(ex, ErrorCodes.ErrorCode501, "Decompression failed.");
            }
        }

        public void Write(byte[] array, int offset, int count)
        {
            // Bytes are held until adding count would pass 65536. The buffer and the new bytes are
            // then joined, decompressed together with last false, and the buffer is emptied.
            if (bufferedLength + count > buffer.Length)
            {
                byte[] combined = new byte[bufferedLength + count];
                SystemUtils.CopyElements(buffer, 0, combined, 0, bufferedLength);
                SystemUtils.CopyElements(array, offset, combined, bufferedLength, count);
                Decompress(combined, 0, combined.Length, false);
                bufferedLength = 0;
            }
            else
            {
                SystemUtils.CopyElements(array, offset, buffer, bufferedLength, count);
                bufferedLength += count;
            }
        }

        private void Decompress(byte[] array, int offset, int count, bool last)
        {
            codec.FeedDecompressor(array, offset, count);
            int read = 0;
            byte[] output = new byte[65536];
            // Drains the codec in 64 KB pieces until it returns 0 or less; every piece carries the
            // same last flag.
            while ((read = codec.ReadDecompressed(output, 0, output.Length)) > 0)
            {
                if (signedOutput)
                {
                    writer.ProcessSignedContent(output, 0, read, last);
                }
                else
                {
                    writer.ProcessDecompressedData(output, 0, read, last);
                }
            }
        }

        public void Finish()
        {
            byte[] block = pemReader.TakeDecodedBlock();
            if (block != null)
            {
                Decode(block, 0, block.Length);
            }

            if (bufferedLength > 0)
            {
                Decompress(buffer, 0, bufferedLength, last: true);
            }

            // Trailing ContentInfo bytes that never arrived surface here as code 447.
            if (!contentInfo.complete)
            {
                throw new DecodingException(447, "No more data.");
            }

            codec.CloseStreams();
        }
    }
}
