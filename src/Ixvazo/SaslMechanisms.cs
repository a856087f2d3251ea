namespace Ixvazo
{
    // SASL mechanisms frame payload.
    //
    internal sealed class SaslMechanisms : AmqpValue
    {
        // Access the offered mechanisms.
        //
        public string[] HasInfo()
        {
            // Offered mechanisms at index 0.
            return GetStringArray(SetRemoteChannel(0));
        }
    }
}
