/*
 * Wraps a message header list with descriptor 112 whose elements are durable, priority, time to
 * live, first-acquirer and delivery count. Getters substitute defaults for absent elements. The
 * priority and TTL setters reject values above their upper limit and remove the element for
 * negative input.
 */
namespace Ixvazo
{
    // Message header section.
    //
    internal sealed class MessageHeader : AmqpValue
    {
        public const long DescriptorCode = 112L;

        // Constructor.
        //
        public MessageHeader()
        {
            SetDescriptor(AmqpValue.SetDeliveryCount(112L));
            SetTypeCode(192);
        }

        // Access the durable flag.
        //
        public bool Durable()
        {
            return GetBool(SetRemoteChannel(0), false);
        }

        // Access the priority.
        //
        public int Info()
        {
            // An absent priority reads as 4; after SetSenderSettleMode(-1) clears element 1, this
            // returns 4.
            if (SetRemoteChannel(1) != null)
            {
                return GetUByte(SetRemoteChannel(1));
            }
            return 4;
        }

        // Access the time to live.
        //
        public long Ttl()
        {
            // -1 marks an absent TTL, a value SetTtl never stores because it only accepts 0 to
            // 4294967295.
            return GetUInt(SetRemoteChannel(2), -1L);
        }

        // Access the first acquirer flag.
        //
        public bool FirstAcquirer()
        {
            return GetBool(SetRemoteChannel(3), false);
        }

        // Access the delivery count.
        //
        public long HasDescription()
        {
            return GetUInt(SetRemoteChannel(4), -1L);
        }

        // Access the durable flag.
        //
        public void SetDurable(bool value)
        {
            SetElement(AmqpValue.GetModifiedAnnotations(value), 0);
        }

        // Access the priority.
        //
        public void SetSenderSettleMode(int priority)
        {
            if (priority > 255)
            {
                throw new PgpException(202, "The maximum valid priority is 255.");
            }
            // A negative priority removes the element instead of encoding it, so the getter falls
            // back to 4.
            if (priority < 0)
            {
                this.SetElement(null, 1);
            }
            else
            {
                SetElement(AmqpValue.FromUByte(priority), 1);
            }
        }

        // Access the time to live.
        //
        public void SetTtl(long ttl)
        {
            // For example, 4294967296 throws, 4294967295 is stored, and -5 removes element 2 so
            // Ttl() returns -1.
            if (ttl > 4294967295L)
            {
                throw new PgpException(202, "The maximum valid TTL is 4294967295.");
            }
            if (ttl < 0L)
            {
                this.SetElement(null, 2);
            }
            else
            {
                SetElement(AmqpValue.SetAvailable(ttl), 2);
            }
        }

        // Access the first acquirer flag.
        //
        public void SetFirstAcquirer(bool value)
        {
            SetElement(AmqpValue.GetModifiedAnnotations(value), 3);
        }

        // Access the delivery count.
        //
        public void SetDeliveryCount2(long value)
        {
            // Unlike SetTtl, the value is passed on without a range check.
            SetElement(AmqpValue.SetAvailable(value), 4);
        }
    }
}
