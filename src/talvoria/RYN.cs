/*
 * Implements the pass-through coder under id 0, which RYV.f names "Copy": bytes of input 0 go to
 * output 0 unchanged.
 */
namespace talvoria
{
    internal sealed class RYN : RYs
    {
        
        private const int BufferSize = 4096;
        
        public RYN() : 
                base(0)
        {
        }
        
        public override void kH()
        {
            RYC input = v(0);
            RYz output = f(0);
            byte[] buffer = new byte[BufferSize];
            int read;
            // Stops once Read returns 0 or less.
            while (((read = input.Read(buffer, 0, RYN.BufferSize)) > 0))
            {
                output.Write(buffer, 0, read);
            }
        }
    }
}
