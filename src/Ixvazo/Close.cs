namespace Ixvazo
{
    // Close frame payload.
    //
    internal sealed class Close : AmqpValue
    {
        // Access the error.
        //
        public void SetError(ErrorCondition c)
        {
            SetElement(c, 0);
        }

        // Access the error.
        //
        public ErrorCondition Error()
        {
            // Null when no error is present.
            return ErrorCondition.FromFrame(SetRemoteChannel(0));
        }

        // Access the error state.
        //
        public bool HasError()
        {
            return HasElement(0);
        }

        public Close()
        {
            // Descriptor code 24.
            SetDescriptor(AmqpValue.SetDeliveryCount(24L));
            SetTypeCode(192);
        }
    }
}
