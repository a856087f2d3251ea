namespace Ixvazo
{
    /// <summary>
    /// The KeyInfo element of an encrypted XML element.
    /// </summary>
    internal sealed class KeyInfoProcessor : XmlCryptoUtilities
    {
        /// <summary>
        /// Whether the key was loaded from the KeyInfo element.
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// KeyInfo element id.
        /// </summary>
        public TextBuffer KeyId = new TextBuffer();

        /// <summary>
        /// Key name.
        /// </summary>
        public TextBuffer KeyName = new TextBuffer();

        /// <summary>
        /// Key value.
        /// </summary>
        public TextBuffer KeyValue = new TextBuffer();

        /// <summary>
        /// X509 Data.
        /// </summary>
        public TextBuffer X509Data = new TextBuffer();

        /// <summary>
        /// RetrievalMethod type.
        /// </summary>
        public TextBuffer RetrievalType = new TextBuffer();

        /// <summary>
        /// RetrievalMethod uri.
        /// </summary>
        public TextBuffer RetrievalUri = new TextBuffer();

        /// <summary>
        /// Key transforms.
        /// </summary>
        public TextBuffer Transforms = new TextBuffer();

        /// <summary>
        /// Raw key info XML.
        /// </summary>
        public TextBuffer CachedKeyInfo = new TextBuffer();

        /// <summary>
        /// Extra XML appended to the key info content.
        /// </summary>
        public TextBuffer ExtraXml = new TextBuffer();

        /// <summary>
        /// The X509 certificates in X509Certificate.
        /// </summary>
        public ValueStack Certificates = new ValueStack();

        /// <summary>
        /// Constructor.
        /// </summary>
        public KeyInfoProcessor()
        {
            CloseOpenElement();
        }

        /// <summary>
        /// Reset this object to the initial state.
        /// </summary>
        public override void CloseOpenElement()
        {
            KeyId.ClearContent();
            KeyName.ClearContent();
            KeyValue.ClearContent();
            X509Data.ClearContent();
            RetrievalType.ClearContent();
            RetrievalUri.ClearContent();
            Transforms.ClearContent();
            CachedKeyInfo.ClearContent();
            ExtraXml.ClearContent();
            Certificates.Clear();
            IsValid = false;
        }

        /// <summary>
        /// Parse key information element.
        /// </summary>
        /// <param name="errorSink">Error distributor.</param>
        /// <param name="parser">XML provider.</param>
        /// <param name="xml">The XML text to parse.</param>
        /// <param name="parentPath">XPath of the parent element of KeyInfo.</param>
        /// <param name="certificate">Certificate to load the key into, or null.</param>
        /// <param name="reportMissingKey">Whether to report an error if neither X509Data nor KeyValue is present.</param>
        public void ParseKeyInfo(TransformProcessor errorSink, XmlStreamParser parser, string xml, string parentPath, CertificateManager2 certificate, bool reportMissingKey)
        {
            ParseLong("Parsing KeyInfo element:");
            ParseLong(xml);
            parser.SetBuildDom(true);
            parser.WriteRaw(xml);
            if (parser.HasNode(FormatTwo("{0}{1}", parentPath, "/KeyInfo/PGPData")))
            {
                throw new PgpException(602, "PGPData format is not supported.");
            }

            ReadAttributeInto(parser, FormatTwo("{0}{1}", parentPath, "/KeyInfo"), "id", KeyId);
            ReadContentInto(parser, FormatTwo("{0}{1}", parentPath, "/KeyInfo/KeyName"), KeyName);
            ReadAttributeInto(parser, FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod"), "URI", RetrievalUri);
            ReadAttributeInto(parser, FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod"), "Type", RetrievalType);
            ReadValueInto(parser, FormatTwo("{0}{1}", parentPath, "/KeyInfo/X509Data"), X509Data);
            ReadValueInto(parser, FormatTwo("{0}{1}", parentPath, "/KeyInfo/KeyValue"), KeyValue);
            if (X509Data.ByteCount() > 0)
            {
                X509Data.SetContent(FormatOne("<X509Data>{0}</X509Data>", X509Data.ToText()));
            }

            Certificates.Clear();
            string path = FormatTwo("{0}{1}", parentPath, "/KeyInfo/X509Data/X509Certificate");

            if (parser.HasNode(path))
            {
                int index = 1;
                path = FormatThreeWithIndex("{0}{1}[{2}]", parentPath, "/KeyInfo/X509Data/X509Certificate", index);
                while (parser.HasNode(path))
                {
                    parser.ExpectXPath(path);
                    Certificates.PushString(parser.GetDomText());
                    index++;
                    path = FormatThreeWithIndex("{0}{1}[{2}]", parentPath, "/KeyInfo/X509Data/X509Certificate", index);
                }
            }

            int nums = -1;
            if (parser.HasNode(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms")))
            {
                parser.ExpectXPath(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms"));
                nums = parser.GetNodeIndex();
            }

            TextBuffer path2 = new TextBuffer();
            path2.SetContent(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms"));
            int path2Length = path2.ByteCount();
            for (int i = 0; i < nums; i++)
            {
                path2.Resize(path2Length);
                path2.Add(FormatWithValue("/[{0}]", i + 1));
                parser.ExpectXPath(path2.ToText());
                string algorithm = parser.FindAttributeValue("Algorithm");
                TextBuffer transform = new TextBuffer();
                MapC14nNameToUri(algorithm, transform);
                if (Transforms.ByteCount() > 0)
                {
                    Transforms.Add(",");
                }

                Transforms.Add(transform.ToText());
            }

            if (certificate != null)
            {
                if (X509Data.ByteCount() > 0 || KeyValue.ByteCount() > 0)
                {
                    TextBuffer keyData = new TextBuffer();
                    if (X509Data.ByteCount() > 0)
                    {
                        keyData.Add(X509Data.ToText());
                    }
                    else
                    {
                        keyData.Add(KeyValue.ToText());
                    }

                    try
                    {
                        certificate.SetCertData(StringHelper.GetLatin1Bytes(keyData.ToText()));
                        certificate.SetStoreType(17);
                        certificate.SetKeyAlias("*");
                    }
                    catch (System.Exception ex)
                    {
                        if (errorSink != null)
                        {
                            errorSink.WriteTokenCode(611, "Failed to parse certificate: " + PgpException.GetExceptionMessage(ex));
                        }

                        IsValid = false;
                        return;
                    }

                    IsValid = true;
                }
                else if (reportMissingKey)
                {
                    if (errorSink != null)
                    {
                        errorSink.WriteTokenCode(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
                    }

                    IsValid = false;
                }
            }
        }

        /// <summary>
        /// Get the KeyInfo XML.
        /// </summary>
        /// <param name="output">The output buffer.</param>
        /// <param name="clearCache">Whether to clear the cached raw XML.</param>
        public void WriteKeyInfo(TextBuffer output, bool clearCache)
        {
            if (CachedKeyInfo.ByteCount() > 0)
            {
                output.SetContent(CachedKeyInfo);
                if (clearCache)
                {
                    CachedKeyInfo.ClearContent();
                }

                return;
            }

            TextBuffer openTag = new TextBuffer();
            TextBuffer closeTag = new TextBuffer();
            TextBuffer content = new TextBuffer();
            if (KeyId.ByteCount() > 0)
            {
                content.Add(FormatTwo("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", "http://www.w3.org/2000/09/xmldsig#", KeyId.ToText()));
            }
            else
            {
                openTag.Add(FormatOne("<KeyInfo xmlns=\"{0}\">", "http://www.w3.org/2000/09/xmldsig#"));
            }

            if (KeyName.ByteCount() > 0)
            {
                content.Add(FormatOne("<KeyName>{0}</KeyName>", KeyName.ToText()));
            }

            if (KeyValue.ByteCount() > 0)
            {
                content.Add(FormatOne("<KeyValue>{0}</KeyValue>", KeyValue.ToText()));
            }

            if (RetrievalUri.ByteCount() > 0 || RetrievalType.ByteCount() > 0 || Transforms.ByteCount() > 0)
            {
                content.Add("<RetrievalMethod");
                if (RetrievalUri.ByteCount() > 0)
                {
                    content.Add(FormatOne(" URI=\"{0}\"", RetrievalUri.ToText()));
                }

                if (RetrievalType.ByteCount() > 0)
                {
                    content.Add(FormatOne(" Type=\"{0}\"", RetrievalType.ToText()));
                }

                if (Transforms.ByteCount() > 0)
                {
                    content.Add(">");
                    ValueStack transformNames = new ValueStack();
                    WriteNonEmptyTokens(Transforms.ToText(), ",", transformNames);
                    if (transformNames.Count() > 0)
                    {
                        content.Add("<Transforms>");
                        for (int i = 0; i < transformNames.Count(); i++)
                        {
                            TextBuffer transformUri = new TextBuffer();
                            MapC14nNameToUri(transformNames.ItemAsText(i), transformUri);
                            content.Add(FormatOne("<Transform Algorithm=\"{0}\"></Transform>", transformUri.ToText()));
                        }

                        content.Add("</Transforms>");
                    }

                    content.Add("</RetrievalMethod>");
                }
                else
                {
                    content.Add("/>");
                }
            }

            if (X509Data.ByteCount() > 0)
            {
                content.Add(X509Data.ToText());
            }

            if (ExtraXml.ByteCount() > 0)
            {
                content.Add(ExtraXml.ToText());
            }

            closeTag.Add("</KeyInfo>");
            if (content.ByteCount() > 0)
            {
                output.Add(openTag.ToText());
                output.Add(content.ToText());
                output.Add(closeTag.ToText());
            }
        }
    }
}
