/*
 * Holds the fields of one XML Encryption EncryptedData or EncryptedKey element. LoadFromXml fills
 * them from the element text through XPath lookups on a DOM-building parser. WriteOpeningTag and
 * WriteClosingTags serialize the element around the cipher text, so a caller can write the
 * CipherValue content separately; WriteTo joins the three parts. CloseOpenElement resets the
 * state. Clone copies the values into a new instance, and EncryptedDataDecryptor reads these
 * fields from its list entries to choose keys and algorithms.
 */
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
            // The constructor and later reuse share one starting state through the overridden
            // reset.
            CloseOpenElement();
        }

        /// <summary>
        /// Set the object to a state as if when the object is created.
        /// </summary>
        public override void CloseOpenElement()
        {
            Id.Clear();
            Algorithm.Clear();
            DigestMethod.Clear();
            EncryptionType.Clear();
            CipherValue.Clear();
            CarriedData.Clear();
            KeyInfo.CloseOpenElement();
            MgfAlgorithm.Clear();
            OaepParams.Clear();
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
            // The path format is rooted at the element name, and {0} takes a child path. For
            // example, "/EncryptionMethod" gives "/EncryptedData/EncryptionMethod", and an empty
            // string addresses the element itself.
            if (isEncryptedKey)
            {
                pathFormat.SetText("/EncryptedKey{0}");
            }
            else
            {
                pathFormat.SetText("/EncryptedData{0}");
            }

            XmlStreamParser parser = new XmlStreamParser(null, new object());
            parser.SetBuildDom(true);
            parser.WriteRaw(xml);
            ReadAttributeInto(parser, FormatOne(pathFormat.GetText(), ""), "Id", Id);
            ReadAttributeInto(parser, FormatOne(pathFormat.GetText(), ""), "Type", EncryptionType);
            // MimeType is read only for EncryptedData.
            if (!isEncryptedKey)
            {
                ReadAttributeInto(parser, FormatOne(pathFormat.GetText(), ""), "MimeType", MimeType);
            }

            ReadAttributeInto(parser, FormatOne(pathFormat.GetText(), "/EncryptionMethod"), "Algorithm", Algorithm);
            // DigestMethod, MGF and OAEPparams are nested in EncryptionMethod and are read only
            // for EncryptedKey; they feed the RSA-OAEP setup in EncryptedDataDecryptor.
            if (isEncryptedKey)
            {
                ReadAttributeInto(parser, FormatOne(pathFormat.GetText(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestMethod);
                ReadAttributeInto(parser, FormatOne(pathFormat.GetText(), "/EncryptionMethod/MGF"), "Algorithm", MgfAlgorithm);
                ReadContentInto(parser, FormatOne(pathFormat.GetText(), "/EncryptionMethod/OAEPparams"), OaepParams);
            }

            // KeyInfo is parsed with no error sink and no certificate, and with reportMissingKey
            // false, so only its text fields are filled and IsValid is left alone.
            KeyInfo.ParseKeyInfo(null, parser, xml, FormatOne(pathFormat.GetText(), ""), null, false);
            ReadContentInto(parser, FormatOne(pathFormat.GetText(), "/CipherData/CipherValue"), CipherValue);
            if (isEncryptedKey && parser.HasNode("/EncryptedKey/ReferenceList/DataReference"))
            {
                parser.ExpectXPath("/EncryptedKey/ReferenceList");
                // The value from GetNodeIndex after selecting ReferenceList serves as the loop
                // bound, and children are addressed by 1-based position.
                int count = parser.GetNodeIndex();
                for (int i = 0; i < count; i++)
                {
                    TextBuffer uri = new TextBuffer();
                    ReadAttributeInto(parser, FormatWithValue("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", uri);
                    if (uri.GetLength() > 0)
                    {
                        // A leading '#' is removed, so "#ED1" is stored as "ED1", which matches an
                        // EncryptedData Id in FindEncryptedKey; WriteClosingTags adds the '#'
                        // back.
                        if (uri.GetCharAt(0) == '#')
                        {
                            uri.RemoveStart(1);
                        }

                        ReferenceUris.PushString(uri.GetText());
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
                elementName.SetText("EncryptedKey");
            }
            else
            {
                elementName.SetText("EncryptedData");
            }

            TextBuffer idAttribute = new TextBuffer();
            // The Id attribute keeps a trailing space so that xmlns, added next, stays separated.
            // For example: <EncryptedData Id="d1" xmlns='…' Type="t" MimeType="m" >.
            if (Id.GetLength() > 0)
            {
                idAttribute.SetText(FormatOne("Id=\"{0}\" ", Id.GetText()));
            }

            TextBuffer typeAttribute = new TextBuffer();
            if (EncryptionType.GetLength() > 0)
            {
                typeAttribute.SetText(FormatOne("Type=\"{0}\"", EncryptionType.GetText()));
            }

            output.Add(FormatTwo("<{0} {1}", elementName.GetText(), idAttribute.GetText()));
            if (typeAttribute.GetLength() == 0)
            {
                output.Add(FormatOne("xmlns='{0}'", XmlEncNamespace));
            }
            else
            {
                output.Add(FormatTwo("xmlns='{0}' {1}", XmlEncNamespace, typeAttribute.GetText()));
            }

            // MimeType is written only for EncryptedData. Its leading space separates it from the
            // xmlns or Type text before it.
            if (!IsEncryptedKey && MimeType.GetLength() > 0)
            {
                output.Add(FormatOne(" MimeType=\"{0}\"", MimeType.GetText()));
            }

            output.Add(" >");
            if (Algorithm.GetLength() > 0)
            {
                if (IsEncryptedKey)
                {
                    TextBuffer algorithm = new TextBuffer();
                    algorithm.SetText(Algorithm.GetText());
                    // For RSA-OAEP-MGF1P the written URI changes to RSA-OAEP when the digest is
                    // SHA-384 or SHA-512, or when an MGF other than MGF1-SHA1 is set. MGF1P fixes
                    // MGF1 with SHA-1, so a different MGF has to use the RSA-OAEP URI.
                    if (XmlCryptoUtilities.CompareOrdinal(algorithm.GetText(), RsaOaepMgf1pUri))
                    {
                        if (XmlCryptoUtilities.CompareOrdinal(DigestMethod.GetText(), Sha384DigestUri) || XmlCryptoUtilities.CompareOrdinal(DigestMethod.GetText(), "http://www.w3.org/2001/04/xmlenc#sha512"))
                        {
                            algorithm.SetText(RsaOaepUri);
                        }

                        if (MgfAlgorithm.GetLength() > 0 && !XmlCryptoUtilities.CompareOrdinal(MgfAlgorithm.GetText(), Mgf1Sha1Uri))
                        {
                            algorithm.SetText(RsaOaepUri);
                        }
                    }

                    output.Add(FormatOne("<EncryptionMethod Algorithm=\"{0}\">", algorithm.GetText()));
                    // A SHA-1 digest is left out, and EncryptedDataDecryptor treats a missing
                    // digest as SHA1, so the result reads back the same.
                    if (DigestMethod.GetLength() > 0 && !XmlCryptoUtilities.CompareOrdinal(DigestMethod.GetText(), Sha1DigestUri))
                    {
                        output.Add(FormatTwo("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", "http://www.w3.org/2000/09/xmldsig#", DigestMethod.GetText()));
                    }

                    // MGF1-SHA1 is likewise left out, because the decryptor uses it when no MGF is
                    // given.
                    if (MgfAlgorithm.GetLength() > 0 && !XmlCryptoUtilities.CompareOrdinal(MgfAlgorithm.GetText(), Mgf1Sha1Uri))
                    {
                        TextBuffer mgf = new TextBuffer();
                        mgf.SetText(FormatTwo("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", XmlEnc11Namespace, MgfAlgorithm.GetText()));
                        output.Add(mgf.GetText());
                    }

                    if (OaepParams.GetLength() > 0)
                    {
                        output.Add(FormatOne("<OAEPparams>{0}</OAEPparams>", OaepParams.GetText()));
                    }

                    output.Add("</EncryptionMethod>");
                }
                else
                {
                    // EncryptedData writes a self-closing EncryptionMethod with the algorithm
                    // only.
                    output.Add(FormatOne("<EncryptionMethod Algorithm='{0}'/>", Algorithm.GetText()));
                }
            }

            TextBuffer keyInfo = new TextBuffer();
            // Passing true means a cached raw KeyInfo is written once and then dropped, so a
            // second serialization builds KeyInfo from the fields instead.
            KeyInfo.WriteKeyInfo(keyInfo, true);
            output.Add(keyInfo.GetText());
            // The opening part ends inside CipherValue, so the caller appends base64 cipher text
            // before calling WriteClosingTags.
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
                elementName.SetText("EncryptedKey");
            }
            else
            {
                elementName.SetText("EncryptedData");
            }

            output.Add("</CipherValue></CipherData>");
            // A ReferenceList is written only for keys that have references, and each URI gets its
            // '#' back.
            if (IsEncryptedKey && ReferenceUris.Count() > 0)
            {
                output.Add("<ReferenceList>");
                for (int i = 0; i < ReferenceUris.Count(); i++)
                {
                    output.Add(FormatOne("<DataReference URI=\"#{0}\" />", ReferenceUris.ItemAsText(i)));
                }

                output.Add("</ReferenceList>");
            }

            output.Add(FormatOne("</{0}>", elementName.GetText()));
        }

        /// <summary>
        /// Serialize the element with the cipher value.
        /// </summary>
        /// <param name="output">The output buffer.</param>
        public void WriteTo(TextBuffer output)
        {
            // The stored CipherValue text is placed between the two halves.
            WriteOpeningTag(output);
            output.Add(CipherValue.GetText());
            WriteClosingTags(output);
        }

        /// <summary>
        /// Deep clone this object.
        /// </summary>
        /// <returns>The deep copy of this object.</returns>
        public object Clone()
        {
            // The copy gets its own buffers filled from the text values, and its KeyInfo fields
            // are copied one by one, so changing the copy's buffers does not touch this instance.
            EncryptedDataInfo copy = new EncryptedDataInfo();
            copy.Id.SetText(Id.GetText());
            copy.Algorithm.SetText(Algorithm.GetText());
            copy.DigestMethod.SetText(DigestMethod.GetText());
            copy.MgfAlgorithm.SetText(MgfAlgorithm.GetText());
            copy.OaepParams.SetText(OaepParams.GetText());
            copy.EncryptionType.SetText(EncryptionType.GetText());
            copy.MimeType.SetText(MimeType.GetText());
            copy.CipherValue.SetText(CipherValue.GetText());
            for (int i = 0; i < ReferenceUris.Count(); i++)
            {
                copy.ReferenceUris.PushString(ReferenceUris.ItemAsText(i));
            }

            copy.CarriedData.SetText(CarriedData.GetText());
            copy.IsEncryptedKey = IsEncryptedKey;
            copy.KeyInfo.KeyId.SetText(KeyInfo.KeyId.GetText());
            copy.KeyInfo.KeyName.SetText(KeyInfo.KeyName.GetText());
            copy.KeyInfo.KeyValue.SetText(KeyInfo.KeyValue.GetText());
            copy.KeyInfo.X509Data.SetText(KeyInfo.X509Data.GetText());
            copy.KeyInfo.RetrievalType.SetText(KeyInfo.RetrievalType.GetText());
            copy.KeyInfo.RetrievalUri.SetText(KeyInfo.RetrievalUri.GetText());
            copy.KeyInfo.Transforms.SetText(KeyInfo.Transforms.GetText());
            copy.KeyInfo.CachedKeyInfo.SetText(KeyInfo.CachedKeyInfo.GetText());
            copy.KeyInfo.ExtraXml.SetText(KeyInfo.ExtraXml.GetText());
            copy.KeyInfo.IsValid = KeyInfo.IsValid;
            return copy;
        }
    }
}
