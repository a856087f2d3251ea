/*
 * Holds one test case as GM fills it: protocol, originator and recipient IDs with role flags,
 * transport and payload-security settings, MDN options, and send, receive and evaluation
 * instructions. T lists payload filenames and J lists their content types at matching indexes, and
 * GJ reads both.
 */
namespace talvoria
{
 using System.Collections;
 
    /// <summary>
    /// Summary description for TestCase.
    /// </summary>
    internal sealed class RTl
    {
        public string l;

        public string C;
        public string F;
        public string t;
        public string W;
        
        public string A;
        public string N;
        public bool H;

        public string y;
        public bool D;
        public bool j;
        public bool Y;
        public string r;
        public string O;
        public string E;
        public string Q;

        public string k;
        public bool o;
        public bool I;

        public bool hxt;
        public bool hxu;

        public byte[] f;

        public RTU V;

        public RTU hxv;

        public RTD x;
        public RTD n;

        public RTO U;


        public bool hxw;
        public bool e;

        public ArrayList T = new ArrayList();
        public ArrayList J = new ArrayList();
        
        public RTl()
        {
        }
    }
}
