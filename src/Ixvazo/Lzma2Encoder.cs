/*
 * Compresses the whole input through an LZMA encoder into the output, then records the one-byte
 * dictionary property that GetProperties reports. The preset level set through GetInStream picks
 * the dictionary size, and SetInStream and SetOutStream open the streams; all of these must happen
 * before Execute. Until Execute finishes, GetProperties returns an empty array.
 */
using System;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// LZMA2 encoder for 7z.
    /// </summary>
    internal sealed class Lzma2Encoder : CoderBase
    {
        private ByteStream2 input;
        private ByteStream2 compressedOutput;
        private byte[] props = null;
        private int level = 1;

        public Lzma2Encoder() : base(33L)
        {
        }

        public override byte[] GetProperties()
        {
            return props != null ? props : new byte[0];
        }

        public void GetInStream(int presetLevel)
        {
            level = presetLevel;
        }

        public override void SetInStream(int maxMemoryLimitInKb, IReadableStream inputStreamToEncode)
        {
            base.SetInStream(maxMemoryLimitInKb, inputStreamToEncode);
            this.input = inputStreamToEncode.OpenReadStream();
        }

        public override void SetOutStream(int identifierOfCurrentCoder, IWritableStream outputStreamToCopyTo)
        {
            base.SetOutStream(identifierOfCurrentCoder, outputStreamToCopyTo);
            this.compressedOutput = outputStreamToCopyTo.OpenWriteStream();
        }

        public override void Execute()
        {
            try
            {
                EncoderSettings options = new EncoderSettings();

                this.ConfigureOptions(options);

                LzmaEncoderStream encoderStream = new LzmaEncoderStream((Stream)compressedOutput, options);

                int bufferSize = 0x100000;
                byte[] buffer = new byte[bufferSize];
                while (true)
                {
                    int n = input.Read(buffer, 0, bufferSize);
                    if (n <= 0)
                        break;
                    encoderStream.Write(buffer, 0, n);
                }

                encoderStream.Finish();

                this.props = new byte[1];
                if (options.GetMode() == 0)
                {
                    this.props[0] = 0;
                }
                else
                {
                    // The 4096 floor matches the smallest dictionary that the decoder's formula
                    // yields, where byte 0 gives 2 << 11. Mode 0 is written as byte 0 without
                    // looking at the size.
                    int n = Math.Max(options.GetDictionarySize(), 4096);
                    this.props[0] = (byte)(BitMath.GetDistanceSlot(n - 1) - 23);
                }
            }
            catch (IOException ex)
            {
                // Only I/O failures are wrapped in PgpException; any other exception passes up
                // unchanged.
                throw new PgpException((Exception)ex);
            }
        }

        private void ConfigureOptions(EncoderSettings options)
        {
            int memoryUsage = 0x20000;
            // Levels map to dictionary sizes: 1 or lower gives 256 KiB, 2 gives 1 MiB, 3 gives 16
            // MiB, 4 gives 32 MiB, and 5 or above gives 64 MiB.
            if (level <= 1)
            {
                memoryUsage = 0x40000;
            }
            else if (level == 2)
            {
                memoryUsage = 0x100000;
            }
            else if (level == 3)
            {
                memoryUsage = 0x1000000;
            }
            else if (level == 4)
            {
                memoryUsage = 0x2000000;
            }
            else
            {
                memoryUsage = 0x4000000;
            }
            try
            {
                // If the settings reject the size, the exception is dropped and the options keep
                // the dictionary size they already had.
                options.SetDictionarySize(memoryUsage);
            }
            catch (UnsupportedException)
            {
            }
        }
    }
}
