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
            KeyId.B();
            KeyName.B();
            KeyValue.B();
            X509Data.B();
            RetrievalType.B();
            RetrievalUri.B();
            Transforms.B();
            CachedKeyInfo.B();
            ExtraXml.B();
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
            if (X509Data.N() > 0)
            {
                X509Data.m(FormatOne("<X509Data>{0}</X509Data>", X509Data.H()));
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
            path2.m(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms"));
            int path2Length = path2.N();
            for (int i = 0; i < nums; i++)
            {
                path2.rq(path2Length);
                path2.r(FormatWithValue("/[{0}]", i + 1));
                parser.ExpectXPath(path2.H());
                string algorithm = parser.FindAttributeValue("Algorithm");
                TextBuffer transform = new TextBuffer();
                MapC14nNameToUri(algorithm, transform);
                if (Transforms.N() > 0)
                {
                    Transforms.r(",");
                }

                Transforms.r(transform.H());
            }

            if (certificate != null)
            {
                if (X509Data.N() > 0 || KeyValue.N() > 0)
                {
                    TextBuffer keyData = new TextBuffer();
                    if (X509Data.N() > 0)
                    {
                        keyData.r(X509Data.H());
                    }
                    else
                    {
                        keyData.r(KeyValue.H());
                    }

                    try
                    {
                        certificate.SetCertData(StringHelper.wR(keyData.H()));
                        certificate.SetStoreType(17);
                        certificate.SetKeyAlias("*");
                    }
                    catch (System.Exception ex)
                    {
                        if (errorSink != null)
                        {
                            errorSink.WriteTokenCode(611, "Failed to parse certificate: " + PgpException.w(ex));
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
            if (CachedKeyInfo.N() > 0)
            {
                output.rY(CachedKeyInfo);
                if (clearCache)
                {
                    CachedKeyInfo.B();
                }

                return;
            }

            TextBuffer openTag = new TextBuffer();
            TextBuffer closeTag = new TextBuffer();
            TextBuffer content = new TextBuffer();
            if (KeyId.N() > 0)
            {
                content.r(FormatTwo("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", "http://www.w3.org/2000/09/xmldsig#", KeyId.H()));
            }
            else
            {
                openTag.r(FormatOne("<KeyInfo xmlns=\"{0}\">", "http://www.w3.org/2000/09/xmldsig#"));
            }

            if (KeyName.N() > 0)
            {
                content.r(FormatOne("<KeyName>{0}</KeyName>", KeyName.H()));
            }

            if (KeyValue.N() > 0)
            {
                content.r(FormatOne("<KeyValue>{0}</KeyValue>", KeyValue.H()));
            }

            if (RetrievalUri.N() > 0 || RetrievalType.N() > 0 || Transforms.N() > 0)
            {
                content.r("<RetrievalMethod");
                if (RetrievalUri.N() > 0)
                {
                    content.r(FormatOne(" URI=\"{0}\"", RetrievalUri.H()));
                }

                if (RetrievalType.N() > 0)
                {
                    content.r(FormatOne(" Type=\"{0}\"", RetrievalType.H()));
                }

                if (Transforms.N() > 0)
                {
                    content.r(">");
                    ValueStack transformNames = new ValueStack();
                    WriteNonEmptyTokens(Transforms.H(), ",", transformNames);
                    if (transformNames.Count() > 0)
                    {
                        content.r("<Transforms>");
                        for (int i = 0; i < transformNames.Count(); i++)
                        {
                            TextBuffer transformUri = new TextBuffer();
                            MapC14nNameToUri(transformNames.ItemAsText(i), transformUri);
                            content.r(FormatOne("<Transform Algorithm=\"{0}\"></Transform>", transformUri.H()));
                        }

                        content.r("</Transforms>");
                    }

                    content.r("</RetrievalMethod>");
                }
                else
                {
                    content.r("/>");
                }
            }

            if (X509Data.N() > 0)
            {
                content.r(X509Data.H());
            }

            if (ExtraXml.N() > 0)
            {
                content.r(ExtraXml.H());
            }

            closeTag.r("</KeyInfo>");
            if (content.N() > 0)
            {
                output.r(openTag.H());
                output.r(content.H());
                output.r(closeTag.H());
            }
        }
    }
}
