/*
 * Encrypts data for an XML EncryptedData element with AES, AES-GCM, DES or Triple DES and emits
 * the result as base64 text. Initialize picks the cipher from the algorithm name, sets its key and
 * IV, and queues the IV bytes so they come before the ciphertext. GetLength and EncryptBytes feed
 * chunks, and GetConfiguration sends the final one. Every chunk passes through EncryptChunk, which
 * base64-encodes whole 3-byte groups and hands the text to the external writer if there is one, or
 * to resultBuffer for GetEncryptedOutput. EncryptStream is a separate path in which the chosen
 * cipher works on the streams directly.
 */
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
            Algorithm.SetText(algorithm);
            // CreateIv runs after Algorithm is set because its AES and GCM checks call
            // IsPlatformSecurityEnabled and PopDepth, which read the Algorithm field rather than
            // the parameter.
            CreateIv(algorithm, iv);
            resultBuffer.Clear();
            debugBuffer.Clear();
            // The context is taken from the writer, so the log-level test in LogDebugText uses the
            // writer's settings; without a writer the context is left as it was.
            if (writer != null)
            {
                SetContext(((XmlCryptoUtilities)writer).GetContext());
            }

            ParseLong("Starting to encrypt data.");
            ParseLong(FormatOne("Algorithm: {0}.", algorithm));
            // Branch order matters: AES and AES-GCM names are handled first, then DES by exact
            // name, and every other name, unknown ones included, falls through to Triple DES.
            if (IsPlatformSecurityEnabled())
            {
                aesCipher = new PlainSegmentCollection(null, new object());
                // The key size starts at 128 and is raised by substring checks, and the 256 check
                // runs last so it wins if both names occur in the text.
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
                aesCipher.SetIv(iv.GetBytes());
                // For the GCM names the cipher adds a 128-bit authentication tag and uses cipher
                // mode 6; CreateIv gives these names a 12-byte IV.
                if (PopDepth())
                {
                    aesCipher.SetIncludeAuthTag(true);
                    aesCipher.SetAuthTagLength(128);
                    aesCipher.SetCipherMode(6);
                }
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
            {
                desCipher = new IndexedSegmentCollection(null, new object());
                desCipher.SetKey(key.GetBytes());
                desCipher.SetIv(iv.GetBytes());
            }
            else
            {
                tripleDesCipher = new Key192Cipher(null, new object());
                tripleDesCipher.SetKey(key.GetBytes());
                tripleDesCipher.SetIv(iv.GetBytes());
            }

            // The IV bytes are queued ahead of any ciphertext, so the first base64 chunk starts
            // with the IV; DataDecryptor reads its first blockSize bytes back as the IV.
            pendingBytes.AppendBytes(iv.GetBytes(), iv.GetLength());
        }

        /// <summary>
        /// Encrypt a UTF-8 text to be encrypted.
        /// </summary>
        /// <param name="text">The text to be encrypted.</param>
        public void GetLength(string text)
        {
            EncryptChunk(StringHelper.GetBytes(text), false);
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
            // This is the same three-way choice as in Initialize and uses the cipher field that
            // Initialize created, so Initialize must run first.
            if (IsPlatformSecurityEnabled())
            {
                // When writeIv is set, the cipher's IV is handed to output before encryption
                // starts, which matches the layout DecryptWithIv reads. pendingBytes plays no part
                // on this path.
                if (writeIv)
                {
                    output.kG(aesCipher.GetIv());
                }

                aesCipher.SetInputSource(input);
                aesCipher.SetOutputSink(output);
                aesCipher.EncryptStream();
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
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
            // An empty final chunk lets the cipher release what it still holds, and isFinal makes
            // EncryptChunk encode all pending bytes, including a tail shorter than 3.
            EncryptChunk(SecurityProvider.EmptyBytes, true);
            ParseLong("Encrypting finished.");
            NotifyError(FormatOne("Encrypt result: {0}", debugBuffer.GetText()));
            debugBuffer.Clear();
        }

        /// <summary>
        /// Get the encrypted data. Be sure to call
        /// <see cref="GetConfiguration" /> before;
        /// otherwise, the return value is unspecified.
        /// </summary>
        /// <returns>The encrypted and base64 encoded data.</returns>
        public string GetEncryptedOutput()
        {
            // resultBuffer holds the joined base64 chunks from EncryptChunk. They are loaded into
            // an AuthEncodingStream in mode 1, decoded and encoded again, and the encoded text
            // replaces the buffer contents.
            AuthEncodingStream encoder = new AuthEncodingStream(null, SyncLock);
            encoder.SetMode(1);
            encoder.LoadEncoded(resultBuffer.GetBytes());
            encoder.DecodeAll();
            encoder.EncodeAll();
            resultBuffer.SetBytes(encoder.GetEncoded());
            return resultBuffer.GetText();
        }

        private void EncryptChunk(byte[] data, bool isFinal)
        {
            byte[] encrypted = null;
            if (IsPlatformSecurityEnabled())
            {
                encrypted = aesCipher.EncryptBytes(data, isFinal);
            }
            else if (XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), DesName))
            {
                encrypted = desCipher.EncryptBytes(data, isFinal);
            }
            else
            {
                encrypted = tripleDesCipher.EncryptBytes(data, isFinal);
            }

            // When the cipher returns nothing, no encoding happens, and bytes left in pendingBytes
            // wait for a call that does produce output.
            if (encrypted.Length != 0)
            {
                pendingBytes.AddBytes(encrypted);
                // Only whole 3-byte groups are encoded at this point, because 3 bytes make 4
                // base64 characters with no padding, so the chunks join into one valid base64
                // string. For example, 10 pending bytes give count 9, and one byte is carried to
                // the next call.
                int count = pendingBytes.GetLength() / 3 * 3;
                TextBuffer encoded = new TextBuffer();
                ByteBuffer3 chunk = new ByteBuffer3();
                if (isFinal)
                {
                    // On the final call every remaining byte is encoded, so padding can appear
                    // only at the very end.
                    count = pendingBytes.GetLength();
                }

                chunk.AppendBytes(pendingBytes.GetBytes(), count);
                encoded.SetText(StringHelper.ToText(StringHelper.EncodeBase64(chunk.GetBytes(), false)));
                EnsureSlotValue(pendingBytes, count);
                LogDebugText(encoded.GetText());
                // With an external writer each chunk goes out at once with code 0; otherwise
                // chunks build up in resultBuffer.
                if (externalEncryptor != null)
                {
                    externalEncryptor.WriteDefault(0, encoded.GetText());
                }
                else
                {
                    resultBuffer.Add(encoded.GetText());
                }
            }
        }

        private void LogDebugText(string text)
        {
            // Debug copies are kept only when a context exists and its log level is 3.
            if (GetContext() != null && GetContext().GetLogLevel() == 3)
            {
                debugBuffer.Add(text);
            }
        }

        private void CreateIv(string algorithm, TextBuffer iv)
        {
            // The IV length is set in bits: 128 for AES, 64 for DES and Triple DES, and 96 for
            // GCM. The GCM check comes last, so it overrides the AES value. For an AES-GCM name
            // the length goes 128, then 96, then 96 / 8 = 12 bytes. Any other name leaves 0.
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
            // The buffer is cleared and then filled by XmlSignatureHelper.AppendInt from the byte
            // length. Initialize uses these bytes both as the cipher IV and as the output prefix.
            iv.Clear();
            XmlSignatureHelper.AppendInt(iv, ivLength);
        }
    }
}
