namespace Ixvazo
{
    /// <summary>
    /// The data decryption internal class.
    /// </summary>
    internal sealed class DataDecryptor : AlgorithmClassifier
    {
        /// <summary>
        /// State indicating waiting for first data block arrives and decide the IV.
        /// </summary>
        private const int StateWaitingForIv = 0;

        /// <summary>
        /// State indicating decrypting the data.
        /// </summary>
        private const int StateDecrypting = 1;

        /// <summary>
        /// The external decryptor.
        /// </summary>
        private NamespaceWriter externalDecryptor;

        /// <summary>
        /// Internal DES block cipher.
        /// </summary>
        private IndexedSegmentCollection desCipher;

        /// <summary>
        /// Internal AES block cipher.
        /// </summary>
        private PlainSegmentCollection aesCipher;

        /// <summary>
        /// Internal Triple DES block cipher.
        /// </summary>
        private Key192Cipher tripleDesCipher;

        /// <summary>
        /// Block size.
        /// </summary>
        private int blockSize;

        /// <summary>
        /// Decryptor state.
        /// </summary>
        private int state;

        /// <summary>
        /// Incoming data buffer.
        /// </summary>
        private ByteBuffer3 inputBuffer = new ByteBuffer3();

        /// <summary>
        /// IV block cache.
        /// </summary>
        private ByteBuffer3 ivBuffer = new ByteBuffer3();

        /// <summary>
        /// Debug data buffer.
        /// </summary>
        private TextBuffer debugBuffer = new TextBuffer();

        /// <summary>
        /// Decryption result buffer.
        /// </summary>
        private ByteBuffer2 resultBuffer = new ByteBuffer2();

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataDecryptor()
            : base(null, new object())
        {
        }

        /// <summary>
        /// Initialize the decryption session.
        /// </summary>
        /// <param name="writer">The external decryptor.</param>
        /// <param name="key">The symmetric key of the session.</param>
        /// <param name="algorithm">Encryption algorithm.</param>
        public void Initialize(NamespaceWriter writer, ByteBuffer3 key, string algorithm)
        {
            externalDecryptor = writer;
            resultBuffer.Clear();
            if (writer != null)
            {
                SetContext(((XmlCryptoUtilities)writer).GetContext());
            }

            Algorithm.SetText(algorithm);
            ivBuffer.Clear();
            debugBuffer.Clear();
            ParseLong("Starting to decrypt data.");
            ParseLong(FormatOne("Algorithm: {0}.", algorithm));
            state = StateWaitingForIv;
            if (IsPlatformSecurityEnabled())
            {
                aesCipher = new PlainSegmentCollection(null, new object());
                int keySize = 128;
                if (ContainsText(Algorithm.GetText(), Aes192Name))
                {
                    keySize = 192;
                }

                if (ContainsText(Algorithm.GetText(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.SetKeySize(keySize);
                aesCipher.SetKey(key.GetBytes());
                blockSize = 16;
                if (PopDepth())
                {
                    blockSize = 12;
                    aesCipher.SetIncludeAuthTag(true);
                    aesCipher.SetAuthTagLength(128);
                    aesCipher.SetCipherMode(6);
                }

                return;
            }

            if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
            {
                desCipher = new IndexedSegmentCollection(null, new object());
                desCipher.SetKey(key.GetBytes());
                blockSize = 8;
                return;
            }

            tripleDesCipher = new Key192Cipher(null, new object());
            tripleDesCipher.SetKey(key.GetBytes());
            blockSize = 8;
        }

        /// <summary>
        /// Set the encrypted data to be decrypted.
        /// </summary>
        /// <param name="text">The base64 encoded cipher text binary. The XML parser
        /// should have removed the XML comment scattered in the text.</param>
        public void DecodeAndProcess(string text)
        {
            AuthEncodingStream decoder = new AuthEncodingStream(null, SyncLock);
            decoder.LoadEncoded(StringHelper.GetBytes(text));
            decoder.SetMode(1);
            decoder.DecodeAll();
            inputBuffer.AddBytes(decoder.GetDecoded());
            ProcessPending(false);
        }

        /// <summary>
        /// Read the IV from the input, then decrypt the rest of the input.
        /// </summary>
        /// <param name="input">Incoming bytes to be decrypted.</param>
        /// <param name="output">Output of the decrypted bytes.</param>
        public void DecryptWithIv(ByteStream2 input, ByteStream2 output)
        {
            byte[] iv = new byte[blockSize];
            if (input.qk(iv) != iv.Length)
            {
                throw new PgpException("Cannot read IV");
            }

            if (IsPlatformSecurityEnabled())
            {
                aesCipher.SetIv(iv);
                aesCipher.SetInputSource(input);
                aesCipher.SetOutputSink(output);
                aesCipher.DecryptStream();
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
            {
                desCipher.SetIv(iv);
                desCipher.SetInputSource(input);
                desCipher.SetOutputSink(output);
                desCipher.DecryptStream();
            }
            else
            {
                tripleDesCipher.SetIv(iv);
                tripleDesCipher.SetInputSource(input);
                tripleDesCipher.SetOutputSink(output);
                tripleDesCipher.DecryptStream();
            }
        }

        /// <summary>
        /// Finish the decryption session.
        /// </summary>
        public void GetPosition2()
        {
            ProcessPending(true);
            ParseLong("Decrypting finished.");
            NotifyError(FormatOne("Decrypt result: {0}", debugBuffer.GetText()));
        }

        /// <summary>
        /// Get the decrypted data converted to UTF-8 text.
        /// </summary>
        /// <returns>The decrypted data.</returns>
        public string IsWindowsPlatform()
        {
            return resultBuffer.ToText();
        }

        /// <summary>
        /// Get the decrypted binary. Clears the internal buffer.
        /// </summary>
        /// <returns>The decrypted data.</returns>
        public byte[] GetResultBytes()
        {
            return resultBuffer.ToByteArray();
        }

        private void ProcessPending(bool isFinal)
        {
            int count = inputBuffer.GetLength();
            ByteBuffer3 pending = new ByteBuffer3();
            pending.AppendBytes(inputBuffer.GetBytes(), count);
            EnsureSlotValue(inputBuffer, count);
            if (state == StateWaitingForIv)
            {
                int ivCount = ((pending.GetLength() <= blockSize - ivBuffer.GetLength()) ? pending.GetLength() : (blockSize - ivBuffer.GetLength()));
                if (ivCount > 0)
                {
                    ivBuffer.AppendBytes(pending.GetBytes(), ivCount);
                    EnsureSlotValue(pending, ivCount);
                }

                if (ivBuffer.GetLength() != blockSize)
                {
                    return;
                }

                SetCipherIv(ivBuffer.GetBytes());
                state = StateDecrypting;
            }

            if (state == StateDecrypting)
            {
                DecryptChunk(pending.GetBytes(), isFinal);
            }
        }

        private void SetCipherIv(byte[] iv)
        {
            if (IsPlatformSecurityEnabled())
            {
                aesCipher.SetIv(iv);
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
            {
                desCipher.SetIv(iv);
            }
            else
            {
                tripleDesCipher.SetIv(iv);
            }
        }

        private void DecryptChunk(byte[] data, bool isFinal)
        {
            byte[] decrypted = null;
            if (IsPlatformSecurityEnabled())
            {
                decrypted = aesCipher.DecryptBytes(data, isFinal);
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
            {
                decrypted = desCipher.DecryptBytes(data, isFinal);
            }
            else
            {
                decrypted = tripleDesCipher.DecryptBytes(data, isFinal);
            }

            if (decrypted.Length != 0)
            {
                LogDebugData(decrypted);
                if (externalDecryptor != null)
                {
                    externalDecryptor.WriteDefault(0, StringHelper.GetString(decrypted));
                }
                else
                {
                    resultBuffer.Append(decrypted);
                }
            }
        }

        private void LogDebugData(byte[] data)
        {
            if (GetContext() != null && GetContext().GetLogLevel() == 3)
            {
                debugBuffer.Add(StringHelper.GetString(data));
            }
        }
    }
}
