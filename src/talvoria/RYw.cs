/*
 * Wraps a compressor and decompressor as the coder for the id RYV.f names "Deflate". kH picks the
 * direction given at construction, moves data between input 0 and output 0 in 4096-byte chunks,
 * and turns IOExceptions into RBi.
 */
namespace talvoria
{
    internal sealed class RYw : RYs
    {
        
        private const int BufferSize = 4096;
        
        private bool encode = true;
        
        public RYw(bool encode) : 
                base(262408)
        {
            this.encode = encode;
        }
        
        public override void kH()
        {
            RYC input = v(0);
            RYz output = f(0);
            try
            {
                if (encode)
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
            // The compressor writes into the output's PW wrapper; tG in the finally block runs
            // even when reading throws.
            RlH compressor = new RlH(output.PW());
            
            try
            {
                byte[] buffer = new byte[BufferSize];
                int read;
                while (((read = input.Read(buffer, 0, BufferSize)) > 0))
                {
                    compressor.EN(buffer, 0, read);
                }
            }
            finally
            {
                compressor.tG();
            }
        }
        
        private void Decompress(RYC input, RYz output)
        {
            // Reads through the input's Pt wrapper until EF returns 0 or less, copying each chunk
            // to output 0.
            RAU decompressor = new RAU(input.Pt());
            
            try
            {
                byte[] buffer = new byte[BufferSize];
                int read;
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
