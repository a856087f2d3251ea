/*
 * Holds one AMQP message as its header, properties, annotation, body and footer sections, together
 * with the delivery bookkeeping (session, link, send state, settlement, delivery number) that
 * travels with it. Incoming data arrives as Frame objects added through AddAnnotation;
 * DecodeSections joins their payloads, splits them into sections by descriptor, and derives
 * bodyType from the body's format code. Outgoing data goes the other way: BuildEncoded serializes
 * header, properties and body once into encodedBytes, and ReadEncoded hands that array out in
 * chunks while advancing encodedOffset. Body text is read and written through bodyType, and JSON
 * helpers convert between a compact form and the descriptor/type/value form that AmqpValue uses.
 * The property and header setters and SetBodyValueText first pass EnsureEditable, which rejects
 * edits once editState marks the message as outgoing or incoming.
 */
namespace Ixvazo
{
    using System;
    using System.Globalization;

    internal sealed class AmqpMessage : AtomBase {
#region object implementation
        /// <summary>
        /// Section descriptors as ulong values: DecodeSections routes each decoded section by
        /// comparing against them, and the body-building helpers stamp DescriptorValue,
        /// DescriptorData or DescriptorSequence onto the bodies they create.
        /// </summary>
        private const long DescriptorHeader = 0x70L;
        private const long DescriptorDeliveryAnnotations = 0x71L;
        private const long DescriptorMessageAnnotations = 0x72L;
        private const long DescriptorProperties = 0x73L;
        private const long DescriptorApplicationProperties = 0x74L;
        private const long DescriptorData = 0x75L;
        private const long DescriptorSequence = 0x76L;
        private const long DescriptorValue = 0x77L;
        private const long DescriptorFooter = 0x78L;

        private const int FieldCode2 = 0x2;
        private const int FieldCode3 = 0x3;
        private const int FieldCode4 = 0x4;
        private const int FieldCode5 = 0x5;
        private const int FieldCode6 = 0x6;

        /** constants for value types */
        private const int TypeNull = 0x0;
        private const int TypeBool = 0x1;
        private const int TypeUByte = 0x2;
        private const int TypeUShort = 0x3;
        private const int TypeUInt = 0x4;
        private const int TypeULong = 0x5;
        private const int TypeByte = 0x6;
        private const int TypeShort = 0x7;
        private const int TypeInt = 0x8;
        private const int TypeLong = 0x9;
        private const int TypeFloat = 0xa;
        private const int TypeDouble = 0xb;
        private const int TypeDecimal = 0xc;
        private const int TypeChar = 0xd;
        private const int TypeTimestamp = 0xe;
        private const int TypeUuid = 0xf;
        private const int TypeBinary = 0x10;
        private const int TypeString = 0x11;
        private const int TypeSymbol = 0x12;
        private const int TypeDescribed = 0x13;

        /// <summary>
        /// Error codes carried by PgpException and passed to the session's WriteTokenCode.
        /// </summary>
        private const int InvalidValueError = 202;
        private const int MalformedDataError = 601;
        private const int EditNotAllowedError = 605;

        /// <summary>
        /// The properties getters share one rule: with no properties section they return a fallback
        /// (0 or the empty string) and leave properties null, so reading never creates a section.
        /// </summary>
        public long GetMessageIdNumber()
        {
            return properties == null ? 0L : properties.AbsoluteExpiryTime();
        }

        public string GetCorrelationIdString()
        {
            return properties == null ? "" : properties.Source();
        }

        public string GetContentType()
        {
            return properties == null ? "" : properties.ReceiverSettleMode();
        }

        public string GetContentEncoding()
        {
            return properties == null ? "" : properties.Info();
        }

        public long GetAbsoluteExpiry()
        {
            return properties == null ? 0L : properties.UnsettledMap();
        }

        public string GetUserId()
        {
            return properties == null ? "" : properties.GroupId();
        }

        public string GetRawContent()
        {
            return rawContent;
        }

        public string GetTo()
        {
            // Unlike the other getters, this one forwards ShouldEncode() to the properties object.
            return properties == null ? "" : properties.MessageId(this.ShouldEncode());
        }

        public string GetSubject()
        {
            return properties == null ? "" : properties.ReplyTo();
        }

        public string GetReplyTo()
        {
            return properties == null ? "" : properties.MaxMessageSize();
        }

        public string GetCorrelationId()
        {
            return properties == null ? "" : properties.Subject();
        }

        public string GetGroupId()
        {
            return properties == null ? "" : properties.To();
        }

        public string GetReplyToGroupId()
        {
            return properties == null ? "" : properties.OfferedCapabilities();
        }

        /// <summary>
        /// Header getters mirror the properties ones and fall back when no header exists; here the
        /// fallback is 0.
        /// </summary>
        public long GetHeaderTtl()
        {
            return header == null ? 0L : header.HasDescription();
        }
        public bool IsDurable()
        {
            // An absent header reads as false.
            return header != null && header.Durable();
        }

        public bool IsFirstAcquirer()
        {
            return header != null && header.FirstAcquirer();
        }

        public long GetDeliveryCount()
        {
            return properties == null ? 0L : properties.Description();
        }
        public long GetHeaderTimestamp()
        {
            // Without a header this reports -1 rather than 0.
            return header == null ? ((long)-1) :  header.Ttl();
        }
        public int GetHeaderPriority()
        {
            // Without a header the priority defaults to 4.
            return header == null ? 4 : header.Info();
        }
        public bool IsEditable()
        {
            // Returns the stored flag only; whether setters may run is decided by editState in
            // EnsureEditable.
            return editable;
        }

        public void SetMessageId(long value)
        {
            // Each properties setter follows the same order: EnsureEditable throws before anything
            // changes, then a properties section is created on first use, then the value is
            // stored, so a rejected edit never leaves an empty section behind.
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetAbsoluteExpiryTime(value);
        }

        public void SetContentType(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetContentEncoding(value);
        }

        public void SetContentEncoding(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetContentType(value);
        }

        public void SetUserId(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetCorrelationId(value);
        }

        public void SetAbsoluteExpiry(long value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetCreationTime(value);
        }

        public void SetSubject(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetGroupId(value);
        }

        public void SetReplyTo(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetMessageId(value);
        }

        public void SetCorrelationId(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetReplyTo(value);
        }

        public void SetReplyToGroupId(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetReplyToGroupId(value);
        }

        public void SetTo(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetSubject(value);
        }

        public void SetGroupId(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetTo(value);
        }

        public void SetApplicationPropertiesText(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetUserId(value);
        }

        public void SetCreationTime(long value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new MessageProperties();
            }
            properties.SetGroupSequence(value);
        }
        public void SetHeaderTtl(long value)
        {
            // Header setters repeat that pattern for the header section, creating a MessageHeader
            // on the first write.
            EnsureEditable();
            if (header == null)
            {
                header = new MessageHeader();
            }
            header.SetDeliveryCount2(value);
        }

        public void SetDurable(bool value)
        {
            EnsureEditable();
            if (header == null)
            {
                header = new MessageHeader();
            }
            header.SetDurable(value);
        }

        public void SetFirstAcquirer(bool value)
        {
            EnsureEditable();
            if (header == null)
            {
                header = new MessageHeader();
            }
            header.SetFirstAcquirer(value);
        }

        public void SetDeliveryCount(long value)
        {
            EnsureEditable();
            if (header == null)
            {
                header = new MessageHeader();
            }
            header.SetTtl(value);
        }

        public void SetPriority(int value)
        {
            EnsureEditable();
            if (header == null)
            {
                header = new MessageHeader();
            }
            header.SetSenderSettleMode(value);
        }

        public void SetEditable(bool value)
        {
            // Sets only the flag reported by IsEditable; EnsureEditable does not read it.
            editable = value;
        }
        public void SetEditState(int value)
        {
            // Stores the state that EnsureEditable checks; this setter is not itself guarded, so
            // setting 0 makes a blocked message editable again.
            editState = value;
        }
#endregion
#region helper methods
        /// <summary>
        /// With no session the data is shown as hex, as under a session's defaults.
        /// The charset comes from the Content-Type only when the session's IsDecodeBinaryMessage() is true. Otherwise,
        /// or when Content-Type names no charset, the session's GetBinaryMessageEncoding() setting is used. An
        /// unsupported charset is reported through the session and the text is then decoded with
        /// the fallback branch.
        /// </summary>
        private string DecodeText(byte[] data)
        {
            string _charset = "";
            if (this.session != null && this.session.IsDecodeBinaryMessage())
            {
                var _found_charset = false;
                if (!StringHelper.IsEmpty(GetContentType()))
                {
                    // Matching is a lowercase substring search, so both "Charset=UTF-8" and
                    // "charset=\"utf-8\"" select utf8.
                    string _ct = GetContentType().ToLower(CultureInfo.InvariantCulture);
                    if (_ct.Contains("charset"))
                    {
                        // Once a charset parameter is seen, the session default below is skipped,
                        // even if the charset turns out to be unsupported.
                        _found_charset = true;
                        if (_ct.Contains("utf-8"))
                        {
                            _charset = "utf8";
                        }
                        else if (_ct.Contains("iso-8859"))
                        {
                            _charset = "8bit";
                        }
                        else
                        {
                            // _charset stays empty here, so for example "text/plain;
                            // charset=utf-16" is reported and the data is then rendered as hex.
                            this.session.WriteTokenCode(InvalidValueError,
                                    "Unsupported charset in the Content-Type: " + GetContentType());
                        }
                    }
                }
                if (!_found_charset)
                {
                    // Used when no charset parameter exists; session values other than utf8 or
                    // 8bit (compared without case) also end up as hex.
                    _charset = this.session.GetBinaryMessageEncoding().ToLower(CultureInfo.InvariantCulture);
                }
            }
            if (StringHelper.EqualsIgnoreCase("utf8", _charset))
            {
                return StringHelper.DecodeUtf8(data);
            }
            else if (StringHelper.EqualsIgnoreCase("8bit", _charset))
            {
                return StringHelper.ToText(data);
            }
            else
            {
                return StringHelper.ToHex(data);
            }
        }

        /// <summary>
        /// The accessor used is chosen by bodyType, not by the body's own format code, so bodyType
        /// has to match how the body was built.
        /// </summary>
        public string GetBodyValueText()
        {
            if (body == null)
            {
                // A missing body yields the empty string for every type.
                return "";
            }

            switch (this.bodyType)
            {
                // A null-typed body reads the same as a missing one.
                case 0: return "";
                case 1: return !body.ReceiverSettleMode() ? "false" : "true";
                case 2: return body.Reset().ToString() ?? "";
                case 3: return body.OfferedCapabilities().ToString() ?? "";
                case 4: return body.GetUint().ToString() ?? "";
                // If GetUlong yields a negative long, the cast prints it as unsigned, for example
                // -1 prints as 18446744073709551615.
                case 5: return ((ulong)body.GetUlong()).ToString() ?? "";
                case 6: return body.GetByte().ToString() ?? "";
                case 7: return body.GetShort().ToString() ?? "";
                case 8: return body.GetInt().ToString() ?? "";
                case 9: return body.GetLong().ToString() ?? "";
                // Numbers are formatted with the current culture, so the decimal separator can
                // differ between machines.
                case 10: return body.GetFloat().ToString() ?? "";
                case 11: return body.GetDouble().ToString() ?? "";
                // Decimal values are shown as hex of their raw bytes, the same form
                // SetBodyValueText expects back for type 12.
                case 12: return StringHelper.ToHex(body.GetDecimal());
                case 13: return body.GetChar().ToString() ?? "";
                case 14: return body.GetTimestamp().ToString() ?? "";
                case 15: return body.GetUuid();
                // Binary bodies go through DecodeText, so the session's charset settings decide
                // between UTF-8 text, 8-bit text and hex.
                case 16: return this.DecodeText(body.GetBinary());
                case 17: return body.AsString();
                case 18: return body.GetSymbol();
                // Described or compound bodies are rendered as JSON and then simplified.
                case 19: return GetBodyDescribedText();
                // SetBodyType, GetValueType, Reset and CopyFrom keep bodyType within 0..19, so
                // this branch is not reached through them.
                default: throw new PgpException(InvalidValueError, "Invalid value type.");
            }
        }

        /// <summary>
        /// Parses the text according to the current bodyType and replaces the whole body with a new
        /// value; types 0..18 are wrapped under DescriptorValue, and the old body is discarded
        /// rather than updated in place.
        /// </summary>
        public void SetBodyValueText(string value)
        {
            EnsureEditable();
            int _type = this.bodyType;
            switch (_type)
            {
                // Type 0 ignores the text and stores a null value.
                case 0: body = this.WrapAsAmqpValue(AmqpValue.CreateNull()); return;
                case 1:
                    {
                        var _value = this.ParseBool(value);
                        body = this.WrapAsAmqpValue(AmqpValue.GetModifiedAnnotations(_value));
                        return;
                    }

                case 2:
                    {
                        // Integer inputs are parsed as long and masked to the type's width, so
                        // out-of-range text wraps instead of failing: "300" becomes 300 & 0xff =
                        // 44.
                        var _value = (int)StringHelper.ParseLong(value) & 0xff;
                        body = this.WrapAsAmqpValue(AmqpValue.CreateUbyte(_value));
                        return;
                    }

                case 3:
                    {
                        var _value = (int)StringHelper.ParseLong(value) & 0xffff;
                        body = this.WrapAsAmqpValue(AmqpValue.SetSenderSettleMode(_value));
                        return;
                    }

                case 4:
                    {
                        // The mask keeps the low 32 bits in a long, so "-1" becomes 4294967295.
                        var _value = StringHelper.ParseLong(value) & 0xffffffff;
                        body = this.WrapAsAmqpValue(AmqpValue.SetAvailable(_value));
                        return;
                    }

                case 5:
                    {
                        var _value = this.ParseUnsignedLong(value);
                        body = this.WrapAsAmqpValue(AmqpValue.SetDeliveryCount(_value));
                        return;
                    }

                case 6:
                    {
                        var _value = (byte)(StringHelper.ParseLong(value) & 0xff);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateByte(_value));
                        return;
                    }

                case 7:
                    {
                        // "40000" passes the mask unchanged and the short cast turns it into
                        // -25536.
                        var _value = (short)(StringHelper.ParseLong(value) & 0xffff);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateShort(_value));
                        return;
                    }

                case 8:
                    {
                        // "4294967295" masks to 0xffffffff and the int cast turns it into -1.
                        var _value = (int)(StringHelper.ParseLong(value) & 0xffffffff);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateInt(_value));
                        return;
                    }

                case 9:
                    {
                        var _value = StringHelper.ParseLong(value);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateLong(_value));
                        return;
                    }

                case 10:
                    {
                        // float.Parse and double.Parse use the current culture, so the decimal
                        // separator depends on the thread's culture, and malformed text throws
                        // FormatException.
                        var _value = this.ParseFloat(value);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateFloat(_value));
                        return;
                    }

                case 11:
                    {
                        var _value = this.ParseDouble(value);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateDouble(_value));
                        return;
                    }

                case 12:
                    {
                        // Decimal and binary bodies are given as hex text and converted back to
                        // bytes.
                        var _value = StringHelper.HexToBytes(value);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateDecimal(_value));
                        return;
                    }

                case 13:
                    {
                        // Only the first character is kept; an empty string throws
                        // IndexOutOfRangeException.
                        var _value = value[0];
                        body = this.WrapAsAmqpValue(AmqpValue.CreateChar(_value));
                        return;
                    }

                case 14:
                    {
                        var _value = StringHelper.ParseLong(value);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateTimestamp(_value));
                        return;
                    }

                case 15: body = this.WrapAsAmqpValue(AmqpValue.CreateUuid(value)); return;
                case 16:
                    {
                        var _value = StringHelper.HexToBytes(value);
                        body = this.WrapAsAmqpValue(AmqpValue.CreateBinary(_value));
                        return;
                    }

                case 17: body = this.WrapAsAmqpValue(AmqpValue.CreateString(value)); return;
                case 18: body = this.WrapAsAmqpValue(AmqpValue.CreateSymbol(value)); return;
                // Type 19 takes JSON; SetBodyFromJson normalizes it and builds the body without
                // WrapAsAmqpValue.
                case 19: this.SetBodyFromJson(value); return;
                default: throw new PgpException(InvalidValueError, "Invalid value type.");
            }
        }

        public int GetBodyType()
        {
            return this.bodyType;
        }

        /// <summary>
        /// Changes only how the body is interpreted, not the body itself, and makes no
        /// EnsureEditable check.
        /// </summary>
        public void SetBodyType(int value)
        {
            // Accepts 0 (TypeNull) through 19 (TypeDescribed); for example 20 throws.
            if (value < 0 || value > AmqpMessage.TypeDescribed)
            {
                throw new PgpException(InvalidValueError, "Invalid value type.");
            }

            this.bodyType = value;
        }

        public string GetBodyDescribedText()
        {
            // Needs a non-null body; GetBodyValueText checks for that before calling here.
            return this.SimplifyDescribedValue(body.ToJson(this.ShouldEncode()));
        }

        public void SetBodyFromJson(string json)
        {
            // The body is replaced before parsing, so if NormalizeJsonBody or FromJson throws, the
            // old body is already gone and an empty AmqpValue remains.
            this.body = new AmqpValue();

            json = this.NormalizeJsonBody(json);
            this.body.FromJson(json);
        }
#endregion

#region Constructors
        public AmqpMessage() {
            Reset();
        }
        public AmqpConnection GetSession()
        {
            return session;
        }
        public ChannelState GetLink()
        {
            return link;
        }
        public LinkSendState GetSendState()
        {
            return sendState;
        }
        public int GetDeliveryState()
        {
            return deliveryState;
        }
        public void SetSession(AmqpConnection value)
        {
            session = value;
        }
        public void SetLink(ChannelState value)
        {
            link = value;
        }
        public void SetSendState(LinkSendState value)
        {
            sendState = value;
        }
        public void SetDeliveryState(int value)
        {
            deliveryState = value;
        }
        public Frame GetAnnotationAt(int index)
        {
            // Items are cast back to Frame; AddAnnotation only accepts Frame, and DecodeSections
            // reads each one's payload.
            return (Frame)annotations.Get(index);
        }
        public void AddAnnotation(Frame frame)
        {
            annotations.Add(frame);
        }
        public int GetAnnotationCount()
        {
            return annotations.GetCount();
        }
        public void SetSettled(bool value)
        {
            settled = value;
        }
        public bool IsSettled()
        {
            return settled;
        }
        public long GetDeliveryNumber()
        {
            return deliveryNumber;
        }

        public void SetDeliveryNumber(long value)
        {
            deliveryNumber = value;
        }

        /// <summary>
        /// Encoding is on when there is no session, and otherwise follows the session's IsSimplifiedJsonFormat().
        /// </summary>
        public bool ShouldEncode()
        {
            return this.session == null || this.session.IsSimplifiedJsonFormat();
        }

        /// <summary>
        /// Header and properties are rebuilt as new objects and the body is copied through Copy(),
        /// but session, link, sendState and the annotations list are shared by reference with the
        /// source.
        /// </summary>
        public void CopyFrom(AmqpMessage source)
        {
            rawContent = source.rawContent;
            // Sections missing in the source leave this message's own values in place, and
            // deliveryAnnotations, messageAnnotations, applicationProperties, footer, the encoded
            // cache, encodedOffset and editState are not copied.
            if (source.header != null)
            {
                this.header = new MessageHeader();
                header.CopyFrom(source.header);
            }
            if (source.properties != null)
            {
                this.properties = new MessageProperties();
                properties.CopyFrom(source.properties);
            }
            if (source.body != null)
            {
                body = source.body.Copy();
            }
            editable = source.editable;

            session = source.session;
            link = source.link;
            sendState = source.sendState;
            deliveryState = source.deliveryState;
            annotations = source.annotations;
            settled = source.settled;
            deliveryNumber = source.deliveryNumber;
            this.bodyType = source.bodyType;
            editable = source.editable;
        }

        /// <summary>
        /// Clears every section and the encoded cache, detaches session, link and send state, and
        /// starts a fresh annotation list, so a list shared through CopyFrom is not emptied for the
        /// other message.
        /// </summary>
        public void Reset()
        {
            header = null;
            deliveryAnnotations = null;
            messageAnnotations = null;
            properties = null;
            applicationProperties = null;
            body = null;
            this.footer = null;
            rawContent = "";
            encodedBytes = null;
            encodedOffset = 0;

            this.session = null;
            link = null;
            sendState = null;
            deliveryState = 0;
            annotations = new ObjectList();

            settled = false;
            deliveryNumber = 0;
            this.bodyType = 0;
            // A reset message is editable again, because editState 0 lets EnsureEditable pass.
            editable = true;
            editState = 0;
        }

        /// <summary>
        /// Serializes only header, properties and body, in that order, each through
        /// NextIncomingId(); annotation, application-properties and footer sections are not
        /// written.
        /// </summary>
        private byte[] BuildEncoded()
        {
            ByteBuffer4 _buffer = new ByteBuffer4();

            if (header != null)
            {
                _buffer.AppendBytes(header.NextIncomingId());
            }
            if (properties != null)
            {
                // Unless the body is binary (16), the content type and encoding slots are cleared
                // on the stored properties object itself, not on a copy.
                if (this.bodyType != 16)
                {
                    properties.SetContentType(null);
                    properties.SetContentEncoding(null);
                }

                _buffer.AppendBytes(properties.NextIncomingId());
            }
            if (body != null)
            {
                _buffer.AppendBytes(body.NextIncomingId());
            }

            return _buffer.ToArray();
        }

        public int GetEncodedOffset()
        {
            return encodedOffset;
        }

        public byte[] GetEncodedBytes()
        {
            // Built once and cached; later edits to the sections are not reflected until Reset
            // sets encodedBytes back to null.
            if (encodedBytes == null)
            {
                encodedBytes = BuildEncoded();
            }
            return encodedBytes;
        }
        public long GetEncodedLength()
        {
            return GetEncodedBytes().Length;
        }
        public long GetRemainingLength()
        {
            // Bytes not yet handed out by ReadEncoded; calling it builds the cache if needed.
            return GetEncodedLength() - encodedOffset;
        }
        /// <summary>
        /// Copies up to count bytes from the cursor into buffer starting at index 0 and advances
        /// the cursor. With 10 encoded bytes, offset 4 and count 8 it copies 6 and returns 6, and
        /// the next call returns -1.
        /// </summary>
        public int ReadEncoded(byte[] buffer, int count)
        {
            if (GetRemainingLength() <= 0)
            {
                return -1;
            }
            // The first GetRemainingLength call has already built encodedBytes, so the direct
            // field read in the copy below sees a non-null array.
            int _length = (int)((GetRemainingLength() > ((long)count)) ? count : GetRemainingLength());
            SystemUtils.CopyElements(this.encodedBytes, this.encodedOffset, buffer, 0, _length);
            this.encodedOffset += _length;
            return _length;
        }

        /// <summary>
        /// Payloads of all annotation frames are joined into one buffer, so a section may span
        /// frame boundaries; each loop pass then reads one described value and routes it by its
        /// descriptor.
        /// </summary>
        public void DecodeSections()
        {
            ByteBuffer4 _buffer = new ByteBuffer4();
            for(int i = 0; i < GetAnnotationCount(); i++)
            {
                Frame _detail = GetAnnotationAt(i);
                _buffer.AppendBytes(_detail.Payload());
            }
            // Rewinds to the start so reading begins at the first appended byte.
            _buffer.ResetPosition();

            while (_buffer.GetRemaining() > 0) {
                AmqpValue _receivedDesc = new AmqpValue();
                _receivedDesc.Deserialize(_buffer);

                // The descriptor is read from the value's Source() as an unsigned long.
                long _realDesc = _receivedDesc.Source().GetUlong();

                if (_realDesc == 0x70L) {
                    header = new MessageHeader();
                    header.CopyFrom(_receivedDesc);
                } else if (_realDesc == DescriptorDeliveryAnnotations) {
                    deliveryAnnotations = _receivedDesc;
                } else if (_realDesc == 0x72L) {
                    messageAnnotations = _receivedDesc;
                } else if (_realDesc == 0x73L) {
                    properties = new MessageProperties();
                    properties.CopyFrom(_receivedDesc);
                } else if (_realDesc == 0x74L) {
                    applicationProperties = _receivedDesc;
                } else if (_realDesc == DescriptorValue || _realDesc == 0x75L || _realDesc == DescriptorSequence) {
                    body = _receivedDesc;
                    this.bodyType = GetValueType(_receivedDesc);
                } else if (_realDesc == 0x78L) {
                    this.footer = _receivedDesc;
                } else {
                    // Any other descriptor aborts decoding; sections already assigned in earlier
                    // passes stay set.
                    throw new PgpException(MalformedDataError, "Malformed data.");
                }
            }
        }

        public string GetApplicationPropertiesText()
        {
            if (applicationProperties == null)
            {
                return "";
            }
            else
            {
                return applicationProperties.ToJson(this.ShouldEncode());
            }
        }

        /// <summary>
        /// Writes each present section as a JSON property in a fixed order: header,
        /// delivery-annotation, message-annotation, properties, application-properties,
        /// application-data (the body) and footer, leaving out any section that is absent.
        /// </summary>
        public string FormatSectionsText()
        {
            JsonWriter _json_writer = new JsonWriter(null, new object());
            _json_writer.WriteStartObject();
            if (header != null) {
                _json_writer.WritePropertyWithValue("header", header.ToJson(this.ShouldEncode()), 6);
            }
            if (deliveryAnnotations != null) {
                _json_writer.WritePropertyWithValue("delivery-annotation", deliveryAnnotations.ToJson(this.ShouldEncode()), 6);
            }
            if (messageAnnotations != null) {
                _json_writer.WritePropertyWithValue("message-annotation", messageAnnotations.ToJson(this.ShouldEncode()), 6);
            }
            if (properties != null) {
                _json_writer.WritePropertyWithValue("properties", properties.ToJson(this.ShouldEncode()), 6);
            }
            if (applicationProperties != null) {
                _json_writer.WritePropertyWithValue("application-properties", applicationProperties.ToJson(this.ShouldEncode()), 6);
            }
            if (body != null) {
                _json_writer.WritePropertyWithValue("application-data", body.ToJson(this.ShouldEncode()), 6);
            }
            if (this.footer != null) {
                _json_writer.WritePropertyWithValue("footer", this.footer.ToJson(this.ShouldEncode()), 6);
            }
            _json_writer.WriteEndObject();

            return _json_writer.GetOutputText();
        }

        /**
         * Converts a descriptor::value structure to a more compact, application friendly format
         *
         * @param json
         *            the descriptor::value structure
         */
        private string SimplifyDescribedValue(string json)
        {
            // A JsonWriter is used here as a reader: the text is loaded with SetInputText and
            // parsed by ProcessInput before the element checks.
            JsonWriter _json_reader = new JsonWriter(null, new object());

            _json_reader.SetUseMasterThread(true);

            _json_reader.SetInputText(json);
            _json_reader.ProcessInput();
            if (_json_reader.HasPendingElement("/json/descriptor")) {
                // this might be a descriptor::value scenario
                if (!_json_reader.HasPendingElement("/json/type")) {
                    // no explicit type, just descriptor =  content, so transform in value
                    _json_reader.SetFilterPath("/json/value");
                    // Returns what GetErrorMessage yields once the filter is narrowed to
                    // /json/value.
                    return _json_reader.GetErrorMessage();
                } else {
                    _json_reader.SetFilterPath("/json/descriptor");
                    string _descriptor = _json_reader.GetBufferedText();

                    // With an explicit type, the descriptor's text followed by a comma is located
                    // by ordinal search in the original JSON, and the substrings on either side
                    // are joined, which removes that text and its comma.
                    int _descriptor_index = json.IndexOf(_descriptor + ",", StringComparison.Ordinal);

                    return StringHelper.Substring(json, 0, _descriptor_index) + StringHelper.Substring(json, _descriptor_index + _descriptor.Length + 1);
                }
            } else
            {
                return json;
            }
        }
        /// <summary>
        /// Turns the caller's JSON into the descriptor/type/value object that AmqpValue.FromJson
        /// reads. Input with a json/type element keeps its type and value; anything else is treated
        /// as a bare scalar.
        /// </summary>
        private string NormalizeJsonBody(string json)
        {
            JsonWriter _json_reader = new JsonWriter(null, new object());
            _json_reader.ApplyConfig("ShowXTextForComplexElement=true");
            _json_reader.SetUseMasterThread(true);

            _json_reader.SetInputText(json);
            _json_reader.ProcessInput();
            JsonWriter _json_writer = new JsonWriter(null, new object());
            _json_writer.WriteStartObject();
            if (_json_reader.IsKnownName("json/type"))
            {
                string _fld_type = _json_reader.GetErrorMessage();
                // The type picks the descriptor: "list" gets DescriptorSequence, "binary" gets
                // DescriptorData, and any other type, for example "int", gets DescriptorValue.
                if (_fld_type.Equals("list"))
                    this.WriteDescriptor(_json_writer, DescriptorSequence);
                else if (_fld_type.Equals("binary"))
                    this.WriteDescriptor(_json_writer, 0x75L);
                else
                    this.WriteDescriptor(_json_writer, DescriptorValue);

                _json_writer.WritePropertyWithValue("type", _fld_type, 6);

                _json_reader.SetFilterPath("/json/value");
                _json_writer.WritePropertyWithValue("value", _json_reader.GetErrorMessage(), 6);
            } else {
                this.WriteDescriptor(_json_writer, DescriptorValue);
                _json_reader.SetFilterPath("/");
                // Reads the root token kind: 5 is written as a null value, 4 as a boolean holding
                // the original text, and 2 as a string; any other kind throws InvalidValueError.
                int _token = _json_reader.OpenRecordFile();
                if (_token == 5) {
                    this.WriteTypedValue(_json_writer, "null", "null", 5);
                } else if (_token == 4) {
                    this.WriteTypedValue(_json_writer, "boolean", json, 4);
                } else if (_token == 2) {
                    this.WriteTypedValue(_json_writer, "string", json, 6);
                } else {
                    throw new PgpException(InvalidValueError, "Invalid JSON.");
                }
            }
            _json_writer.WriteEndObject();

            return _json_writer.GetOutputText();
        }
        /// <summary>
        /// Writes a nested object holding the descriptor as a ulong-typed value and stores it under
        /// the "descriptor" key of writer; callers write it before the type and value properties.
        /// </summary>
        private void WriteDescriptor(JsonWriter writer, long descriptor) {
            JsonWriter _json_writer = new JsonWriter(null, new object());
            _json_writer.WriteStartObject();
            _json_writer.WritePropertyWithValue("type", "ulong", 2);
            _json_writer.WritePropertyWithValue("value", descriptor.ToString() ?? "", 3);
            _json_writer.WriteEndObject();
            writer.WritePropertyWithValue("descriptor", _json_writer.GetOutputText(), 6);
        }
        /// <summary>
        /// valueKind is passed straight to WritePropertyWithValue for the value property, while the
        /// type is always written with kind 2.
        /// </summary>
        private void WriteTypedValue(JsonWriter writer, string type, string value, int valueKind) {
            writer.WritePropertyWithValue("type", type, 2);
            writer.WritePropertyWithValue("value", value, valueKind);
        }
        /// <summary>
        /// Edit guard called by the setters before any change: editState 1 and 2 throw with
        /// separate messages, and any other value passes.
        /// </summary>
        private void EnsureEditable()
        {
            if (this.editState == 1)
            {
                throw new PgpException(EditNotAllowedError, "Outgoing messages cannot be edited.");
            }
            else if (this.editState == 2)
            {
                throw new PgpException(EditNotAllowedError, "Incoming messages cannot be edited.");
            }
        }

        /// <summary>
        /// Builds the body wrapper: a new AmqpValue whose descriptor is DescriptorValue (made
        /// through AmqpValue.SetDeliveryCount) and whose type and content come from the given
        /// value's MaxMessageSize() and HasError(). The argument itself is not stored.
        /// </summary>
        private AmqpValue WrapAsAmqpValue(AmqpValue value)
        {
            AmqpValue _comp = new AmqpValue();
            _comp.SetDescriptor(AmqpValue.SetDeliveryCount(DescriptorValue));
            _comp.SetType(value.MaxMessageSize());
            _comp.SetContent(value.HasError());
            return _comp;
        }
        private float ParseFloat(string text) {
            return float.Parse(text);
        }
        private double ParseDouble(string text) {
            return double.Parse(text);
        }
        private bool ParseBool(string text) {
            return bool.Parse(text);
        }

        /// <summary>
        /// Empty text gives 0; values above long.MaxValue wrap in an unchecked context, for example
        /// "18446744073709551615" becomes -1.
        /// </summary>
        private long ParseUnsignedLong(string text) {
            if (StringHelper.IsEmpty(text)) {
                return 0L;
            }

            return (long)ulong.Parse(text);
        }

        /// <summary>
        /// Maps the format code from MaxMessageSize() to a type constant. Several codes share a
        /// type, for example 0xb1 and 0xa1 both give TypeString, and any unlisted code gives
        /// TypeDescribed, so the result stays within 0..19.
        /// </summary>
        private int GetValueType(AmqpValue value)
        {
            switch (value.MaxMessageSize())
            {
                case 0x40: return 0;
                case 0x41:
                case 0x42:
                case 0x56: return 1;
                case 0x50: return 2;
                case 0x60: return 3;
                case 0x52:
                case 0x70:
                case 0x43: return 4;
                case 0x53:
                case 0x80:
                case 0x44: return 5;
                case 0x51: return 6;
                case 0x61: return 7;
                case 0x54:
                case 0x71: return 8;
                case 0x55:
                case 0x81: return 9;
                case 0x72: return 0xa;
                case 0x82: return 0xb;
                case 0x74:
                case 0x94:
                case 0x84: return AmqpMessage.TypeDecimal;
                case 0x73: return AmqpMessage.TypeChar;
                case 0x98: return AmqpMessage.TypeUuid;
                case 0x83: return AmqpMessage.TypeTimestamp;
                case 0xb0:
                case 0xa0: return 0x10;
                case 0xb3:
                case 0xa3: return 0x12;
                case 0xb1:
                case 0xa1: return AmqpMessage.TypeString;
                default: return AmqpMessage.TypeDescribed;
            }
        }
#endregion
#region variable declarations
        /// <summary>
        /// Returned by GetRawContent and copied by CopyFrom; Reset sets it to the empty string.
        /// </summary>
        private string rawContent;
        /// <summary>
        /// Encoded form cached by GetEncodedBytes; null means it has not been built yet.
        /// </summary>
        private byte[] encodedBytes;
        /// <summary>
        /// Read cursor into encodedBytes, advanced by ReadEncoded and reset to 0 by Reset.
        /// </summary>
        private int encodedOffset;
        /// <summary>
        /// Frames added by AddAnnotation; Reset replaces this list with a new one.
        /// </summary>
        private ObjectList annotations = new ObjectList();
        private AmqpConnection session;
        private ChannelState link;
        private LinkSendState sendState;
        private int deliveryState;

        private MessageHeader header;
        private AmqpValue deliveryAnnotations;
        private AmqpValue messageAnnotations;
        private MessageProperties properties;
        private AmqpValue applicationProperties;
        private AmqpValue body;
        private AmqpValue footer;

        private bool settled;
        private bool editable = true;
        private long deliveryNumber;

        /// <summary>
        /// One of the Type constants, 0..19; it selects how the body is read and written as text.
        /// </summary>
        private int bodyType;
        /// <summary>
        /// 0 allows edits; 1 and 2 block them in EnsureEditable.
        /// </summary>
        private int editState;
#endregion
    }
}
