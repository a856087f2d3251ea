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
            Id.B();
            Algorithm.B();
            DigestMethod.B();
            EncryptionType.B();
            CipherValue.B();
            CarriedData.B();
            KeyInfo.CloseOpenElement();
            MgfAlgorithm.B();
            OaepParams.B();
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
                pathFormat.m("/EncryptedKey{0}");
            }
            else
            {
                pathFormat.m("/EncryptedData{0}");
            }

            XmlStreamParser parser = new XmlStreamParser(null, new object());
            parser.SetBuildDom(true);
            parser.WriteRaw(xml);
            ReadAttributeInto(parser, FormatOne(pathFormat.H(), ""), "Id", Id);
            ReadAttributeInto(parser, FormatOne(pathFormat.H(), ""), "Type", EncryptionType);
            if (!isEncryptedKey)
            {
                ReadAttributeInto(parser, FormatOne(pathFormat.H(), ""), "MimeType", MimeType);
            }

            ReadAttributeInto(parser, FormatOne(pathFormat.H(), "/EncryptionMethod"), "Algorithm", Algorithm);
            if (isEncryptedKey)
            {
                ReadAttributeInto(parser, FormatOne(pathFormat.H(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestMethod);
                ReadAttributeInto(parser, FormatOne(pathFormat.H(), "/EncryptionMethod/MGF"), "Algorithm", MgfAlgorithm);
                ReadContentInto(parser, FormatOne(pathFormat.H(), "/EncryptionMethod/OAEPparams"), OaepParams);
            }

            KeyInfo.ParseKeyInfo(null, parser, xml, FormatOne(pathFormat.H(), ""), null, false);
            ReadContentInto(parser, FormatOne(pathFormat.H(), "/CipherData/CipherValue"), CipherValue);
            if (isEncryptedKey && parser.HasNode("/EncryptedKey/ReferenceList/DataReference"))
            {
                parser.ExpectXPath("/EncryptedKey/ReferenceList");
                int count = parser.GetNodeIndex();
                for (int i = 0; i < count; i++)
                {
                    TextBuffer uri = new TextBuffer();
                    ReadAttributeInto(parser, FormatWithValue("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", uri);
                    if (uri.N() > 0)
                    {
                        if (uri.rC(0) == '#')
                        {
                            uri.rl(1);
                        }

                        ReferenceUris.PushString(uri.H());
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
                elementName.m("EncryptedKey");
            }
            else
            {
                elementName.m("EncryptedData");
            }

            TextBuffer idAttribute = new TextBuffer();
            if (Id.N() > 0)
            {
                idAttribute.m(FormatOne("Id=\"{0}\" ", Id.H()));
            }

            TextBuffer typeAttribute = new TextBuffer();
            if (EncryptionType.N() > 0)
            {
                typeAttribute.m(FormatOne("Type=\"{0}\"", EncryptionType.H()));
            }

            output.r(FormatTwo("<{0} {1}", elementName.H(), idAttribute.H()));
            if (typeAttribute.N() == 0)
            {
                output.r(FormatOne("xmlns='{0}'", XmlEncNamespace));
            }
            else
            {
                output.r(FormatTwo("xmlns='{0}' {1}", XmlEncNamespace, typeAttribute.H()));
            }

            if (!IsEncryptedKey && MimeType.N() > 0)
            {
                output.r(FormatOne(" MimeType=\"{0}\"", MimeType.H()));
            }

            output.r(" >");
            if (Algorithm.N() > 0)
            {
                if (IsEncryptedKey)
                {
                    TextBuffer algorithm = new TextBuffer();
                    algorithm.m(Algorithm.H());
                    if (XmlCryptoUtilities.CompareOrdinal(algorithm.H(), RsaOaepMgf1pUri))
                    {
                        if (XmlCryptoUtilities.CompareOrdinal(DigestMethod.H(), Sha384DigestUri) || XmlCryptoUtilities.CompareOrdinal(DigestMethod.H(), "http://www.w3.org/2001/04/xmlenc#sha512"))
                        {
                            algorithm.m(RsaOaepUri);
                        }

                        if (MgfAlgorithm.N() > 0 && !XmlCryptoUtilities.CompareOrdinal(MgfAlgorithm.H(), Mgf1Sha1Uri))
                        {
                            algorithm.m(RsaOaepUri);
                        }
                    }

                    output.r(FormatOne("<EncryptionMethod Algorithm=\"{0}\">", algorithm.H()));
                    if (DigestMethod.N() > 0 && !XmlCryptoUtilities.CompareOrdinal(DigestMethod.H(), Sha1DigestUri))
                    {
                        output.r(FormatTwo("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", "http://www.w3.org/2000/09/xmldsig#", DigestMethod.H()));
                    }

                    if (MgfAlgorithm.N() > 0 && !XmlCryptoUtilities.CompareOrdinal(MgfAlgorithm.H(), Mgf1Sha1Uri))
                    {
                        TextBuffer mgf = new TextBuffer();
                        mgf.m(FormatTwo("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", XmlEnc11Namespace, MgfAlgorithm.H()));
                        output.r(mgf.H());
                    }

                    if (OaepParams.N() > 0)
                    {
                        output.r(FormatOne("<OAEPparams>{0}</OAEPparams>", OaepParams.H()));
                    }

                    output.r("</EncryptionMethod>");
                }
                else
                {
                    output.r(FormatOne("<EncryptionMethod Algorithm='{0}'/>", Algorithm.H()));
                }
            }

            TextBuffer keyInfo = new TextBuffer();
            KeyInfo.WriteKeyInfo(keyInfo, true);
            output.r(keyInfo.H());
            output.r("<CipherData><CipherValue>");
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
                elementName.m("EncryptedKey");
            }
            else
            {
                elementName.m("EncryptedData");
            }

            output.r("</CipherValue></CipherData>");
            if (IsEncryptedKey && ReferenceUris.Count() > 0)
            {
                output.r("<ReferenceList>");
                for (int i = 0; i < ReferenceUris.Count(); i++)
                {
                    output.r(FormatOne("<DataReference URI=\"#{0}\" />", ReferenceUris.ItemAsText(i)));
                }

                output.r("</ReferenceList>");
            }

            output.r(FormatOne("</{0}>", elementName.H()));
        }

        /// <summary>
        /// Serialize the element with the cipher value.
        /// </summary>
        /// <param name="output">The output buffer.</param>
        public void WriteTo(TextBuffer output)
        {
            WriteOpeningTag(output);
            output.r(CipherValue.H());
            WriteClosingTags(output);
        }

        /// <summary>
        /// Deep clone this object.
        /// </summary>
        /// <returns>The deep copy of this object.</returns>
        public object Clone()
        {
            EncryptedDataInfo copy = new EncryptedDataInfo();
            copy.Id.m(Id.H());
            copy.Algorithm.m(Algorithm.H());
            copy.DigestMethod.m(DigestMethod.H());
            copy.MgfAlgorithm.m(MgfAlgorithm.H());
            copy.OaepParams.m(OaepParams.H());
            copy.EncryptionType.m(EncryptionType.H());
            copy.MimeType.m(MimeType.H());
            copy.CipherValue.m(CipherValue.H());
            for (int i = 0; i < ReferenceUris.Count(); i++)
            {
                copy.ReferenceUris.PushString(ReferenceUris.ItemAsText(i));
            }

            copy.CarriedData.m(CarriedData.H());
            copy.IsEncryptedKey = IsEncryptedKey;
            copy.KeyInfo.KeyId.m(KeyInfo.KeyId.H());
            copy.KeyInfo.KeyName.m(KeyInfo.KeyName.H());
            copy.KeyInfo.KeyValue.m(KeyInfo.KeyValue.H());
            copy.KeyInfo.X509Data.m(KeyInfo.X509Data.H());
            copy.KeyInfo.RetrievalType.m(KeyInfo.RetrievalType.H());
            copy.KeyInfo.RetrievalUri.m(KeyInfo.RetrievalUri.H());
            copy.KeyInfo.Transforms.m(KeyInfo.Transforms.H());
            copy.KeyInfo.CachedKeyInfo.m(KeyInfo.CachedKeyInfo.H());
            copy.KeyInfo.ExtraXml.m(KeyInfo.ExtraXml.H());
            copy.KeyInfo.IsValid = KeyInfo.IsValid;
            return copy;
        }
    }
}
