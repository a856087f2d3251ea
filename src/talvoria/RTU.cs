namespace talvoria
{
 using System.Collections;

    /// <summary>
    /// Summary description for DataReceptionInstructions.
    /// </summary>
    internal sealed class RTU
    {
        public RTO B;
        public RTe W;
        public ArrayList M = new ArrayList();

        public RTU()
        {
        }
    }
}
