/*
 * Shared codes: E, T and h for Always, WhenFailed and Optional requirements; n and y for Transport
 * and Payload formats.
 */
namespace talvoria
{
    /// <summary>
    /// Summary description for AperakInsituCase.
    /// </summary>
    internal class RTP
    {
        public RTP()
        {
        }

        public static int E = 1;
        public static int T = 2;
        public static int h = 3;
        public static int n = 1;
        public static int y = 2;
    }
}
