namespace Ixvazo
{
    /// <summary>
    /// A class for parsing and storing the contents from a
    /// PKCS7 encoded message.
    /// </summary>
    internal sealed class CmsMessageReader
    {
        /// <summary>
        /// Receiver of the recipient entries found in the message.
        /// </summary>
        private IBlockWriter keyWriter;
        /// <summary>
        /// The decoded PKCS7 data.
        /// </summary>
        private ContentInfo contentInfo;
        /// <summary>
        /// Message data not yet consumed by the decoder.
        /// </summary>
        private byte[] pending = new byte[0];
        /// <summary>
        /// Hashtable containing the alias for the different type of data
        /// in the X.509 certificates.
        /// </summary>
        protected internal System.Collections.Hashtable oidNames = new
            System.Collections.Hashtable();
        /// <summary>
        /// When set, the content algorithm OID is passed on unmapped.
        /// </summary>
        private bool unwrapKeys;
        /// <summary>
        /// Stripper to strip encapsulation data from input data.
        /// </summary>
        private PemBlockReader pemReader = new PemBlockReader();

        /// <summary>
        /// The constructor of the class.
        /// </summary>
        /// <param name="keyWriter">the receiver of the recipient entries</param>
        internal CmsMessageReader(IBlockWriter keyWriter)
        {
            // Names for issuer attribute OIDs; any OID not listed here is shown as the raw dotted
            // string.
            this.keyWriter = keyWriter;

            contentInfo = new ContentInfo();
            //Fill in the hashtable with the names of the different type of data
            //in the X.509 certificates
            DictionaryHelper.SetValue(oidNames, "1.2.840.113549.1.9.1", "E");
            DictionaryHelper.SetValue(oidNames, "2.5.4.3", "CN");
            DictionaryHelper.SetValue(oidNames, "2.5.4.6", "C");
            DictionaryHelper.SetValue(oidNames, "2.5.4.7", "L");
            DictionaryHelper.SetValue(oidNames, "2.5.4.8", "S");
            DictionaryHelper.SetValue(oidNames, "2.5.4.9", "STREET");
            DictionaryHelper.SetValue(oidNames, "2.5.4.10", "O");
            DictionaryHelper.SetValue(oidNames, "2.5.4.11", "OU");
            DictionaryHelper.SetValue(oidNames, "2.5.4.12", "T");
            DictionaryHelper.SetValue(oidNames, "2.5.4.17", "PostalCode");
        }

        /// <summary>
        /// Sets whether the content algorithm OID is passed on unmapped.
        /// </summary>
        /// <param name="value">
        /// TRUE to pass on the raw OID, else FALSE
        /// </param>
        public void SetUnwrapKeys(bool value)
        {
            unwrapKeys = value;
        }

        /// <summary>
        /// Function that parses data from an input stream.
        /// </summary>
        /// <param name="name">the name of the message</param>
        /// <param name="input">the inputstream to parse</param>
        public void Decrypt(string name, ByteStream2 input)
        {
            //Create a buffer
            Base64Decoder decoder = null;
            bool checkFormat = true;
            int length = 0;
            int offset = 0;
            byte[] readBuffer = new byte[4096];
            byte[] buffer = readBuffer;
            try
            {
                // Each chunk is run through PEM stripping, format detection and Base64 decoding
                // before the ASN.1 parse.
                while ((length = input.Read(readBuffer)) > 0)
                {
                    buffer = readBuffer;
                    offset = 0;
                    // Strips the input of the header and footer
                    // returns a new offset that determines where the data starts
                    if (pemReader.Feed(buffer, 0, length))
                    {
                        buffer = pemReader.GetOutputBuffer();
                        offset = pemReader.GetOutputOffset();
                        length = pemReader.GetOutputLength();
                        // Only once the PEM header has been seen is the body treated as Base64;
                        // this also turns off the text heuristic.
                        if (decoder == null && pemReader.IsInBody())
                        {
                            checkFormat = false;
                            decoder = new Base64Decoder();
                        }
                    }

                    // The text check runs once, on the first chunk only; if that chunk looks
                    // binary, the whole stream is parsed as raw DER.
                    if (checkFormat)
                    {
                        if (SmimeMessageFilter.LooksLikeText(buffer, offset, length))
                        {
                            decoder = new Base64Decoder();
                        }
                        checkFormat = false;
                    }

                    if (decoder != null)
                    {
                        // Run the data through the Radix64 decoder
                        buffer = decoder.Decode(buffer, offset, length);
                        length = buffer.Length;
                    }

                    this.Parse(buffer, 0, length);
                    // Reading stops once the recipient list is fully decoded; the encrypted
                    // content after it is never read.
                    if (contentInfo.Body.Value is EnvelopedData && ((Asn1Sequence)
                        ((EnvelopedData)contentInfo.Body.Value).RecipientInfos).complete)
                    {
                        //Decrypt the encrypted data, once
                        this.ProcessRecipients();
                        break;
                    }
                }
            }
            catch (System.IO.IOException ioException)
            {
                throw new PgpException(ioException);
            }
        }

        /// <summary>
        /// Private function for decryption of data.
        /// </summary>
        private void ProcessRecipients()
        {
            try
            {
                EnvelopedData enveloped = (EnvelopedData)contentInfo.Body.Value;
                // Only enveloped content of type id-data is accepted.
                if (!enveloped.EncryptedContent.ContentType.Value.Equals("1.2.840.113549.1.7.1"))
                {
                    throw new PgpException(ErrorCodes.ErrorCode193,
                        "Unrecognized encrypted content type.");
                }
                if (enveloped.RecipientInfos.ChildCount() == 0)
                {
                    throw new PgpException(ErrorCodes.ErrorCode192,
                        "No RecipientInfos specified!");
                }

                for (int index = 0; index < enveloped.RecipientInfos.ChildCount(); index++)
                {
                    // The key id, the serial and the issuer are taken from each recipient; the
                    // serial is turned into upper-case text.
                    byte[] keyId = ((RecipientInfo)
                        enveloped.RecipientInfos.GetChild(index)).SubjectKeyId.content;
                    string serial = StringHelper.ToHex(((RecipientInfo)
                        enveloped.RecipientInfos.GetChild(index)).IssuerAndSerial.SerialNumber.content).ToUpper(System.Globalization
                        .CultureInfo.InvariantCulture);
                    ObjectList names = ((RecipientInfo)
                        enveloped.RecipientInfos.GetChild(index)).IssuerAndSerial.IssuerName.Rdns.Items;
                    string issuer = "";
                    for (int nameIndex = 0; nameIndex < names.GetCount(); nameIndex++)
                    {
                        ObjectList attributes = ((RelativeDistinguishedName)names.Get(nameIndex)).Items;
                        for (int attributeIndex = 0; attributeIndex < attributes.GetCount(); attributeIndex++)
                        {
                            AttributeTypeAndValue attribute = (AttributeTypeAndValue)attributes.Get(attributeIndex);
                            string type = attribute.AttributeType.Value;
                            string value = "";
                            // Tag 30 is a BMPString, decoded as UTF-16BE; tag 12 is a UTF8String;
                            // any other tag goes through the default decoding.
                            if (attribute.AttributeValue.expectedTag == 30)
                            {
                                value = StringHelper.Decode(attribute.AttributeValue.content, "UTF-16BE");
                            }
                            else if (attribute.AttributeValue.expectedTag == 12)
                            {
                                value = StringHelper.DecodeUtf8(attribute.AttributeValue.content);
                            }
                            else
                            {
                                value = StringHelper.GetString(attribute.AttributeValue.content);
                            }

                            if (DictionaryHelper.Get(oidNames, type) != null)
                            {
                                type = (string)DictionaryHelper.Get(oidNames, type);
                            }

                            // Each attribute is put in front of what is already there, so the
                            // issuer is listed in reverse order, one attribute per CRLF-separated
                            // line.
                            issuer = type + "=" + value + (issuer.Length > 0 ? "\r\n" + issuer : issuer);
                        }
                    }

                    string algorithm = enveloped.EncryptedContent.EncryptionAlgorithm.Algorithm.Value;
                    if (!unwrapKeys)
                    {
                        Asn1Sequence parameters = enveloped.EncryptedContent.EncryptionAlgorithm.Parameters;
                        int keyBits = 0;
                        // The RC2 key size is only read when explicit parameters are present;
                        // otherwise 0 is passed to the mapping.
                        if (parameters.IsIncludeHeader() && parameters is Rc2Parameters)
                        {
                            keyBits = ((Rc2Parameters)parameters).GetKeyBits();
                        }

                        algorithm = SmimeMessageFilter.MapAlgorithmOid(enveloped.EncryptedContent.EncryptionAlgorithm.Algorithm.Value, keyBits);
                    }

                    this.keyWriter.WriteBlockEntry(issuer, serial, StringHelper.ToHex(keyId).ToUpper(System.Globalization
                        .CultureInfo.InvariantCulture), algorithm);
                }
            }
            catch (System.Exception ex)
            {
                // Every failure, including a PgpException, is rewrapped as an EncodingException;
                // the original code is kept only in the message text.
                string failureReason =
                    "Unable to decrypt message: get recipient info - " +
                    PgpException.GetMessage(ex);
                if (ex is PgpException)
                {
                    failureReason += " (Code " +
                        ((PgpException)ex).GetErrorCode().ToString() + ")";
                }
                throw new EncodingException(ErrorCodes.ErrorCode192, failureReason);
            }
        }

        /// <summary>
        /// Private function for decoding encrypted or signed data.
        /// </summary>
        private int Parse(byte[] data, int offset, int length)
        {
            // Bytes left over from earlier calls are put in front of the new data, because the
            // decoder may stop partway through an element.
            byte[] combined = new byte[pending.Length + length];
            SystemUtils.CopyElements(pending, 0, combined, 0, pending.Length);
            SystemUtils.CopyElements(data, offset, combined, pending.Length, length);
            int consumed = this.contentInfo.DecodeFrom(combined, 0);
            // Whatever the decoder did not consume is kept for the next call.
            this.pending = new byte[combined.Length - consumed];
            SystemUtils.CopyElements(combined, consumed, this.pending, 0, combined.Length - consumed);
            return consumed;
        }
    }
}
