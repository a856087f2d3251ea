namespace Ixvazo
{
    // Sasl Response frame payload.
    //
    internal sealed class SaslResponse : AmqpValue
    {
        // Access the response.
        //
        public byte[] Response()
        {
            // Response bytes at index 0.
            return GetBinary(SetRemoteChannel(0));
        }
    }
}
