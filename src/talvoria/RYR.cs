/*
 * Encodes input 0 into output 0 with the AA encoder under the id RYV.f names "Lzma". uA and uN
 * record the Pt and PW wrappers of the bound streams, which kH hands to the encoder. A level from
 * 1 to 5, set through c, chooses the encoder settings, and after encoding the encoder's properties
 * are captured so kj can report them.
 */
namespace talvoria
{
    internal sealed class RYR : RYs
    {
        
        private RCD inputStream;
        
        private RCD outputStream;
        
        private byte[] properties;
        
        private int level = 1;
        
        public RYR() : 
                base(196865)
        {
        }
        
        /// <summary>
        /// Empty until kH has run, since properties are only filled after an encode completes.
        /// </summary>
        public override byte[] kj()
        {
            if ((properties != null))
            {
                return properties;
            }
            return new byte[0];
        }
        
        /// <summary>
        /// Values are not checked here; SetEncoderProperties treats anything up to 1 as level 1 and
        /// anything above 4 like level 5.
        /// </summary>
        public void c(int value)
        {
            this.level = value;
        }
        
        public override void uA(int index, RYC stream)
        {
            base.uA(index, stream);
            // The base call keeps the stream addressable through v(index), while the wrapper is
            // what the encoder reads.
            inputStream = stream.Pt();
        }
        
        public override void uN(int index, RYz stream)
        {
            base.uN(index, stream);
            outputStream = stream.PW();
        }
        
        public override void kH()
        {
            long inputSize = v(0).PF();
            long outputSize = f(0).PF();
            // An unknown output size of 0 is passed to the encoder as -1.
            if ((outputSize == 0))
            {
                outputSize = -1;
            }
            try
            {
                AA encoder = new AA();
                SetEncoderProperties(encoder);
                encoder.WH(inputStream, outputStream, inputSize, outputSize, null);
                try
                {
                    RCQ propertyStream = new RCQ();
                    // Eu writes the properties into an RCQ whose X() yields the byte array kj
                    // returns.
                    encoder.Eu(propertyStream);
                    properties = propertyStream.X();
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
        }
        
        private void SetEncoderProperties(AA encoder)
        {
            // Level mapping: 1 or less gives 262144 (256 KiB), 2 gives 1 MiB, 3 gives 16 MiB, 4
            // gives 32 MiB, and 5 or more 64 MiB; fastBytes rises from 32 to 64 at level 4 and up.
            int dictionarySize = 131072;
            int fastBytes = 32;
            if ((this.level <= 1))
            {
                dictionarySize = 262144;
            }
            else
            {
                if ((this.level == 2))
                {
                    dictionarySize = 1048576;
                }
                else
                {
                    if ((this.level == 3))
                    {
                        dictionarySize = 16777216;
                    }
                    else
                    {
                        if ((this.level == 4))
                        {
                            dictionarySize = 33554432;
                            fastBytes = 64;
                        }
                        else
                        {
                            dictionarySize = 67108864;
                            fastBytes = 64;
                        }
                    }
                }
            }
            // The two arrays pair by index: Ak.A takes dictionarySize and Ak.b takes fastBytes.
            encoder.mx(new Ak[] {
                        Ak.A,
                        Ak.b}, new object[] {
                        dictionarySize,
                        fastBytes});
        }
    }
}
