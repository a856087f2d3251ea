namespace Ixvazo
{
    /// <summary>
    /// This class separates the encrypted elements from non-encrypted XML elements.
    /// </summary>
    internal sealed class EncryptedElementFinder : NamespaceWriter
    {
        /// <summary>
        /// If inside an encrypted data element.
        /// </summary>
        private bool inEncryptedData;

        /// <summary>
        /// If inside an encrypted key element.
        /// </summary>
        private bool inEncryptedKey;

        /// <summary>
        /// EncryptedData element list.
        /// </summary>
        private ValueStack encryptedDataElements = new ValueStack();

        /// <summary>
        /// EncryptedKey element list.
        /// </summary>
        private ValueStack encryptedKeyElements = new ValueStack();

        /// <summary>
        /// Text of the current EncryptedData element.
        /// </summary>
        private TextBuffer dataBuffer = new TextBuffer();

        /// <summary>
        /// Text of the current EncryptedKey element.
        /// </summary>
        private TextBuffer keyBuffer = new TextBuffer();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EncryptedElementFinder()
            : base(null, new object())
        {
        }

        /// <summary>
        /// Extract the encrypted elements from result.
        /// </summary>
        /// <param name="dataElements">Encrypted data elements list.</param>
        /// <param name="keyElements">Encrypted key elements list.</param>
        public void FindEncryptedElements(ValueStack dataElements, ValueStack keyElements)
        {
            ParseLong("Finding all <EncryptedData> and <EncryptedKey> elements.");
            dataBuffer.Clear();
            keyBuffer.Clear();
            encryptedDataElements.Clear();
            encryptedKeyElements.Clear();
            inEncryptedData = false;
            inEncryptedKey = false;
            dataElements.Clear();
            keyElements.Clear();
            ProcessWithFlag(0, 0);
            WriteFromSources();
            ProcessWithFlag(100, 0);
            ParseLong(FormatWithValue("Found {0} <EncryptedData> elements.", encryptedDataElements.Count()));
            for (int i = 0; i < encryptedDataElements.Count(); i++)
            {
                dataElements.PushString(encryptedDataElements.ItemAsText(i));
                ParseLong(FormatWithValue("Encrypted Data {0}:", i));
                ParseLong(encryptedDataElements.ItemAsText(i));
            }

            ParseLong(FormatWithValue("Found {0} <EncryptedKey> elements.", encryptedKeyElements.Count()));
            for (int keyIndex = 0; keyIndex < encryptedKeyElements.Count(); keyIndex++)
            {
                keyElements.PushString(encryptedKeyElements.ItemAsText(keyIndex));
                ParseLong(FormatWithValue("Encrypted Key {0}:", keyIndex));
                ParseLong(encryptedKeyElements.ItemAsText(keyIndex));
            }

            ParseLong("Finished finding all <EncryptedData> and <EncryptedKey> elements.");
        }

        /// <summary>
        /// Override to separate the encrypted elements from non-encrypted ones.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="text">The XML text.</param>
        /// <param name="namespaceUri">The element namespace.</param>
        /// <param name="localName">The element local name.</param>
        /// <param name="qualifiedName">The element qualified name.</param>
        protected internal override void DispatchDefault(int eventType, string text, string namespaceUri, string localName, string qualifiedName)
        {
            SeekAndProcess(StringHelper.ToByteArray(text).Length, 0);
            if (eventType == 2)
            {
                if (IsMatch(localName, "EncryptedData", XmlEncNamespace))
                {
                    inEncryptedData = false;
                    dataBuffer.Add(text);
                    encryptedDataElements.PushString(dataBuffer.GetText());
                    dataBuffer.Clear();
                    return;
                }

                if (IsMatch(localName, "EncryptedKey", XmlEncNamespace))
                {
                    inEncryptedKey = false;
                    keyBuffer.Add(text);
                    encryptedKeyElements.PushString(keyBuffer.GetText());
                    keyBuffer.Clear();
                    if (inEncryptedData)
                    {
                        dataBuffer.Add(text);
                    }

                    return;
                }
            }

            if (eventType == 1)
            {
                bool isData = IsMatch(localName, "EncryptedData", XmlEncNamespace);
                bool isKey = IsMatch(localName, "EncryptedKey", XmlEncNamespace);
                if (isData)
                {
                    inEncryptedData = true;
                    dataBuffer.Add(text);
                }

                if (isKey)
                {
                    inEncryptedKey = true;
                    keyBuffer.Add(text);
                    if (inEncryptedData)
                    {
                        dataBuffer.Add(text);
                    }
                }

                if (isData | isKey)
                {
                    return;
                }
            }

            NameMap nameMap = IsPlatformSecurityEnabled();
            string currentName = ((nameMap != null) ? nameMap.GetCurrentName() : "");
            bool isCipherValue = inEncryptedData && !inEncryptedKey && eventType == 0 && IsMatch(currentName, "CipherValue", XmlEncNamespace);
            if (inEncryptedData && !isCipherValue)
            {
                dataBuffer.Add(text);
            }

            if (inEncryptedKey)
            {
                keyBuffer.Add(text);
            }
        }
    }
}
