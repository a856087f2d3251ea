/*
 * Describes one coder: its id U, name v, input count X, output count l and stored properties kwa.
 */
namespace talvoria
{
    
    
    internal sealed class Rjz
    {
        
        internal string v;
        
        internal int X;
        
        internal int l;
        
        internal long U;
        
        internal byte[] kwa;
        
        internal Rjz()
        {
            v = "LZMA";
            X = 1;
            l = 1;
            U = 196865;
            kwa = RHH.kzw;
        }
        
        internal bool h()
        {
            return ((X == 1) 
                        && (l == 1));
        }

        /// <summary>
        /// The initializer runs after the default constructor, so the counts stay at 1 and kwa at
        /// RHH.kzw; only the id and name change, and an unknown id gets the name "".
        /// </summary>
        public static Rjz f(long id)
        {
            return new Rjz
            {
                U = id, 
                v = RYV.f(id)
            }
            ;
        }
    }
}
