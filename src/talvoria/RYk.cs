/*
 * Links two coders: output stream C of coder l feeds input stream t of coder F, which is how RYx
 * binds and orders its coders.
 */
namespace talvoria
{
    
    
    internal sealed class RYk
    {
        public int l;
        
        public int C;
        
        public int F;
        
        public int t;
        
        public RYk(int outCoder, int outStream, int inCoder, int inStream)
        {
            l = outCoder;
            C = outStream;
            F = inCoder;
            t = inStream;
        }
    }
}
