/*
 * Wraps a stream compressor and decompressor as the coder for the id RYV.f names "BZip2". kH picks
 * the direction given at construction and moves data between input 0 and output 0 in 4096-byte
 * chunks, turning IOExceptions into RBi.
 */
namespace talvoria
{
    internal sealed class RYf : RYs
    {
        
        private const int BufferSize = 4096;
        
        /// <summary>
        /// Passed to the RDm compressor; never changed in this class.
        /// </summary>
        private int blockSize = 9;
        
        private bool encode = true;
        
        public RYf(bool encode) : 
                base(262658)
        {
            this.encode = encode;
        }
        
        public override void kH()
        {
            RYC input = v(0);
            RYz output = f(0);
            try
            {
                if (this.encode)
                {
                    Compress(input, output);
                }
                else
                {
                    this.Decompress(input, output);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
        }
        
        private void Compress(RYC input, RYz output)
        {
            // The compressor writes into the output's PW wrapper, and o runs in the finally block
            // even when a read throws.
            RDm compressor = new RDm(output.PW(), this.blockSize, null);
            try
            {
                byte[] buffer = new byte[BufferSize];
                int read;
                while (((read = input.Read(buffer, 0, BufferSize)) > 0))
                {
                    compressor.D(buffer, 0, read);
                }
            }
            finally
            {
                compressor.o();
            }
        }
        
        private void Decompress(RYC input, RYz output)
        {
            RDk decompressor = new RDk(input.Pt());
            
            try
            {
                // X is called on the decompressor before any data is pulled.
                decompressor.X();
                byte[] buffer = new byte[BufferSize];
                int read;
                // Stops when EF returns 0 or less; tG runs in the finally block even if writing
                // throws.
                while (((read = decompressor.EF(buffer, 0, buffer.Length)) > 0))
                {
                    output.Write(buffer, 0, read);
                }
            }
            finally
            {
                decompressor.tG();
            }
        }
    }
}
