namespace Ixvazo
{
    /// <summary>
    /// The internal <c>EncryptedType</c> element class.
    /// </summary>
    internal sealed class EncryptedDataInfo : XmlCryptoUtilities, System.ICloneable
    {
        /// <summary>
        /// If the element is an <c>EncryptedKey</c> element.
        /// </summary>
        public bool IsEncryptedKey;

        /// <summary>
        /// The <c>Id</c> attribute.
        /// </summary>
        public TextBuffer Id = new TextBuffer();

        /// <summary>
        /// The DigestMethod <c>Algorithm</c> attribute.
        /// </summary>
        public TextBuffer DigestMethod = new TextBuffer();

        /// <summary>
        /// The EncryptionMethod <c>Algorithm</c> attribute.
        /// </summary>
        public TextBuffer Algorithm = new TextBuffer();

        /// <summary>
        /// The <c>Type</c> attribute.
        /// </summary>
        public TextBuffer EncryptionType = new TextBuffer();

        /// <summary>
        /// The <c>KeyInfo</c> element.
        /// </summary>
        public KeyInfoProcessor KeyInfo = new KeyInfoProcessor();

        /// <summary>
        /// The <c>CipherValue</c> element base64 content.
        /// </summary>
        public TextBuffer CipherValue = new TextBuffer();

        /// <summary>
        /// The <c>MimeType</c> attribute.
        /// </summary>
        public TextBuffer MimeType = new TextBuffer();

        /// <summary>
        /// The EncryptionMethod mgf attribute.
        /// </summary>
        public TextBuffer MgfAlgorithm = new TextBuffer();

        /// <summary>
        /// The <c>OAEPparams</c> element.
        /// </summary>
        public TextBuffer OaepParams = new TextBuffer();

        /// <summary>
        /// The references.
        /// </summary>
        public ValueStack ReferenceUris = new ValueStack();

        /// <summary>
        /// The piece of text prepended to <c>CipherValue</c> element.
        /// </summary>
        public TextBuffer CarriedData = new TextBuffer();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EncryptedDataInfo()
        {
            CloseOpenElement();
        }

        /// <summary>
        /// Set the object to a state as if when the object is created.
        /// </summary>
        public override void CloseOpenElement()
        {
            Id.ClearContent();
            Algorithm.ClearContent();
            DigestMethod.ClearContent();
            EncryptionType.ClearContent();
            CipherValue.ClearContent();
            CarriedData.ClearContent();
            KeyInfo.CloseOpenElement();
            MgfAlgorithm.ClearContent();
            OaepParams.ClearContent();
            ReferenceUris.Clear();
            IsEncryptedKey = false;
        }

        /// <summary>
        /// Parse an encrypted type element. Recognized namespaces are XMLENC or XMLENC11.
        /// </summary>
        /// <param name="xml">The XML text of the element.</param>
        /// <param name="isEncryptedKey">True if the element to be parsed is an <c>EncryptedKey</c> element.</param>
        public void LoadFromXml(string xml, bool isEncryptedKey)
        {
            IsEncryptedKey = isEncryptedKey;
            TextBuffer pathFormat = new TextBuffer();
            if (isEncryptedKey)
            {
                pathFormat.SetContent("/EncryptedKey{0}");
            }
            else
            {
                pathFormat.SetContent("/EncryptedData{0}");
            }

            XmlStreamParser parser = new XmlStreamParser(null, new object());
            parser.SetBuildDom(true);
            parser.WriteRaw(xml);
            ReadAttributeInto(parser, FormatOne(pathFormat.ToText(), ""), "Id", Id);
            ReadAttributeInto(parser, FormatOne(pathFormat.ToText(), ""), "Type", EncryptionType);
            if (!isEncryptedKey)
            {
                ReadAttributeInto(parser, FormatOne(pathFormat.ToText(), ""), "MimeType", MimeType);
            }

            ReadAttributeInto(parser, FormatOne(pathFormat.ToText(), "/EncryptionMethod"), "Algorithm", Algorithm);
            if (isEncryptedKey)
            {
                ReadAttributeInto(parser, FormatOne(pathFormat.ToText(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestMethod);
                ReadAttributeInto(parser, FormatOne(pathFormat.ToText(), "/EncryptionMethod/MGF"), "Algorithm", MgfAlgorithm);
                ReadContentInto(parser, FormatOne(pathFormat.ToText(), "/EncryptionMethod/OAEPparams"), OaepParams);
            }

            KeyInfo.ParseKeyInfo(null, parser, xml, FormatOne(pathFormat.ToText(), ""), null, false);
            ReadContentInto(parser, FormatOne(pathFormat.ToText(), "/CipherData/CipherValue"), CipherValue);
            if (isEncryptedKey && parser.HasNode("/EncryptedKey/ReferenceList/DataReference"))
            {
                parser.ExpectXPath("/EncryptedKey/ReferenceList");
                int count = parser.GetNodeIndex();
                for (int i = 0; i < count; i++)
                {
                    TextBuffer uri = new TextBuffer();
                    ReadAttributeInto(parser, FormatWithValue("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", uri);
                    if (uri.ByteCount() > 0)
                    {
                        if (uri.GetCharAt(0) == '#')
                        {
                            uri.RemoveFirst(1);
                        }

                        ReferenceUris.PushString(uri.ToText());
                    }
                }
            }
        }

        /// <summary>
        /// Serialize the element.
        /// </summary>
        /// <param name="output">The output buffer.</param>
        public void WriteOpeningTag(TextBuffer output)
        {
            TextBuffer elementName = new TextBuffer();
            if (IsEncryptedKey)
            {
                elementName.SetContent("EncryptedKey");
            }
            else
            {
                elementName.SetContent("EncryptedData");
            }

            TextBuffer idAttribute = new TextBuffer();
            if (Id.ByteCount() > 0)
            {
                idAttribute.SetContent(FormatOne("Id=\"{0}\" ", Id.ToText()));
            }

            TextBuffer typeAttribute = new TextBuffer();
            if (EncryptionType.ByteCount() > 0)
            {
                typeAttribute.SetContent(FormatOne("Type=\"{0}\"", EncryptionType.ToText()));
            }

            output.Add(FormatTwo("<{0} {1}", elementName.ToText(), idAttribute.ToText()));
            if (typeAttribute.ByteCount() == 0)
            {
                output.Add(FormatOne("xmlns='{0}'", XmlEncNamespace));
            }
            else
            {
                output.Add(FormatTwo("xmlns='{0}' {1}", XmlEncNamespace, typeAttribute.ToText()));
            }

            if (!IsEncryptedKey && MimeType.ByteCount() > 0)
            {
                output.Add(FormatOne(" MimeType=\"{0}\"", MimeType.ToText()));
            }

            output.Add(" >");
            if (Algorithm.ByteCount() > 0)
            {
                if (IsEncryptedKey)
                {
                    TextBuffer algorithm = new TextBuffer();
                    algorithm.SetContent(Algorithm.ToText());
                    if (XmlCryptoUtilities.CompareOrdinal(algorithm.ToText(), RsaOaepMgf1pUri))
                    {
                        if (XmlCryptoUtilities.CompareOrdinal(DigestMethod.ToText(), Sha384DigestUri) || XmlCryptoUtilities.CompareOrdinal(DigestMethod.ToText(), "http://www.w3.org/2001/04/xmlenc#sha512"))
                        {
                            algorithm.SetContent(RsaOaepUri);
                        }

                        if (MgfAlgorithm.ByteCount() > 0 && !XmlCryptoUtilities.CompareOrdinal(MgfAlgorithm.ToText(), Mgf1Sha1Uri))
                        {
                            algorithm.SetContent(RsaOaepUri);
                        }
                    }

                    output.Add(FormatOne("<EncryptionMethod Algorithm=\"{0}\">", algorithm.ToText()));
                    if (DigestMethod.ByteCount() > 0 && !XmlCryptoUtilities.CompareOrdinal(DigestMethod.ToText(), Sha1DigestUri))
                    {
                        output.Add(FormatTwo("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", "http://www.w3.org/2000/09/xmldsig#", DigestMethod.ToText()));
                    }

                    if (MgfAlgorithm.ByteCount() > 0 && !XmlCryptoUtilities.CompareOrdinal(MgfAlgorithm.ToText(), Mgf1Sha1Uri))
                    {
                        TextBuffer mgf = new TextBuffer();
                        mgf.SetContent(FormatTwo("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", XmlEnc11Namespace, MgfAlgorithm.ToText()));
                        output.Add(mgf.ToText());
                    }

                    if (OaepParams.ByteCount() > 0)
                    {
                        output.Add(FormatOne("<OAEPparams>{0}</OAEPparams>", OaepParams.ToText()));
                    }

                    output.Add("</EncryptionMethod>");
                }
                else
                {
                    output.Add(FormatOne("<EncryptionMethod Algorithm='{0}'/>", Algorithm.ToText()));
                }
            }

            TextBuffer keyInfo = new TextBuffer();
            KeyInfo.WriteKeyInfo(keyInfo, true);
            output.Add(keyInfo.ToText());
            output.Add("<CipherData><CipherValue>");
        }

        /// <summary>
        /// Serialize the end-tag of the element.
        /// </summary>
        /// <param name="output">The output buffer.</param>
        public void WriteClosingTags(TextBuffer output)
        {
            TextBuffer elementName = new TextBuffer();
            if (IsEncryptedKey)
            {
                elementName.SetContent("EncryptedKey");
            }
            else
            {
                elementName.SetContent("EncryptedData");
            }

            output.Add("</CipherValue></CipherData>");
            if (IsEncryptedKey && ReferenceUris.Count() > 0)
            {
                output.Add("<ReferenceList>");
                for (int i = 0; i < ReferenceUris.Count(); i++)
                {
                    output.Add(FormatOne("<DataReference URI=\"#{0}\" />", ReferenceUris.ItemAsText(i)));
                }

                output.Add("</ReferenceList>");
            }

            output.Add(FormatOne("</{0}>", elementName.ToText()));
        }

        /// <summary>
        /// Serialize the element with the cipher value.
        /// </summary>
        /// <param name="output">The output buffer.</param>
        public void WriteTo(TextBuffer output)
        {
            WriteOpeningTag(output);
            output.Add(CipherValue.ToText());
            WriteClosingTags(output);
        }

        /// <summary>
        /// Deep clone this object.
        /// </summary>
        /// <returns>The deep copy of this object.</returns>
        public object Clone()
        {
            EncryptedDataInfo copy = new EncryptedDataInfo();
            copy.Id.SetContent(Id.ToText());
            copy.Algorithm.SetContent(Algorithm.ToText());
            copy.DigestMethod.SetContent(DigestMethod.ToText());
            copy.MgfAlgorithm.SetContent(MgfAlgorithm.ToText());
            copy.OaepParams.SetContent(OaepParams.ToText());
            copy.EncryptionType.SetContent(EncryptionType.ToText());
            copy.MimeType.SetContent(MimeType.ToText());
            copy.CipherValue.SetContent(CipherValue.ToText());
            for (int i = 0; i < ReferenceUris.Count(); i++)
            {
                copy.ReferenceUris.PushString(ReferenceUris.ItemAsText(i));
            }

            copy.CarriedData.SetContent(CarriedData.ToText());
            copy.IsEncryptedKey = IsEncryptedKey;
            copy.KeyInfo.KeyId.SetContent(KeyInfo.KeyId.ToText());
            copy.KeyInfo.KeyName.SetContent(KeyInfo.KeyName.ToText());
            copy.KeyInfo.KeyValue.SetContent(KeyInfo.KeyValue.ToText());
            copy.KeyInfo.X509Data.SetContent(KeyInfo.X509Data.ToText());
            copy.KeyInfo.RetrievalType.SetContent(KeyInfo.RetrievalType.ToText());
            copy.KeyInfo.RetrievalUri.SetContent(KeyInfo.RetrievalUri.ToText());
            copy.KeyInfo.Transforms.SetContent(KeyInfo.Transforms.ToText());
            copy.KeyInfo.CachedKeyInfo.SetContent(KeyInfo.CachedKeyInfo.ToText());
            copy.KeyInfo.ExtraXml.SetContent(KeyInfo.ExtraXml.ToText());
            copy.KeyInfo.IsValid = KeyInfo.IsValid;
            return copy;
        }
    }
}
