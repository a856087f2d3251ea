/*
 * Holds parsed receive instructions from Ge: report, transport upload, payload uploads, and
 * encryption, signature, compression and content-disposition verifications.
 */
namespace talvoria
{
 using System.Collections;

    /// <summary>
    /// Summary description for DataTransmissionInstructions.
    /// </summary>
    internal sealed class RTD : RTO
    {
        public RTO t;
        public RTe C;
        
        public RTO f;
        public RTO B;
        public RTO o;
        public ArrayList r = new ArrayList();
        public ArrayList i = new ArrayList();

        public RTD()
        {
        }
    }
}
