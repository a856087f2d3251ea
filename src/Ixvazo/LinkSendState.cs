/*
 * Tracks the sending side of one link: credit, delivery counters, ids, addresses, limits, and a
 * bitmask of reasons why the link cannot send right now. Apart from Reset, UpdateFlowState is the
 * only method that changes blockFlags; each event number sets or clears one bit, and IsReadyToSend
 * is true only while no bit is set. RecordSend consumes one credit and re-checks the credit bit,
 * and BuildWouldBlockMessage turns the set bits into an error text. The window check, the window
 * message and GetSessionName all go through ownerLink, which has to be set before those paths run.
 */
namespace Ixvazo
{
    internal sealed class LinkSendState : AtomBase
    {
#region object implementation
        /// <summary>
        /// Bits of blockFlags; IsReadyToSend needs all of them clear, and each is set and cleared
        /// by a pair of UpdateFlowState events.
        /// </summary>
        private const int FlagNoCredit = 1;
        private const int FlagWindowConsumed = 2;
        private const int FlagSendPending = 4;
        private const int FlagSending = 8;

        public long GetFirstDeliveryId()
        {
            return firstDeliveryId;
        }

        public long GetRemainingCredit()
        {
            return remainingCredit;
        }

        public long GetDeliveryCount()
        {
            return deliveryCount;
        }

        public long GetLastSentId()
        {
            return lastSentId;
        }

        public long GetLastSettledId()
        {
            return lastSettledId;
        }

        public int GetLinkHandle()
        {
            return linkHandle;
        }

        public int GetCloseState()
        {
            return closeState;
        }

        public int GetDeliveryMode()
        {
            return deliveryMode;
        }

        public int GetSettleMode()
        {
            return settleMode;
        }

        public string GetLinkName()
        {
            return linkName;
        }

        public long GetMaxMessageSize()
        {
            return maxMessageSize;
        }

        public string GetSourceAddress()
        {
            return sourceAddress;
        }

        public string GetTargetAddress()
        {
            return this.targetAddress;
        }

        public int GetLastErrorCode()
        {
            return lastErrorCode;
        }

        public long GetUnsettledCount()
        {
            return unsettledCount;
        }

        public bool IsDrained()
        {
            return drained;
        }

        public bool IsReadyToSend()
        {
            return blockFlags == 0;
        }

        public string GetSessionName()
        {
            // Reads ownerLink's label, so it throws NullReferenceException while ownerLink is
            // null, as it is after Reset.
            return ownerLink.Label();
        }

        public long GetBatchSize()
        {
            return batchSize;
        }

        public long GetBufferSize()
        {
            return bufferSize;
        }

        public int GetTransferFlags()
        {
            return transferFlags;
        }

        public AmqpMessage GetCurrentMessage()
        {
            return currentMessage;
        }

        public ChannelState GetOwnerLink()
        {
            return ownerLink;
        }

        public int GetSessionState()
        {
            return sessionState;
        }
#endregion
#region Constructors

        public LinkSendState()
        {
            Reset();
        }

#endregion
#region helper methods
        public void SetFirstDeliveryId(long value)
        {
            firstDeliveryId = value;
        }

        public void SetRemainingCredit(long value)
        {
            remainingCredit = value;
        }

        public void SetDeliveryCount(long value)
        {
            deliveryCount = value;
        }

        public void SetLastSentId(long value)
        {
            lastSentId = value;
        }

        public void SetLastSettledId(long value)
        {
            lastSettledId = value;
        }

        public void SetLinkHandle(int value)
        {
            linkHandle = value;
        }

        public void SetCloseState(int value)
        {
            closeState = value;
        }

        public void SetDeliveryMode(int value)
        {
            deliveryMode = value;
        }

        public void SetSettleMode(int value)
        {
            settleMode = value;
        }

        public void SetLinkName(string value)
        {
            linkName = value;
        }

        public void SetMaxMessageSize(long value)
        {
            maxMessageSize = value;
        }

        public void SetSourceAddress(string value)
        {
            sourceAddress = value;
        }

        public void SetTargetAddress(string value)
        {
            this.targetAddress = value;
        }

        public void SetLastErrorCode(int value)
        {
            lastErrorCode = value;
        }

        public void SetUnsettledCount(long value)
        {
            unsettledCount = value;
        }

        public void SetDrained(bool value)
        {
            drained = value;
        }

        public void SetBufferSize(long value)
        {
            bufferSize = value;
        }

        public void SetTransferFlags(int value)
        {
            transferFlags = value;
        }

        public void SetCurrentMessage(AmqpMessage value)
        {
            currentMessage = value;
        }

        public void SetOwnerLink(ChannelState value)
        {
            ownerLink = value;
        }

        public void SetSessionState(int value)
        {
            sessionState = value;
        }

        public bool IsSending()
        {
            // Tests the FlagSending bit alone, regardless of the other block reasons.
            return (blockFlags & 8) == 8;
        }

        /// <summary>
        /// Counts one transfer and re-evaluates credit: with remainingCredit at 1, the count rises,
        /// credit drops to 0, FlagNoCredit is set and IsReadyToSend turns false.
        /// </summary>
        public void RecordSend()
        {
            this.deliveryCount++;
            this.remainingCredit--;
            this.UpdateFlowState(0);
        }

        /// <summary>
        /// Makes the same counter changes as RecordSend but leaves blockFlags alone, so readiness
        /// is not re-evaluated until an UpdateFlowState call.
        /// </summary>
        public void AdvanceDelivery()
        {
            this.deliveryCount++;
            this.remainingCredit--;
        }

        /// <summary>
        /// Returns true only when this event moved the link from blocked to ready. Event 0
        /// re-checks credit, 1 re-checks the session window, 2 and 3 set and clear FlagSendPending,
        /// 4 and 5 set and clear FlagSending, and any other number changes nothing.
        /// </summary>
        public bool UpdateFlowState(int flowEvent)
        {
            // A closeState of 1 freezes the flags: nothing changes and false is returned.
            if (this.closeState == 1)
            {
                return false;
            }
            // Holds readiness from before the event; the return value compares it with readiness
            // afterwards.
            bool _credit_blocked = IsReadyToSend();

            if (flowEvent == 0)
            {
                if (this.remainingCredit <= 0)
                {
                    blockFlags |= FlagNoCredit;
                }
                else
                {
                    blockFlags &= ~FlagNoCredit;
                }
            }
            else if (flowEvent == 1)
            {
                // Needs ownerLink; a Countdown() of 0 or below marks the outgoing window as
                // consumed.
                if (ownerLink.Countdown() <= 0)
                {
                    blockFlags |= FlagWindowConsumed;
                }
                else
                {
                    blockFlags &= ~FlagWindowConsumed;
                }
            }
            else if (flowEvent == 2)
            {
                blockFlags |= FlagSendPending;
            }
            else if (flowEvent == 3)
            {
                blockFlags &= ~FlagSendPending;
            }
            else if (flowEvent == 4)
            {
                blockFlags |= FlagSending;
            }
            else if (flowEvent == 5)
            {
                blockFlags &= ~FlagSending;
            }

            // Example: blockFlags is FlagNoCredit and credit was just raised to 5. Event 0 clears
            // the bit, and since the link was not ready before but is now, the result is true.
            // Repeating event 0 returns false, because the link was already ready.
            return IsReadyToSend() && !_credit_blocked;
        }

        /// <summary>
        /// Copies counters, settings and addresses; ownerLink, currentMessage, blockFlags and
        /// sessionState keep this instance's values.
        /// </summary>
        public void CopyFrom(LinkSendState source)
        {
            firstDeliveryId = source.firstDeliveryId;
            remainingCredit = source.remainingCredit;
            deliveryCount = source.deliveryCount;
            lastSentId = source.lastSentId;
            lastSettledId = source.lastSettledId;
            linkHandle = source.linkHandle;
            closeState = source.closeState;
            settleMode = source.settleMode;
            deliveryMode = source.deliveryMode;
            linkName = source.linkName;
            maxMessageSize = source.maxMessageSize;
            sourceAddress = source.sourceAddress;
            this.targetAddress = source.targetAddress;
            lastErrorCode = source.lastErrorCode;
            unsettledCount = source.unsettledCount;
            drained = source.drained;
            batchSize = source.batchSize;
            bufferSize = source.bufferSize;
            transferFlags = source.transferFlags;
        }

        public void Reset()
        {
            // Defaults: ids and handle are -1, credit and batch size are 1024, delivery mode is 2,
            // and there are no block flags and no owner link.
            firstDeliveryId = -1;
            remainingCredit = 1024L;
            deliveryCount = 0;
            lastSentId = -1;
            lastSettledId = -1;
            linkHandle = -1;
            closeState = 0;
            settleMode = 0;
            deliveryMode = 2;
            linkName = "";
            maxMessageSize = 1073741824;
            sourceAddress = "";
            this.targetAddress = "";
            lastErrorCode = -1;
            unsettledCount = 0;
            drained = false;
            ownerLink = null;
            currentMessage = null;
            blockFlags = 0;
            sessionState = 0;
            batchSize = 1024L;
            bufferSize = 0x100;
            transferFlags = 0;
        }

        /// <summary>
        /// Appends one sentence for each set bit, in the order window, credit, sending.
        /// FlagSendPending adds no text, so with only that bit set the result is the bare first
        /// sentence. The window text reads ownerLink's label.
        /// </summary>
        public string BuildWouldBlockMessage()
        {
            string _msg = "Operation would block.";
            if ((blockFlags & FlagWindowConsumed) == FlagWindowConsumed)
            {
                _msg = _msg + " The outgoing window for session '" + ownerLink.Label() + "' has been consumed.";
            }
            if ((blockFlags & FlagNoCredit) == FlagNoCredit)
            {
                _msg = _msg + " All credit for link '" + this.linkName + "' has been consumed.";
            }
            if ((blockFlags & FlagSending) == FlagSending)
            {
                _msg = _msg + " A message is already being sent (or has not yet been settled) on link '" + this.linkName + "'.";
            }
            return _msg;
        }
#endregion
#region variable declarations

        private long firstDeliveryId;
        private long remainingCredit;
        private long deliveryCount;
        private long lastSentId;
        private long lastSettledId;
        private int linkHandle;
        private int closeState;
        private int settleMode;
        private int deliveryMode;
        private string linkName;
        private long maxMessageSize;
        private string sourceAddress;
        private string targetAddress;
        private int lastErrorCode;
        private long unsettledCount;
        private bool drained;
        private long batchSize;
        private long bufferSize;
        private int transferFlags;
        private AmqpMessage currentMessage;
        private ChannelState ownerLink;
        /// <summary>
        /// Bitmask of the Flag constants; 0 means ready to send.
        /// </summary>
        private int blockFlags;
        private int sessionState;
#endregion
    }
}
