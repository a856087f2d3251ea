/*
 * Decodes input 0 into output 0 with the Al decoder under the id RYV.f names "Lzma", the
 * counterpart of RYR. Properties arriving through ii configure the decoder before each run. The
 * streams either come from binding through uA and uN or are set directly with s and e for U, which
 * takes the sizes as arguments.
 */
namespace talvoria
{
    internal sealed class RYi : RYs
    {
        
        private RCD inputStream;
        
        private RCD outputStream;
        
        private byte[] properties;
        
        public RYi() : 
                base(196865)
        {
        }
        
        public override void kH()
        {
            long inputSize = v(0).PF();
            // Unlike RYR, an output size of 0 is passed on unchanged.
            long outputSize = f(0).PF();
            
            try
            {
                Al decoder = new Al();
                // Ex is called only with a non-empty property array.
                if (((properties != null) 
                            && (properties.Length != 0)))
                {
                    decoder.Ex(properties);
                }
                decoder.WH(inputStream, outputStream, inputSize, outputSize, null);
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
        }
        
        public override void ii(byte[] value)
        {
            properties = value;
        }
        
        public override void uA(int index, RYC stream)
        {
            base.uA(index, stream);
            inputStream = stream.Pt();
        }
        
        public override void uN(int index, RYz stream)
        {
            base.uN(index, stream);
            outputStream = stream.PW();
        }
        
        public void s(RCD stream)
        {
            inputStream = stream;
        }
        
        public void e(RCD stream)
        {
            outputStream = stream;
        }
        
        /// <summary>
        /// Same decode as kH, but with caller-given sizes and without needing streams bound through
        /// uA and uN.
        /// </summary>
        public void U(long inputSize, long outputSize)
        {
            try
            {
                Al decoder = new Al();
                if (((properties != null) 
                            && (properties.Length != 0)))
                {
                    decoder.Ex(properties);
                }
                decoder.WH(inputStream, outputStream, inputSize, outputSize, null);
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
        }
    }
}
