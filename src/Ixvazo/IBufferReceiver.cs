/*
 * One callback handing over a whole byte array, with no offset or count.
 */
namespace Ixvazo
{
    internal interface IBufferReceiver
    {
        void ReceiveBuffer(byte[] p0);
    }
}
