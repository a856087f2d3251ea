/*
 * Lists the numeric coder ids used across the coders and turns an id into a display name. Rjz.f
 * uses f to name the coder info it builds, and RYs.s switches on the same values to choose a coder
 * class.
 */
namespace talvoria
{
    
    
    internal sealed class RYV
    {
        public const long L = 3L;

        public const long y = 196865L;

        public const long E = 50528515L;

        /// <summary>
        /// Named by f but not handled by RYs.s, which returns null for it, as it does for PPC,
        /// Alpha, IA64, ARM, M68, ARMT, Sparc and Experimental.
        /// </summary>
        public const long h = 50528539L;

        public const long V = 50528773L;

        public const long q = 50529025L;

        public const long a = 50529281L;

        public const long w = 50529537L;

        public const long j = 50529797L;

        public const long T = 50530049L;

        public const long B = 50530309L;

        /// <summary>
        /// RYs.s returns null for this id explicitly, so no PPMD coder is created there.
        /// </summary>
        public const long s = 197633L;

        public const long g = 229121L;

        public const long kwd = 262658L;

        public const long p = 0L;

        public const long d = 262408L;

        public const long n = 116459265L;

        public const long X = 33L;
        
        /// <summary>
        /// Checks the ids one after another and returns "" for any id not in the list, so callers
        /// get an empty name rather than null.
        /// </summary>
        public static string f(long id)
        {
            if ((id == 3))
            {
                return "Delta";
            }
            if ((id == RYV.y))
            {
                return "Lzma";
            }
            if ((id == RYV.E))
            {
                return "BCJ";
            }
            if ((id == RYV.h))
            {
                return "BCJ2";
            }
            if ((id == RYV.V))
            {
                return "PPC";
            }
            if ((id == RYV.q))
            {
                return "Alpha";
            }
            if ((id == RYV.a))
            {
                return "IA64";
            }
            if ((id == RYV.w))
            {
                return "ARM";
            }
            if ((id == RYV.j))
            {
                return "M68";
            }
            if ((id == RYV.T))
            {
                return "ARMT";
            }
            if ((id == RYV.B))
            {
                return "Sparc";
            }
            if ((id == RYV.s))
            {
                return "PPMD";
            }
            if ((id == RYV.g))
            {
                return "Experimental";
            }
            if ((id == 262658))
            {
                return "BZip2";
            }
            if ((id == 0))
            {
                return "Copy";
            }
            if ((id == RYV.d))
            {
                return "Deflate";
            }
            if ((id == RYV.n))
            {
                return "AES256";
            }
            if ((id == 33))
            {
                return "Lzma2";
            }
            return "";
        }
    }
}
