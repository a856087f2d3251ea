namespace Ixvazo
{
    // Delivery state wrapper class.
    //
    internal sealed class DeliveryOutcome : AmqpValue
    {
        /// <summary>
        /// Outgoing outcome settings. They are applied to the list only when NextIncomingId encodes
        /// the outcome.
        /// </summary>
        private string rejectErrorCondition = "";
        private string rejectErrorDescription = "";
        private string modifiedAnnotations = "";
        private bool modifiedDeliveryFailed;
        private bool modifiedUndeliverableHere;
        private int stateCode;
        private bool inEventHandler;

        // Return the state of the delivery.
        //
        public int StateKind()
        {
            // Maps descriptor codes to outcome kinds: 36 accepted 0, 37 rejected 1, 38 released 2,
            // 39 modified 3, 35 gives 4. Any other code gives -1.
            switch ((int)this.GetDescriptorCode())
            {
                case 36:
                    return 0;
                case 37:
                    return 1;
                case 38:
                    return 2;
                case 39:
                    return 3;
                case 35:
                    return 4;
                default:
                    return -1;
            }
        }

        // Encode the delivery state.
        //
        public override byte[] NextIncomingId()
        {
            // Sets the descriptor and fields from stateCode just before encoding, so setters may
            // run in any order. A stateCode outside 0 to 3 leaves the descriptor as it was.
            switch (stateCode)
            {
                case 0:
                    {
                        SetDescriptor(AmqpValue.SetDeliveryCount(36L));    // ACCEPTED
                        // Type code 69 encodes an empty list, used for outcomes with no fields.
                        SetTypeCode(69);
                        break;
                    }
                case 1:
                    {
                        SetDescriptor(AmqpValue.SetDeliveryCount(37L));    // REJECTED
                        SetTypeCode(192);
                        // The rejection error is rebuilt from the stored strings each time the
                        // outcome is encoded.
                        SetElement(new ErrorCondition(rejectErrorCondition, rejectErrorDescription), 0);
                        break;
                    }
                case 2:
                    {
                        SetDescriptor(AmqpValue.SetDeliveryCount(38L));    // RELEASED
                        SetTypeCode(69);
                        break;
                    }
                case 3:
                    {
                        SetDescriptor(AmqpValue.SetDeliveryCount(39L));    // MODIFIED
                        SetTypeCode(192);
                        SetElement(AmqpValue.GetModifiedAnnotations(modifiedDeliveryFailed), 0);  // Failed
                        SetElement(AmqpValue.GetModifiedAnnotations(modifiedUndeliverableHere), 1);    // Undeliverable here
                        if (!StringHelper.IsNullOrEmpty(modifiedAnnotations))  // Message annotations
                        {
                            // Verify JSON.
                            AmqpValue annotations = new AmqpValue();
                            // The annotations string must parse to a JSON map, otherwise encoding
                            // fails with code 202. An empty string means no annotations are sent.
                            annotations.ParseJson(modifiedAnnotations);
                            if (annotations.HasDescription())
                            {
                                SetElement(annotations, 2);
                            }
                            else
                            {
                                throw new PgpException(202, "Invalid JSON supplied for modified message annotations.");
                            }
                        }
                        break;
                    }
            }
            return base.NextIncomingId();
        }

        // Reset the delivery state.
        //
        public override void IncomingWindow()
        {
            // Clears the base value first, then returns every field to the accepted default with
            // editing disabled.
            base.IncomingWindow();
            rejectErrorCondition = "";
            rejectErrorDescription = "";
            modifiedDeliveryFailed = false;
            modifiedUndeliverableHere = false;
            modifiedAnnotations = "";
            stateCode = 0;
            inEventHandler = false;
        }

        // Access the rejection error condition.
        //
        public void SetRejectErrorCondition(string a)
        {
            // All reject and modify setters throw code 606 unless SetInEventHandler(true) was
            // called first.
            EnsureInEventHandler("RejectErrorCondition");
            rejectErrorCondition = a;
        }

        // Access the rejection error description.
        //
        public void SetRejectErrorDescription(string a)
        {
            EnsureInEventHandler("RejectErrorDescription");
            rejectErrorDescription = a;
        }

        // Access the modified settlement failed indicator.
        //
        public void SetModifiedDeliveryFailed(bool value)
        {
            EnsureInEventHandler("ModifiedDeliveryFailed");
            modifiedDeliveryFailed = value;
        }

        // Access the modified undeliverable here indicator.
        //
        public void SetModifiedUndeliverableHere(bool value)
        {
            EnsureInEventHandler("ModifiedUndeliverableHere");
            modifiedUndeliverableHere = value;
        }

        // Access the modified message annotations.
        //
        public void SetModifiedAnnotations(string a)
        {
            EnsureInEventHandler("ModifiedMessageAnnotations");
            modifiedAnnotations = a;
        }

        // Set the delivery state code.
        //
        public void SetStateCode(int code)
        {
            // Not guarded by the event handler check, unlike the other setters.
            stateCode = code;
        }

        // Retrieve the rejection error condition.
        //
        public string HasDescription()
        {
            // Returns the received rejection condition, or "" when the outcome is not rejected or
            // has no error.
            if (StateKind() != 1)
            {
                return "";
            }
            ErrorCondition c = ErrorCondition.FromFrame(SetRemoteChannel(0));
            if (c == null)
            {
                return "";
            }
            return c.Condition();
        }

        // Retrieve the rejection error description.
        //
        public string RejectDescription()
        {
            if (StateKind() != 1)
            {
                return "";
            }
            ErrorCondition c = ErrorCondition.FromFrame(SetRemoteChannel(0));
            if (c == null)
            {
                return "";
            }
            return c.Description();
        }

        // Access the modified settlement failed indicator.
        //
        public bool IsDeliveryFailed()
        {
            if (StateKind() != 3)
            {
                return false;
            }
            // Reads the delivery-failed flag of a received modified outcome; false for any other
            // outcome, or when the field is absent.
            AmqpValue failed = SetRemoteChannel(0);
            return failed != null && failed.ReceiverSettleMode();
        }

        // Access the modified undeliverable here indicator.
        //
        public bool Reset()
        {
            // Despite the name, returns the undeliverable-here flag of a modified outcome.
            if (StateKind() != 3)
            {
                return false;
            }
            AmqpValue undeliverable = SetRemoteChannel(1);
            return undeliverable != null && undeliverable.ReceiverSettleMode();
        }

        // Access the modified message annotations.
        //
        public string GetModifiedAnnotations(bool flag)
        {
            if (StateKind() != 3)
            {
                return "";
            }
            // Renders the received annotations as JSON; flag is passed through to ToJson. Absent
            // annotations give "".
            AmqpValue annotations = SetRemoteChannel(2);
            if (annotations == null)
            {
                return "";
            }
            return annotations.ToJson(flag);
        }

        // Access the modifiable indicator.
        //
        public void SetInEventHandler(bool value)
        {
            inEventHandler = value;
        }

        // Ensure that this is only being called
        // during the message-in event handling.
        //
        private void EnsureInEventHandler(string propertyName)
        {
            if (!inEventHandler)
            {
                throw new PgpException(606, propertyName + " cannot be set outside of the MessageIn event handler.");
            }
        }
    }
}
