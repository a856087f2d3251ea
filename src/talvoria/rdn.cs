using System.IO;

namespace talvoria
{
    internal sealed class RDN
    {
        private MemoryStream output;
        private RDw input;
        private RHj compressor;
        private RHA decompressor;
        private int blockSize = 4;

        public RDN()
        {
        }

        public byte[] Y(byte[] data)
        {
            return f(data, 0, data.Length);
        }

        public byte[] f(byte[] data, int offset, int count)
        {

            try {
                // Created on the first call only; later calls feed the same compressor so output
                // forms one stream.
                if (this.output == null) {

                    // These are kept in member variables so subsequent calls add to the previous calls
                    this.output = new MemoryStream();
                    this.compressor = new RHj(this.output);

                    // We don't want to attempt to close the caller's IO stream
                    this.compressor.q(true);
                    this.compressor.D(this.blockSize);
                }


                // Write the data to the compressor
                this.compressor.EN(data, offset, count);
                // Flushing pushes all compressed bytes for this call into the memory stream.
                this.compressor.AV();

                // Since this is a memory stream, you can toArray to copy the buffered data
                // to a byte array. This marks the end data in the buffer (because it re-allocs a 
                // new one)
                byte[] result = output.ToArray();
                // Clearing after copying means each call returns only the bytes added since the
                // last call.
                this.output.SetLength(0);

                // Return the data to the caller
                return result;

            } catch (IOException ex) {

                throw new RBi(ex);
            }
        }

        public byte[] f()
        {
            try {
                this.compressor.tG();
            }catch (IOException ex) {

                throw new RBi(ex);
            }
            // Closing the compressor writes the trailing data, so this holds the stream end;
            // f(data...) must have been called first.
            return this.output.ToArray(); // OK, since we disposed of the compressor
        }

        public byte[] B(byte[] data, int offset, int count)
        {
            o(data, offset, count);

            byte[] buffer = new byte[2000];
            RBV result;
            result = new RBV();

            int read;
            // Reads until the decompressor returns 0, gathering all output available for this
            // input.
            while ((read = I(buffer, 0, buffer.Length)) > 0) {
                result.X(buffer, 0, read);
            }

            return result.h();
        }

        public void o(byte[] data, int offset, int count)
        {
            try {
                // The first call builds the decoder; later calls append to its input buffer.
                if (this.input == null) {
                    this.input = new RDw(RHz.D(data, offset, count));
                    this.decompressor = new RHA(this.input);
                    this.decompressor.p(true);
                    this.decompressor.U(true);

                } else {
                    this.input.EN(data, offset, count);
                }
            } catch (IOException ex) {

                throw new RBi(ex);

            }

        }

        public int I(byte[] buffer, int offset, int count)
        {
            try {
                return this.decompressor.EF(buffer, offset, count);
            } catch (IOException ex) {

                throw new RBi(ex);

            }
        }

        public void c()
        {
            try {
                if (this.compressor != null) {
                    this.compressor.tG();
                }
                if (this.decompressor != null) {
                    this.decompressor.tG();
                }
            } catch (IOException ex) {

                throw new RBi(ex);
            }
        }


        public void h(int size)
        {
            this.blockSize = size;
        }
    }
}
