/*
 * Holds the ds:KeyInfo child of an encrypted element. ParseKeyInfo reads it through XPath lookups
 * relative to the parent path into text fields, collects the X509Certificate texts, and joins
 * RetrievalMethod transform names with commas. When a certificate object is given, it loads
 * X509Data or KeyValue into it and sets IsValid. WriteKeyInfo serializes the fields back and
 * prefers cached raw XML when there is any. CloseOpenElement resets every field, and
 * EncryptedDataInfo uses this class for both parsing and writing.
 */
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
            // The constructor starts from the same cleared state as a reset.
            CloseOpenElement();
        }

        /// <summary>
        /// Reset this object to the initial state.
        /// </summary>
        public override void CloseOpenElement()
        {
            KeyId.Clear();
            KeyName.Clear();
            KeyValue.Clear();
            X509Data.Clear();
            RetrievalType.Clear();
            RetrievalUri.Clear();
            Transforms.Clear();
            CachedKeyInfo.Clear();
            ExtraXml.Clear();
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
            // PGPData is rejected with code 602 before any field is read.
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
            // Only X509Data is wrapped in its element tags here, so it can be passed as a whole
            // element to SetCertData and written as it stands by WriteKeyInfo. KeyValue is stored
            // as content and wrapped later.
            if (X509Data.GetLength() > 0)
            {
                X509Data.SetText(FormatOne("<X509Data>{0}</X509Data>", X509Data.GetText()));
            }

            Certificates.Clear();
            string path = FormatTwo("{0}{1}", parentPath, "/KeyInfo/X509Data/X509Certificate");

            // Certificates are read by 1-based index until an index is missing. With [1] to [3]
            // present, three entries are stored and the loop stops at [4].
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

            // -1 keeps the transform loop from running when there is no Transforms element.
            int nums = -1;
            if (parser.HasNode(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms")))
            {
                parser.ExpectXPath(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms"));
                nums = parser.GetNodeIndex();
            }

            TextBuffer path2 = new TextBuffer();
            path2.SetText(FormatTwo("{0}{1}", parentPath, "/KeyInfo/RetrievalMethod/Transforms"));
            int path2Length = path2.GetLength();
            for (int i = 0; i < nums; i++)
            {
                // Cutting back to the saved length each time keeps the index suffix from piling
                // up: …/Transforms/[1], then …/Transforms/[2].
                path2.SetLength(path2Length);
                path2.Add(FormatWithValue("/[{0}]", i + 1));
                parser.ExpectXPath(path2.GetText());
                string algorithm = parser.FindAttributeValue("Algorithm");
                TextBuffer transform = new TextBuffer();
                MapC14nNameToUri(algorithm, transform);
                // Mapped names are joined with commas, for example "a,b"; WriteKeyInfo splits on
                // the comma and maps each name again.
                if (Transforms.GetLength() > 0)
                {
                    Transforms.Add(",");
                }

                Transforms.Add(transform.GetText());
            }

            // Key loading happens only when a certificate object is given; X509Data is preferred
            // over KeyValue when both exist.
            if (certificate != null)
            {
                if (X509Data.GetLength() > 0 || KeyValue.GetLength() > 0)
                {
                    TextBuffer keyData = new TextBuffer();
                    if (X509Data.GetLength() > 0)
                    {
                        keyData.Add(X509Data.GetText());
                    }
                    else
                    {
                        keyData.Add(KeyValue.GetText());
                    }

                    // The key XML bytes go to the certificate with store type 17 and alias "*".
                    try
                    {
                        certificate.SetCertData(StringHelper.GetBytes(keyData.GetText()));
                        certificate.SetStoreType(17);
                        certificate.SetKeyAlias("*");
                    }
                    catch (System.Exception ex)
                    {
                        if (errorSink != null)
                        {
                            errorSink.WriteTokenCode(611, "Failed to parse certificate: " + PgpException.GetMessage(ex));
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
            // Cached raw XML wins over the fields and is handed out through Assign without being
            // rebuilt.
            if (CachedKeyInfo.GetLength() > 0)
            {
                output.Assign(CachedKeyInfo);
                if (clearCache)
                {
                    CachedKeyInfo.Clear();
                }

                return;
            }

            TextBuffer openTag = new TextBuffer();
            TextBuffer closeTag = new TextBuffer();
            TextBuffer content = new TextBuffer();
            // With an Id, the opening tag goes into content, so the element is always written.
            // Without an Id, it goes into openTag, and nothing is written unless some child
            // exists; with all fields empty, output stays as it was.
            if (KeyId.GetLength() > 0)
            {
                content.Add(FormatTwo("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", "http://www.w3.org/2000/09/xmldsig#", KeyId.GetText()));
            }
            else
            {
                openTag.Add(FormatOne("<KeyInfo xmlns=\"{0}\">", "http://www.w3.org/2000/09/xmldsig#"));
            }

            if (KeyName.GetLength() > 0)
            {
                content.Add(FormatOne("<KeyName>{0}</KeyName>", KeyName.GetText()));
            }

            if (KeyValue.GetLength() > 0)
            {
                content.Add(FormatOne("<KeyValue>{0}</KeyValue>", KeyValue.GetText()));
            }

            // RetrievalMethod is written if any of URI, Type or Transforms is present.
            if (RetrievalUri.GetLength() > 0 || RetrievalType.GetLength() > 0 || Transforms.GetLength() > 0)
            {
                content.Add("<RetrievalMethod");
                if (RetrievalUri.GetLength() > 0)
                {
                    content.Add(FormatOne(" URI=\"{0}\"", RetrievalUri.GetText()));
                }

                if (RetrievalType.GetLength() > 0)
                {
                    content.Add(FormatOne(" Type=\"{0}\"", RetrievalType.GetText()));
                }

                // With transforms the element gets children and an end tag; without them it closes
                // itself with "/>".
                if (Transforms.GetLength() > 0)
                {
                    content.Add(">");
                    ValueStack transformNames = new ValueStack();
                    WriteNonEmptyTokens(Transforms.GetText(), ",", transformNames);
                    // If splitting yields no names, RetrievalMethod is closed without a Transforms
                    // child.
                    if (transformNames.Count() > 0)
                    {
                        content.Add("<Transforms>");
                        for (int i = 0; i < transformNames.Count(); i++)
                        {
                            TextBuffer transformUri = new TextBuffer();
                            MapC14nNameToUri(transformNames.ItemAsText(i), transformUri);
                            content.Add(FormatOne("<Transform Algorithm=\"{0}\"></Transform>", transformUri.GetText()));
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

            // X509Data was already wrapped in ParseKeyInfo, so it is appended as it stands.
            if (X509Data.GetLength() > 0)
            {
                content.Add(X509Data.GetText());
            }

            // ExtraXml comes after every other child and just before the closing tag.
            if (ExtraXml.GetLength() > 0)
            {
                content.Add(ExtraXml.GetText());
            }

            closeTag.Add("</KeyInfo>");
            if (content.GetLength() > 0)
            {
                output.Add(openTag.GetText());
                output.Add(content.GetText());
                output.Add(closeTag.GetText());
            }
        }
    }
}
