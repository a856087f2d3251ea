/*
 * Decrypts XML encrypted content as parse events pass through DispatchDefault, and keeps
 * EncryptedData and EncryptedKey markup out of the output. When an EncryptedData start tag
 * arrives, StartDecryption matches it to an entry in the parsed lists and obtains the session key.
 * That key is either the symmetric key given to Decrypt or one recovered by RSA from an
 * EncryptedKey using the certificate. It then initializes DataDecryptor with this object as its
 * writer. CipherValue text is fed to the decryptor, and the end tag finishes it. The plaintext
 * comes back through WriteDefault and is passed to the handler. Decrypt sets all the shared state
 * that these steps rely on.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// The internal class for the XML decryption transform.
    /// </summary>
    internal sealed class EncryptedDataDecryptor : NamespaceWriter
    {
        /// <summary>
        /// The external decryptor.
        /// </summary>
        private DefaultEncryptionHandler handler;

        /// <summary>
        /// The EncryptedData element list.
        /// </summary>
        private ObjectList encryptedDataList;

        /// <summary>
        /// The EncryptedKey element list.
        /// </summary>
        private ObjectList encryptedKeyList;

        /// <summary>
        /// The symmetric key for the decryption session.
        /// </summary>
        private ByteBuffer3 symmetricKey;

        /// <summary>
        /// The certificate to decrypt the encryption key if encrypted.
        /// </summary>
        private CertificateManager2 certificate;

        /// <summary>
        /// The last matching EncryptedData element.
        /// </summary>
        private int dataIndex;

        /// <summary>
        /// The last matching EncryptedKey element.
        /// </summary>
        private int keyIndex;

        /// <summary>
        /// If in an EncryptedKey element.
        /// </summary>
        private bool inEncryptedKey;

        /// <summary>
        /// If in an EncryptedData element.
        /// </summary>
        private bool inEncryptedData;

        /// <summary>
        /// Indicate if to decrypt the text inside the CipherValue of an EncryptedData element.
        /// </summary>
        private bool inCipherValue;

        /// <summary>
        /// The decryption session.
        /// </summary>
        private DataDecryptor decryptor = new DataDecryptor();

        /// <summary>
        /// The decrypted XML collected for debug logging.
        /// </summary>
        private TextBuffer decryptedXml = new TextBuffer();

        /// <summary>
        /// Constructor.
        /// </summary>
        public EncryptedDataDecryptor()
            : base(null, new object())
        {
        }

        /// <summary>
        /// Decrypt a XML element.
        /// </summary>
        /// <param name="encryptionHandler">The external XML transform object the receives the status and
        /// error codes.</param>
        /// <param name="dataList">The EncryptedData elements list.</param>
        /// <param name="keyList">The EncryptedKey elements list.</param>
        /// <param name="key">The symmetric key for the decryption session.</param>
        /// <param name="keyCertificate">The certificate to decrypt an EncryptedKey element.</param>
        public void Decrypt(DefaultEncryptionHandler encryptionHandler, ObjectList dataList, ObjectList keyList, ByteBuffer3 key, CertificateManager2 keyCertificate)
        {
            // The indexes start at -1, so the first fallback lookup in FindEncryptedData or
            // FindEncryptedKey takes entry 0.
            handler = encryptionHandler;
            encryptedDataList = dataList;
            encryptedKeyList = keyList;
            symmetricKey = key;
            certificate = keyCertificate;
            dataIndex = -1;
            keyIndex = -1;
            inEncryptedKey = false;
            inEncryptedData = false;
            inCipherValue = false;
            decryptedXml.Clear();
            ParseLong("Starting to decrypt EncryptedData content.");
            WriteFromSources();
            ParseLong("EncryptedData content decrypted.");
            LogDecryptedXml();
        }

        private void LogDecryptedXml()
        {
            decryptedXml.Clear();
            NotifyError("Decrypted XML:");
            NotifyError(decryptedXml.GetText());
        }

        /// <summary>
        /// Decrypt the encrypted parts in XML and remove the enc prefix.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <param name="text">XML text.</param>
        /// <param name="namespaceUri">Element namespace URI.</param>
        /// <param name="localName">Element local name.</param>
        /// <param name="qualifiedName">Element qualified name.</param>
        protected internal override void DispatchDefault(int eventType, string text, string namespaceUri, string localName, string qualifiedName)
        {
            // Event type 1 is a start tag, 0 is text and 2 is an end tag, as the start and end log
            // messages below show.
            bool skip = false;
            if (eventType == 1)
            {
                if (IsMatch(localName, "EncryptedKey", XmlEncNamespace))
                {
                    inEncryptedKey = true;
                }

                if (IsMatch(localName, "EncryptedData", XmlEncNamespace))
                {
                    inEncryptedData = true;
                    ParseLong("Found EncryptedData element start tag, starting to decrypt.");
                    StartDecryption();
                }

                // Only a CipherValue inside EncryptedData and outside any nested EncryptedKey is
                // decrypted, so the key's own CipherValue never reaches the data decryptor.
                if (IsMatch(localName, "CipherValue", XmlEncNamespace) && inEncryptedData && !inEncryptedKey)
                {
                    inCipherValue = true;
                }
            }

            if (eventType == 0 && inCipherValue)
            {
                DecryptText(text);
            }

            // skip is worked out after the start-tag flags are set and before the end-tag flags
            // are cleared, so both tags of each encrypted element and everything between them are
            // held back.
            if (inEncryptedKey || inEncryptedData)
            {
                skip = true;
            }

            if (eventType == 2)
            {
                if (IsMatch(localName, "EncryptedKey", XmlEncNamespace))
                {
                    inEncryptedKey = false;
                }

                if (IsMatch(localName, "EncryptedData", XmlEncNamespace))
                {
                    inEncryptedData = false;
                    // The final call flushes the decryptor, which writes the last plaintext and
                    // the padding or tag result through WriteDefault.
                    FinishDecryption();
                    ParseLong("Found EncryptedData element end tag, decrypt succeeded.");
                }

                if (IsMatch(localName, "CipherValue", XmlEncNamespace) && inEncryptedData && !inEncryptedKey)
                {
                    inCipherValue = false;
                }
            }

            // Only markup outside encrypted elements is passed on unchanged; decrypted content
            // reaches the handler through WriteDefault instead.
            if (!skip)
            {
                base.DispatchDefault(eventType, text, namespaceUri, localName, qualifiedName);
            }
        }

        private void StartDecryption()
        {
            TextBuffer id = new TextBuffer();
            // The Id is read from the current start tag. When the tag has no Id, FindEncryptedData
            // falls back to the next entry in list order.
            id.SetText(FindAttributeValue("Id"));
            EncryptedDataInfo data = FindEncryptedData(id.GetText());
            // The key is looked up by the Id of the matched data entry, not by the tag's Id, so a
            // sequential match still finds the right key.
            EncryptedDataInfo encryptedKey = FindEncryptedKey(data.Id.GetText());
            string text = CipherUriToAlgorithmName(data.Algorithm.GetText());
            TextBuffer digest = new TextBuffer();
            if (encryptedKey != null)
            {
                MapDigestUriToName(encryptedKey.DigestMethod.GetText(), digest);
            }

            ParseLong(FormatOne("Algorithm: {0}", text));
            ParseLong(FormatOne("DigestMethod Algorithm: {0}", digest.GetText()));
            handler.SetDefaultNamespace(text);
            // The recipient comes from the EncryptedKey's KeyName if there is a key, otherwise
            // from the EncryptedData's own KeyName when it is non-empty; if neither applies,
            // SetRecipient is not called.
            if (encryptedKey != null)
            {
                handler.SetRecipient(encryptedKey.KeyInfo.KeyName.GetText());
            }
            else if (data.KeyInfo.KeyName.GetLength() > 0)
            {
                handler.SetRecipient(data.KeyInfo.KeyName.GetText());
            }

            handler.ReadKeyEntry(data.Id.GetText(), ElementTypeToIndex(data.EncryptionType.GetText()), data.MimeType.GetText());
            // With no EncryptedKey, the symmetric key given to Decrypt is used directly.
            if (encryptedKey == null)
            {
                decryptor.Initialize(this, symmetricKey, text);
                return;
            }

            ByteBuffer3 sessionKey = new ByteBuffer3();
            ByteBuffer3 encryptedKeyBytes = new ByteBuffer3();
            bool useOaep = false;
            // CipherValue holds base64 text, which is decoded to the raw RSA input bytes.
            encryptedKeyBytes.AddText(encryptedKey.CipherValue.GetText());
            encryptedKeyBytes.Decode();
            // OAEP is enabled when the key's algorithm equals either the RSA-OAEP-MGF1P URI or the
            // RSA-OAEP URI; any other algorithm leaves it off.
            if (((SecurityProvider)this).CompareOrdinal(RsaOaepMgf1pUri, encryptedKey.Algorithm.GetText()) == 0 || ((SecurityProvider)this).CompareOrdinal(RsaOaepUri, encryptedKey.Algorithm.GetText()) == 0)
            {
                ParseLong("Using OAEP.");
                useOaep = true;
            }

            RsaOperation rsa = new RsaOperation(null, new object());
            ParseLong("Starting to decrypt SymmetricKey using input Cert. Algorithm: RSA.");
            rsa.SetUseOaep(useOaep);
            if (useOaep)
            {
                TextBuffer mgf = new TextBuffer();
                MapMgfUriToName(encryptedKey.MgfAlgorithm.GetText(), mgf);
                // An absent or unmapped MGF falls back to MGF1 with SHA-1.
                if (mgf.GetLength() == 0)
                {
                    MapMgfUriToName(Mgf1Sha1Uri, mgf);
                }

                rsa.SetMgf1HashAlgorithm(mgf.GetText());
                // OAEPparams is base64-decoded and turned by XmlSignatureHelper.EncodeHashBytes
                // into the text that SetOaepLabel takes; without it no label is set.
                if (encryptedKey.OaepParams.GetLength() > 0)
                {
                    TextBuffer oaepParams = new TextBuffer();
                    TextBuffer label = new TextBuffer();
                    oaepParams.Add(encryptedKey.OaepParams.GetText());
                    oaepParams.DecodeBase64();
                    XmlSignatureHelper.EncodeHashBytes(oaepParams.GetBytes(), oaepParams.GetLength(), label);
                    rsa.SetOaepLabel(label.GetText());
                }
            }

            rsa.SetDataBuffer(encryptedKeyBytes.GetBytes());
            // If there is no DigestMethod, SHA1 is used as the hash.
            if (digest.GetLength() > 0)
            {
                rsa.SetHashAlgorithmId(((XmlCryptoUtilities)this).DigestNameToIndex(digest.GetText()));
            }
            else
            {
                rsa.SetHashAlgorithmId(((XmlCryptoUtilities)this).DigestNameToIndex("SHA1"));
            }

            rsa.SetKeyCertificate(certificate);
            rsa.EncryptData();
            // The RSA result becomes the session key for this EncryptedData alone; symmetricKey is
            // left unchanged for later elements.
            sessionKey.SetData(rsa.GetResultData());
            ParseLong("SymmetricKey decrypted.");
            decryptor.Initialize(this, sessionKey, text);
        }

        private void FinishDecryption()
        {
            decryptor.GetPosition2();
        }

        private void DecryptText(string text)
        {
            decryptor.DecodeAndProcess(text);
        }

        private EncryptedDataInfo FindEncryptedData(string id)
        {
            // An exact Id match is tried first, but only when the Id is non-empty, and the matched
            // index is recorded. Otherwise the entry after the last one used is returned. With
            // three entries and no Ids, successive calls return entries 0, 1 and 2, then null.
            for (int i = 0; i < encryptedDataList.GetCount(); i++)
            {
                EncryptedDataInfo data = (EncryptedDataInfo)encryptedDataList.Get(i);
                if (GetLength(id) > 0 && ((SecurityProvider)this).CompareOrdinal(id, data.Id.GetText()) == 0)
                {
                    dataIndex = i;
                    return data;
                }
            }

            if (dataIndex + 1 < encryptedDataList.GetCount())
            {
                dataIndex++;
                return (EncryptedDataInfo)encryptedDataList.Get(dataIndex);
            }

            return null;
        }

        private EncryptedDataInfo FindEncryptedKey(string dataId)
        {
            // An empty data Id takes the next key in list order. Otherwise the first key whose
            // ReferenceUris contains the Id is returned; these are stored without a leading '#'.
            // An explicit match does not move keyIndex.
            if (GetLength(dataId) == 0)
            {
                if (keyIndex + 1 < encryptedKeyList.GetCount())
                {
                    keyIndex++;
                    return (EncryptedDataInfo)encryptedKeyList.Get(keyIndex);
                }

                return null;
            }

            for (int i = 0; i < encryptedKeyList.GetCount(); i++)
            {
                EncryptedDataInfo key = (EncryptedDataInfo)encryptedKeyList.Get(i);
                if (key.ReferenceUris.IndexOf(dataId) != -1)
                {
                    return key;
                }
            }

            return null;
        }

        protected internal override void FinishWrite()
        {
            // The handler is told the output is finished only after the base class has finished
            // its own write.
            base.FinishWrite();
            handler.FinishWrite();
        }

        protected internal override void WriteDefault(int code, string text)
        {
            // At log level 3 each decrypted piece is also collected in decryptedXml.
            if (((XmlCryptoUtilities)this).GetContext() != null && ((XmlCryptoUtilities)this).GetContext().GetLogLevel() == 3)
            {
                decryptedXml.Add(text);
            }

            handler.WriteDefault(code, text);
        }
    }
}
