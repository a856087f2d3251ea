namespace Ixvazo
{
    // Sasl Challenge frame payload.
    //
    internal sealed class SaslChallenge : AmqpValue
    {
        // Access the challenge.
        //
        public byte[] Challenge()
        {
            // Challenge bytes at index 0.
            return GetBinary(SetRemoteChannel(0));
        }
    }
}
