using System.Collections;

namespace Ixvazo
{
    // Begin frame payload.
    //
    internal sealed class Begin2 : AmqpValue
    {
        /// <summary>
        /// Default handle-max, returned when index 4 is absent.
        /// </summary>
        private const long MaxUInt = 4294967295L;

        // Access the remote channel number.
        //
        public int RemoteChannel()
        {
            // List positions 0 to 7. Remote channel and windows read as 0 when absent.
            return this.GetUShort(base.SetRemoteChannel(0), 0);
        }

        // Access the next-outgoing-id.
        //
        public long Info()
        {
            return this.GetUInt(base.SetRemoteChannel(1), 0L);
        }

        // Access the incoming-window
        //
        public long IncomingWindow2()
        {
            return this.GetUInt(base.SetRemoteChannel(2), 0L);
        }

        // Access the outgoing-window
        //
        public long OutgoingWindow()
        {
            return this.GetUInt(base.SetRemoteChannel(3), 0L);
        }

        // Access the handle-max
        //
        public long HasDescription()
        {
            // Reads handle-max at index 4.
            return this.GetUInt(base.SetRemoteChannel(4), MaxUInt);
        }

        // Access the extension capabilities the sender supports.
        //
        public string[] OfferedCapabilities2()
        {
            return base.GetStringArray(base.SetRemoteChannel(5));
        }

        // Access the extension capabilities the sender may use.
        //
        public string[] Outcome()
        {
            return base.GetStringArray(base.SetRemoteChannel(6));
        }

        // Access the properties.
        //
        public Hashtable Properties()
        {
            return base.GetMap(base.SetRemoteChannel(7));
        }

        // Access the remote channel number.
        //
        public void SetRemoteChannel(int value)
        {
            // Hides the base SetRemoteChannel(int) accessor, so inside this class only
            // base.SetRemoteChannel reads an element; calling the unqualified name writes index 0
            // instead.
            base.SetElement(AmqpValue.SetSenderSettleMode(value), 0);
        }

        // Access the next-outgoing-id.
        //
        public void SetNextOutgoingId(long value)
        {
            base.SetElement(AmqpValue.SetAvailable(value), 1);
        }

        // Access the incoming-window.
        //
        public void SetIncomingWindow(long value)
        {
            base.SetElement(AmqpValue.SetAvailable(value), 2);
        }

        // Access the outgoing-window.
        //
        public void SetOutgoingWindow(long value)
        {
            base.SetElement(AmqpValue.SetAvailable(value), 3);
        }

        // Access the handle-max.
        //
        public void SetHandleMax(long value)
        {
            base.SetElement(AmqpValue.SetAvailable(value), 4);
        }

        // Access the extension capabilities the sender supports.
        //
        public void SetOfferedCapabilities(string[] values)
        {
            base.SetElement(AmqpValue.FromSymbolArray(values), 5);
        }

        // Access the extension capabilities the sender may use.
        //
        public void SetDesiredCapabilities(string[] values)
        {
            base.SetElement(AmqpValue.FromSymbolArray(values), 6);
        }

        // Access the properties.
        //
        public void SetProperties(System.Collections.Hashtable properties)
        {
            this.SetElement(AmqpValue.FromMap(properties), 7);
        }

        public Begin2()
        {
            // Descriptor code 17.
            SetDescriptor(AmqpValue.SetDeliveryCount(17L));
            base.SetTypeCode(192);
        }
    }
}
