namespace Ixvazo
{
    /// <summary>
    /// The data encryption class.
    /// </summary>
    internal sealed class DataEncryptor : AlgorithmClassifier
    {
        /// <summary>
        /// The external encryptor object.
        /// </summary>
        private NamespaceWriter externalEncryptor;

        /// <summary>
        /// The internal DES block cipher.
        /// </summary>
        private IndexedSegmentCollection desCipher;

        /// <summary>
        /// The internal AES block cipher.
        /// </summary>
        private PlainSegmentCollection aesCipher;

        /// <summary>
        /// The internal Triple DES block cipher.
        /// </summary>
        private Key192Cipher tripleDesCipher;

        /// <summary>
        /// Incoming data buffer.
        /// </summary>
        private ByteBuffer3 pendingBytes = new ByteBuffer3();

        /// <summary>
        /// Incremental result buffer.
        /// </summary>
        private TextBuffer debugBuffer = new TextBuffer();

        /// <summary>
        /// Accumulated result buffer.
        /// </summary>
        private TextBuffer resultBuffer = new TextBuffer();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DataEncryptor()
            : base(null, new object())
        {
        }

        /// <summary>
        /// Initialize the encryption session.
        /// </summary>
        /// <param name="writer">The external encryptor object.</param>
        /// <param name="key">The symmetric key.</param>
        /// <param name="algorithm">The encryption algorithm.</param>
        public void Initialize(NamespaceWriter writer, ByteBuffer3 key, string algorithm)
        {
            TextBuffer iv = new TextBuffer();
            externalEncryptor = writer;
            Algorithm.SetContent(algorithm);
            CreateIv(algorithm, iv);
            resultBuffer.ClearContent();
            debugBuffer.ClearContent();
            if (writer != null)
            {
                SetContext(((XmlCryptoUtilities)writer).GetContext());
            }

            ParseLong("Starting to encrypt data.");
            ParseLong(FormatOne("Algorithm: {0}.", algorithm));
            if (IsPlatformSecurityEnabled())
            {
                aesCipher = new PlainSegmentCollection(null, new object());
                int keySize = 128;
                if (ContainsText(Algorithm.ToText(), Aes192Name))
                {
                    keySize = 192;
                }

                if (ContainsText(Algorithm.ToText(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.SetKeySize(keySize);
                aesCipher.SetKey(key.GetBytes());
                aesCipher.SetIv(iv.ToByteArray());
                if (PopDepth())
                {
                    aesCipher.SetIncludeAuthTag(true);
                    aesCipher.SetAuthTagLength(128);
                    aesCipher.SetCipherMode(6);
                }
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.ToText(), DesName))
            {
                desCipher = new IndexedSegmentCollection(null, new object());
                desCipher.SetKey(key.GetBytes());
                desCipher.SetIv(iv.ToByteArray());
            }
            else
            {
                tripleDesCipher = new Key192Cipher(null, new object());
                tripleDesCipher.SetKey(key.GetBytes());
                tripleDesCipher.SetIv(iv.ToByteArray());
            }

            pendingBytes.AppendBytes(iv.ToByteArray(), iv.ByteCount());
        }

        /// <summary>
        /// Encrypt a UTF-8 text to be encrypted.
        /// </summary>
        /// <param name="text">The text to be encrypted.</param>
        public void GetLength(string text)
        {
            EncryptChunk(StringHelper.GetLatin1Bytes(text), false);
        }

        /// <summary>
        /// Encrypt a block of data.
        /// </summary>
        /// <param name="data">The incoming data.</param>
        public void EncryptBytes(byte[] data)
        {
            EncryptChunk(data, false);
        }

        /// <summary>
        /// Encrypt the data of a stream.
        /// </summary>
        /// <param name="input">Input data buffer.</param>
        /// <param name="output">Output data buffer.</param>
        /// <param name="writeIv">Whether to write the IV to the output first.</param>
        public void EncryptStream(ByteStream2 input, ByteStream2 output, bool writeIv)
        {
            if (IsPlatformSecurityEnabled())
            {
                if (writeIv)
                {
                    output.kG(aesCipher.GetIv());
                }

                aesCipher.SetInputSource(input);
                aesCipher.SetOutputSink(output);
                aesCipher.EncryptStream();
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.ToText(), DesName))
            {
                if (writeIv)
                {
                    output.kG(desCipher.GetIv());
                }

                desCipher.SetInputSource(input);
                desCipher.SetOutputSink(output);
                desCipher.EncryptStream();
            }
            else
            {
                if (writeIv)
                {
                    output.kG(tripleDesCipher.GetIv());
                }

                tripleDesCipher.SetInputSource(input);
                tripleDesCipher.SetOutputSink(output);
                tripleDesCipher.EncryptStream();
            }
        }

        /// <summary>
        /// Finish the encryption session.
        /// </summary>
        public void GetConfiguration()
        {
            EncryptChunk(SecurityProvider.EmptyBytes, true);
            ParseLong("Encrypting finished.");
            NotifyError(FormatOne("Encrypt result: {0}", debugBuffer.ToText()));
            debugBuffer.ClearContent();
        }

        /// <summary>
        /// Get the encrypted data. Be sure to call
        /// <see cref="GetConfiguration" /> before;
        /// otherwise, the return value is unspecified.
        /// </summary>
        /// <returns>The encrypted and base64 encoded data.</returns>
        public string GetEncryptedOutput()
        {
            AuthEncodingStream encoder = new AuthEncodingStream(null, SyncLock);
            encoder.SetFormat(1);
            encoder.SetEncoded(resultBuffer.ToByteArray());
            encoder.DecodeData();
            encoder.EncodeData();
            resultBuffer.SetContent(encoder.GetEncodedBytes());
            return resultBuffer.ToText();
        }

        private void EncryptChunk(byte[] data, bool isFinal)
        {
            byte[] encrypted = null;
            if (IsPlatformSecurityEnabled())
            {
                encrypted = aesCipher.EncryptBytes(data, isFinal);
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.ToText(), DesName))
            {
                encrypted = desCipher.EncryptBytes(data, isFinal);
            }
            else
            {
                encrypted = tripleDesCipher.EncryptBytes(data, isFinal);
            }

            if (encrypted.Length != 0)
            {
                pendingBytes.AddBytes(encrypted);
                int count = pendingBytes.ByteCount() / 3 * 3;
                TextBuffer encoded = new TextBuffer();
                ByteBuffer3 chunk = new ByteBuffer3();
                if (isFinal)
                {
                    count = pendingBytes.ByteCount();
                }

                chunk.AppendBytes(pendingBytes.GetBytes(), count);
                encoded.SetContent(StringHelper.GetAsciiString(StringHelper.ToBase64Bytes(chunk.GetBytes(), false)));
                EnsureSlotValue(pendingBytes, count);
                LogDebugText(encoded.ToText());
                if (externalEncryptor != null)
                {
                    externalEncryptor.WriteDefault(0, encoded.ToText());
                }
                else
                {
                    resultBuffer.Add(encoded.ToText());
                }
            }
        }

        private void LogDebugText(string text)
        {
            if (GetContext() != null && GetContext().GetLogLevel() == 3)
            {
                debugBuffer.Add(text);
            }
        }

        private void CreateIv(string algorithm, TextBuffer iv)
        {
            int ivLength = 0;
            if (IsPlatformSecurityEnabled())
            {
                ivLength = 128;
            }

            if (XmlCryptoUtilities.CompareOrdinal(algorithm, DesName) || XmlCryptoUtilities.CompareOrdinal(algorithm, TripleDesName))
            {
                ivLength = 64;
            }

            if (PopDepth())
            {
                ivLength = 96;
            }

            ivLength /= 8;
            iv.ClearContent();
            XmlSignatureHelper.AppendInt(iv, ivLength);
        }
    }
}
