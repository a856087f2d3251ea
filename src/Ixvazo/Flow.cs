using System.Collections;

namespace Ixvazo
{
    // Flow frame payload.
    //
    internal sealed class Flow : AmqpValue
    {
        // Access the next incoming transfer ID.
        //
        public long NextIncomingId()
        {
            // Positions 0 to 10. Numeric fields read as 0 when absent, so check the Has* members
            // to tell absent from zero.
            return GetUInt(SetRemoteChannel(0), 0L);
        }

        // Access the incoming window.
        //
        public long IncomingWindow()
        {
            return GetUInt(SetRemoteChannel(1), 0L);
        }

        // Access the next outgoing transfer ID.
        //
        public long NextOutgoingId()
        {
            return GetUInt(SetRemoteChannel(2), 0L);
        }

        // Access the outgoing window.
        //
        public long OutgoingWindow()
        {
            return GetUInt(SetRemoteChannel(3), 0L);
        }

        // Access the handle.
        //
        public long Handle()
        {
            // Index 4, the handle, has no presence check here.
            return GetUInt(SetRemoteChannel(4), 0L);
        }

        // Access the delivery count.
        //
        public long DeliveryCount()
        {
            return GetUInt(SetRemoteChannel(5), 0L);
        }

        // Access the link credit.
        //
        public long LinkCredit()
        {
            return GetUInt(SetRemoteChannel(6), 0L);
        }

        // Access the availability.
        //
        public long Available()
        {
            return GetUInt(SetRemoteChannel(7), 0L);
        }

        // Access the drain flag.
        //
        public bool Drain()
        {
            return GetBool(SetRemoteChannel(8), false);
        }

        // Access the echo flag.
        //
        public bool Echo()
        {
            return GetBool(SetRemoteChannel(9), false);
        }

        // Access the properties.
        //
        public Hashtable Properties()
        {
            return GetMap(SetRemoteChannel(10));
        }

        // Access the next-incoming-id state.
        //
        public bool HasNextIncomingId()
        {
            return HasElement(0);
        }

        // Access the incoming-window state.
        //
        public bool HasIncomingWindow()
        {
            return HasElement(1);
        }

        // Access the next-outgoing-id state.
        //
        public bool HasNextOutgoingId()
        {
            return HasElement(2);
        }

        // Access the outgoing-window state.
        //
        public bool HasOutgoingWindow()
        {
            return HasElement(3);
        }

        // Access the delivery-count state.
        //
        public bool HasDeliveryCount()
        {
            return HasElement(5);
        }

        // Access the link-credit state.
        //
        public bool HasLinkCredit()
        {
            return HasElement(6);
        }

        // Access the availability state.
        //
        public bool HasAvailable()
        {
            return HasElement(7);
        }

        // Access the next incoming transfer ID.
        //
        public void SetNextIncomingId(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 0);
        }

        // Access the incoming window size.
        //
        public void SetIncomingWindow(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 1);
        }

        // Access the next outgoing transfer ID.
        //
        public void SetNextOutgoingId(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 2);
        }

        // Access the outgoing window size.
        //
        public void SetOutgoingWindow(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 3);
        }

        // Access the handle.
        //
        public void SetHandle(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 4);
        }

        // Access the delivery count.
        //
        public void SetDeliveryCount(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 5);
        }

        // Access the link credit.
        //
        public void SetLinkCredit(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 6);
        }

        // Access the availability.
        //
        public void SetAvailable(long value)
        {
            SetElement(AmqpValue.SetAvailable(value), 7);
        }

        // Access the drain flag.
        //
        public void SetDrain(bool value)
        {
            SetElement(AmqpValue.GetModifiedAnnotations(value), 8);
        }

        // Access the echo flag.
        //
        public void SetEcho(bool value)
        {
            SetElement(AmqpValue.GetModifiedAnnotations(value), 9);
        }

        // Access the properties.
        //
        public void SetProperties(Hashtable properties)
        {
            SetElement(AmqpValue.FromMap(properties), 10);
        }

        public Flow()
        {
            // Descriptor code 19.
            SetDescriptor(AmqpValue.SetDeliveryCount(19L));
            SetTypeCode(192);
        }
    }
}
