/*
 * Performs AES encryption and decryption through the Windows CNG (BCrypt) functions exposed by
 * AuthenticatedCore: ECB, CBC and CFB modes, a counter mode built here from ECB keystream blocks,
 * and XTS. Initialize or SetKey imports the key and fixes the mode. Encrypt and Decrypt then
 * process whole blocks, add or remove padding on the final call, and hand XTS work to
 * TransformData. XTS runs either on the native XTS-AES provider, chosen once by the static
 * constructor, or in software with two AES-ECB keys, per-block tweaks doubled by MultiplyByTwo,
 * and ciphertext stealing for a partial last block. The IV, counter, XTS position and native
 * handles live in the instance and carry over between calls, so calls must come in stream order;
 * Dispose or the finalizer frees the handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
    /// <summary>
    /// An instance holds one algorithm handle and one or two key handles at a time. Initialize,
    /// SetKey or InitializeXtsKey must run before any transform method, because those methods use
    /// _ptrKeyHandle (and in software XTS also _ptrTweakKeyHandle) without checking them.
    /// </summary>
    internal sealed class CngCipher
    {
        /// <summary>
        /// AES block size in bytes; also the length of the IV buffer, the default feedback size and
        /// the width of every tweak.
        /// </summary>
        public const int BlockSize = 16;
        /// <summary>
        /// XTS data-unit size used by Initialize, InitializeXtsKey and the sector methods; the
        /// sector methods take a byte position that must be a multiple of it.
        /// </summary>
        public const int SectorSize = 512;

        private const int StatusSuccess = 0;
        /// <summary>
        /// Compared only against the result of setting the CFB feedback length, where it lets
        /// Initialize tolerate a provider that refuses that property.
        /// </summary>
        private const int StatusNotSupported = unchecked((int)0xC00000BB);

        /// <summary>
        /// Error codes carried by PgpException, one per kind of failure, so callers can tell a bad
        /// mode, a bad length, a provider failure, a bad key and a failed operation apart.
        /// </summary>
        private const int ErrorInvalidCipherMode = 1001;
        private const int ErrorInvalidLength = 1002;
        private const int ErrorOpenAlgorithmProvider = 1003;
        private const int ErrorInvalidKey = 1004;
        private const int ErrorOperationFailed = 1005;

        /// <summary>
        /// CipherMode defines members only up to CTS (value 5), so 6 and 7 cannot match a library
        /// value and act as private markers for counter mode and XTS.
        /// </summary>
        private const CipherMode CipherModeCtr = (CipherMode)6;
        private const CipherMode CipherModeXts = (CipherMode)7;

        /// <summary>
        /// Runs once per type load: it only tests whether the "XTS-AES" provider opens. The
        /// resulting flag then chooses the native or the software XTS path for every instance in
        /// the process.
        /// </summary>
        static CngCipher()
        {
            IntPtr algorithmHandle = IntPtr.Zero;
            s_preferXtsAesAlgorithm = AuthenticatedCore.BCryptOpenAlgorithmProvider(out algorithmHandle, "XTS-AES", null, 0) == StatusSuccess;
            // Closed whenever a handle came back, even if the status was not success, so the probe
            // never keeps a provider open.
            if (algorithmHandle != IntPtr.Zero)
            {
                AuthenticatedCore.BCryptCloseAlgorithmProvider(algorithmHandle, 0);
            }
        }

        public CngCipher()
        {
        }

        /// <summary>
        /// Frees native handles if Dispose was never called; Dispose suppresses this finalizer
        /// after doing the same work.
        /// </summary>
        ~CngCipher()
        {
            Dispose(false);
        }
        /// <summary>
        /// Prepares a non-XTS transform: stores mode and padding, builds the IV buffer, opens AES,
        /// sets the chaining mode and feedback size, then imports key as a data blob. For XTS it
        /// only stores padding and delegates to SetKey with a 512-byte data unit, ignoring iv and
        /// blockBits. Any failing CNG step throws PgpException with the status in the message.
        /// </summary>
        public void Initialize(byte[] key, byte[] iv, bool encryption, CipherMode cipherMode, PaddingMode paddingMode, int blockBits)
        {
            int ntStatus = 0;
            _paddingMode = paddingMode;
            _cipherMode = cipherMode;

            // XTS skips all IV and chaining setup; SetKey opens its own provider and key handles.
            if (_cipherMode == CipherModeXts)
            {
                SetKey(key, SectorSize);
                return;
            }

            // ECB has no IV; BCrypt receives null with length 0 on every later call.
            if (cipherMode == CipherMode.ECB)
            {
                _initVector = null;
                _initVectorLength = 0;
            }
            else
            {
                // Always a 16-byte buffer that BCrypt updates in place after each call, so the CBC
                // or CFB chain continues across successive Encrypt or Decrypt calls. In counter
                // mode the same buffer is the running counter advanced by CounterModeEncryption.
                _initVector = new byte[BlockSize];
                _initVectorLength = BlockSize;
                DictionaryHelper.CopyBytes(iv, 0, _initVector, 0, iv.Length);
            }

            ntStatus = AuthenticatedCore.BCryptOpenAlgorithmProvider(out _ptrAlgorithm, "AES", null, 0);
            if (ntStatus != StatusSuccess)
            {
                throw new PgpException(ErrorOpenAlgorithmProvider, "Cannot open AES algorithm provider.");
            }

            // Counter mode asks CNG for plain ECB, because CounterModeEncryption builds the
            // counter blocks itself and only needs single-block encryption from the provider.
            byte[] chainMode;
            if (cipherMode == CipherMode.CBC)
            {
                chainMode = Encoding.Unicode.GetBytes(AuthenticatedCore.BCRYPT_CHAIN_MODE_CBC);
            }
            else if (cipherMode == CipherMode.ECB)
            {
                chainMode = Encoding.Unicode.GetBytes(AuthenticatedCore.BCRYPT_CHAIN_MODE_ECB);
            }
            else if (cipherMode == CipherMode.CFB)
            {
                chainMode = Encoding.Unicode.GetBytes(AuthenticatedCore.BCRYPT_CHAIN_MODE_CFB);
            }
            else if (cipherMode == CipherModeCtr)
            {
                chainMode = Encoding.Unicode.GetBytes(AuthenticatedCore.BCRYPT_CHAIN_MODE_ECB);
            }
            else
            {
                throw new PgpException(ErrorInvalidCipherMode, "Invalid cipher mode.");
            }

            // Set on the algorithm handle before the key is imported, so the imported key picks up
            // this chaining mode.
            AuthenticatedCore.BCryptSetProperty(_ptrAlgorithm, AuthenticatedCore.BCRYPT_CHAINING_MODE, chainMode);

            // Feedback size comes from blockBits / 8: 8 bits gives 1 byte (byte-wise CFB, which
            // lets Encrypt accept any length when padding is None), 128 bits gives 16.
            if (cipherMode == CipherMode.CFB)
            {
                _cfbBlockSizeInBytes = blockBits / 8;
                byte[] cfbBlockSizeByteArray = BitConverter.GetBytes(_cfbBlockSizeInBytes);
                ntStatus = AuthenticatedCore.BCryptSetProperty(_ptrAlgorithm, AuthenticatedCore.BCRYPT_MESSAGE_BLOCK_LENGTH, cfbBlockSizeByteArray, 0);
                // A provider that refuses the property is tolerated unless 16-byte feedback was
                // requested; other sizes then continue with whatever feedback the provider uses.
                if (ntStatus == StatusNotSupported)
                {
                    if (_cfbBlockSizeInBytes == BlockSize)
                    {
                        throw new PgpException(ErrorInvalidCipherMode, "CFB 128 cipher mode is not supported.");
                    }
                }
                else if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorInvalidCipherMode, "Failed to set cipher mode. Error code: " + ntStatus);
                }
            }
            else
            {
                // Non-CFB modes record 16 here; Encrypt and Decrypt use this value for their
                // length checks and output-space checks.
                _cfbBlockSizeInBytes = BlockSize;
            }

            // Releases any key handle and key object buffer from an earlier call before new ones
            // are assigned to the same fields.
            FreeKeyHandleAndKeyObjectBuffer();

            // CNG reports how many bytes a key object needs; this unmanaged buffer holds that
            // object and must stay allocated while the key handle lives, so both are freed
            // together.
            int keyDataLen = BitConverter.ToInt32(AuthenticatedCore.BCryptGetProperty(_ptrAlgorithm, AuthenticatedCore.BCRYPT_OBJECT_LENGTH), 0);
            _ptrKeyDataBuffer = Marshal.AllocHGlobal(keyDataLen);

            // Key data blob layout: magic, 4-byte version, 4-byte key length, then the raw key;
            // for a 32-byte key that is the magic plus 8 header bytes plus 32 key bytes.
            byte[] keyBlob = new byte[AuthenticatedCore.BCRYPT_KEY_DATA_BLOB_MAGIC.Length + 4 + 4 + key.Length];
            int blobOffset = 0;
            DictionaryHelper.CopyBytes(AuthenticatedCore.BCRYPT_KEY_DATA_BLOB_MAGIC, 0, keyBlob, blobOffset, AuthenticatedCore.BCRYPT_KEY_DATA_BLOB_MAGIC.Length);
            blobOffset += AuthenticatedCore.BCRYPT_KEY_DATA_BLOB_MAGIC.Length;
            // Version 1 goes in the low byte of the 4-byte field; the other three bytes stay zero
            // from the array allocation.
            keyBlob[blobOffset] = 1;
            blobOffset += 4;
            // Key length as a 4-byte integer from BitConverter, the byte order the blob header
            // expects on Windows.
            DictionaryHelper.CopyBytes(BitConverter.GetBytes(key.Length), 0, keyBlob, blobOffset, 4);
            blobOffset += 4;
            DictionaryHelper.CopyBytes(key, 0, keyBlob, blobOffset, key.Length);

            ntStatus = (int)AuthenticatedCore.BCryptImportKey(_ptrAlgorithm, IntPtr.Zero, AuthenticatedCore.BCRYPT_KEY_DATA_BLOB, out _ptrKeyHandle, _ptrKeyDataBuffer, keyDataLen, keyBlob, keyBlob.Length, 0u);
            if (ntStatus != StatusSuccess)
            {
                throw new PgpException(ErrorInvalidKey, "Cannot import key. Error code: " + ntStatus);
            }
        }
        /// <summary>
        /// Shortcut for XTS with 512-byte data units; the key array holds the data key and the
        /// tweak key together.
        /// </summary>
        public void InitializeXtsKey(byte[] allKeys)
        {
            SetKey(allKeys, SectorSize);
        }
        /// <summary>
        /// Switches the instance to XTS and imports allKeys. With the native provider the whole
        /// array becomes one XTS-AES key and messageBlockLength is set on it. Otherwise the array
        /// is split in half: an AES-ECB data key and an AES-ECB tweak key, each with its own key
        /// object buffer, which TransformData and the sector methods combine into XTS.
        /// </summary>
        public void SetKey(byte[] allKeys, int messageBlockLength)
        {
            FreeKeyHandleAndKeyObjectBuffer();

            // From here Encrypt and Decrypt route to TransformData, whatever mode Initialize
            // stored before.
            _cipherMode = CipherModeXts;

            // Kept for both paths: software XTS renews the tweak every messageBlockLength / 16
            // blocks, and both paths advance _position by output bytes / messageBlockLength, so it
            // must be at least 16.
            _messageBlockLength = messageBlockLength;

            if (s_preferXtsAesAlgorithm)
            {
                if (AuthenticatedCore.BCryptOpenAlgorithmProvider(out _ptrAlgorithm, "XTS-AES", null, 0) != StatusSuccess)
                {
                    throw new PgpException(ErrorOpenAlgorithmProvider, "Cannot open XTS-AES algorithm provider.");
                }

                // No key object buffer is passed (null, 0), so CNG holds the key object itself and
                // _ptrKeyDataBuffer stays unused on this path.
                if (AuthenticatedCore.BCryptGenerateSymmetricKey(_ptrAlgorithm, out _ptrKeyHandle, null, 0, allKeys, allKeys.Length, 0) != StatusSuccess)
                {
                    throw new PgpException(ErrorInvalidKey, "Failed to generate symmetric key.");
                }

                // The data-unit size is a property of the key handle for native XTS;
                // SetMessageBlockLength changes it later on the same handle.
                byte[] msgBlockLenInBytes = BitConverter.GetBytes(messageBlockLength);
                if (AuthenticatedCore.BCryptSetProperty(_ptrKeyHandle, AuthenticatedCore.BCRYPT_MESSAGE_BLOCK_LENGTH, msgBlockLenInBytes, msgBlockLenInBytes.Length, 0) != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Failed to set MessageBlockLength property.");
                }
            }
            else
            {
                // First half is the data key, second half the tweak key: 64 bytes give two 32-byte
                // AES keys.
                byte[] dataKey = StringHelper.CloneSubArray(allKeys, 0, allKeys.Length / 2);
                byte[] tweakKey = StringHelper.CloneSubArray(allKeys, allKeys.Length / 2, allKeys.Length / 2);

                int ntStatus = AuthenticatedCore.BCryptOpenAlgorithmProvider(out _ptrAlgorithm, "AES", null, 0);
                if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorOpenAlgorithmProvider, "Cannot open AES algorithm provider.");
                }

                // ECB because the XTS whitening and tweak chain are computed in managed code; the
                // provider only encrypts independent blocks.
                AuthenticatedCore.BCryptSetProperty(_ptrAlgorithm, AuthenticatedCore.BCRYPT_CHAINING_MODE, Encoding.Unicode.GetBytes(AuthenticatedCore.BCRYPT_CHAIN_MODE_ECB));

                int keyDataLen = BitConverter.ToInt32(AuthenticatedCore.BCryptGetProperty(_ptrAlgorithm, AuthenticatedCore.BCRYPT_OBJECT_LENGTH), 0);
                _ptrKeyDataBuffer = Marshal.AllocHGlobal(keyDataLen);

                // Same blob layout as in Initialize: magic, version 1, length, key bytes.
                ByteBuffer2 keyBlob1 = new ByteBuffer2();
                keyBlob1.Write(AuthenticatedCore.BCRYPT_KEY_DATA_BLOB_MAGIC);
                keyBlob1.Write(new byte[] { 1, 0, 0, 0 });
                keyBlob1.WriteRange(BitConverter.GetBytes(dataKey.Length), 0, 4);
                keyBlob1.WriteRange(dataKey, 0, dataKey.Length);

                ntStatus = (int)AuthenticatedCore.BCryptImportKey(_ptrAlgorithm, IntPtr.Zero, AuthenticatedCore.BCRYPT_KEY_DATA_BLOB, out _ptrKeyHandle, _ptrKeyDataBuffer, keyDataLen, keyBlob1.ToArray(), keyBlob1.GetSize(), 0u);

                if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorInvalidKey, "Cannot import key. Error code: " + ntStatus);
                }

                // Second key object buffer for the tweak key, the same size as the first since
                // both keys come from one provider.
                _ptrTweakKeyDataBuffer = Marshal.AllocHGlobal(keyDataLen);

                ByteBuffer2 keyBlob2 = new ByteBuffer2();
                keyBlob2.Write(AuthenticatedCore.BCRYPT_KEY_DATA_BLOB_MAGIC);
                keyBlob2.Write(new byte[] { 1, 0, 0, 0 });
                keyBlob2.WriteRange(BitConverter.GetBytes(tweakKey.Length), 0, 4);
                keyBlob2.WriteRange(tweakKey, 0, tweakKey.Length);

                ntStatus = (int)AuthenticatedCore.BCryptImportKey(_ptrAlgorithm, IntPtr.Zero, AuthenticatedCore.BCRYPT_KEY_DATA_BLOB, out _ptrTweakKeyHandle, _ptrTweakKeyDataBuffer, keyDataLen, keyBlob2.ToArray(), keyBlob2.GetSize(), 0u);

                if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorInvalidKey, "Cannot import key. Error code: " + ntStatus);
                }
            }
        }
        public CipherMode GetCipherMode() { return _cipherMode; }
        public PaddingMode GetPaddingMode() { return _paddingMode; }
        /// <summary>
        /// Feedback size in bytes: the CFB length chosen in Initialize, otherwise 16.
        /// </summary>
        public int GetFeedbackSize() { return _cfbBlockSizeInBytes; }
        /// <summary>
        /// Encrypts count bytes from source at inOffset into destination at outOffset and returns
        /// the number of bytes written. Non-final calls must pass whole 16-byte blocks. A final
        /// call with padding encrypts the whole blocks, then pads the trailing count % 16 bytes
        /// into one more block. Example: count 20 with PKCS7 writes 16 + 16 = 32 bytes.
        /// </summary>
        public int Encrypt(byte[] source, int inOffset, int count, byte[] destination, int outOffset, bool doFinal)
        {
            // XTS goes to TransformData, with the running _position as the starting data-unit
            // number.
            if (_cipherMode == CipherModeXts)
            {
                return TransformData(source, inOffset, count, destination, outOffset, _position, isEncyrption: true, isFinal: doFinal);
            }

            int ntStatus = 0;

            bool isCTR = _cipherMode == CipherModeCtr;

            int mod;
            // Byte-wise CFB with no padding has no block alignment to enforce, so it treats every
            // length as aligned.
            if (_paddingMode == PaddingMode.None && _cfbBlockSizeInBytes == 1)
            {
                mod = 0;
            }
            else
            {
                mod = count % BlockSize;
            }

            if (doFinal)
            {
                // With no padding there is nowhere to put a partial block, so the final call must
                // still be block-aligned.
                if (mod > 0 && _paddingMode == PaddingMode.None)
                {
                    throw new PgpException(ErrorInvalidLength, "Length is not a multiple of InputBlockSize and Padding is set to None.");
                }
                // Output space for a padded final call is count rounded up to one more feedback
                // block: count 20, mod 4, feedback 16 needs 20 + 16 - 4 = 32 bytes.
                if (_paddingMode != PaddingMode.None && destination.Length - outOffset < count + _cfbBlockSizeInBytes - mod)
                {
                    throw new PgpException(ErrorOperationFailed, "The output buffer is too small.");
                }
            }
            else
            {
                // Intermediate calls never hold back bytes, so each one must be whole blocks for
                // the IV chain to stay aligned.
                if (mod > 0)
                {
                    throw new PgpException(ErrorOperationFailed, "Length must be a multiple of InputBlockSize.");
                }
            }

            int total = 0;
            int bytesDone = 0;

            // Despite the name, this is the number of whole-block bytes still to encrypt; the
            // trailing mod bytes are left for the padding step.
            int paddingSize = count - mod;

            byte[] safeSource = source;
            byte[] safeDestination = destination;

            // One pass normally handles the whole span; inOffset and outOffset then advance by
            // bytesDone, which the padding step relies on.
            while (paddingSize > total)
            {
                paddingSize = count - mod - total;

                // Counter mode writes straight into destination at outOffset, so it needs no
                // temporary buffers.
                if (isCTR)
                {
                    bytesDone = CounterModeEncryption(source, inOffset, paddingSize, destination, outOffset);
                }
                else
                {
                    // BCrypt takes arrays from index 0, so a nonzero offset means copying the span
                    // into a fresh array; at offset 0 the caller's array is passed with length
                    // paddingSize.
                    if (inOffset > 0)
                    {
                        safeSource = new byte[paddingSize];
                        Array.Copy(source, inOffset, safeSource, 0, safeSource.Length);
                    }
                    if (outOffset > 0)
                    {
                        // Output at a nonzero offset is produced in a scratch array and copied to
                        // outOffset afterwards.
                        safeDestination = new byte[paddingSize];
                    }
                    // The IV buffer is updated by BCrypt here, which links this call to the next
                    // one in CBC and CFB.
                    ntStatus = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, safeSource, paddingSize, IntPtr.Zero, _initVector, _initVectorLength, safeDestination, safeDestination.Length, out bytesDone, 0);
                    if (ntStatus != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ntStatus);
                    }
                    if (outOffset > 0)
                    {
                        Array.Copy(safeDestination, 0, destination, outOffset, bytesDone);
                    }
                }

                total += bytesDone;
                inOffset += bytesDone;
                outOffset += bytesDone;
            }

            // A padded final call always adds one block, even when mod is 0: PKCS7 then appends a
            // full block of sixteen 16s.
            if (doFinal && _paddingMode != PaddingMode.None)
            {
                safeSource = new byte[BlockSize];

                // The trailing mod plaintext bytes start at inOffset, which the loop has already
                // moved past the whole blocks.
                Array.Copy(source, inOffset, safeSource, 0, mod);
                PadBlock(safeSource, mod, BlockSize - mod, _paddingMode);

                if (isCTR)
                {
                    // The padded block is encrypted in place in its 16-byte buffer, consuming one
                    // counter value.
                    bytesDone = CounterModeEncryption(safeSource, 0, safeSource.Length, safeSource, 0);
                }
                else
                {
                    ntStatus = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, safeSource, safeSource.Length, IntPtr.Zero, _initVector, _initVectorLength, safeSource, safeSource.Length, out bytesDone, 0);
                    if (ntStatus != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ntStatus);
                    }
                }
                // Writes at outOffset, also advanced by the loop, so the padded block follows the
                // whole blocks directly.
                Array.Copy(safeSource, 0, destination, outOffset, bytesDone);
                total += bytesDone;
            }

            return total;
        }
        /// <summary>
        /// Decrypts count bytes and returns the number of plaintext bytes written at outOffset.
        /// count must be a multiple of the feedback size (16 except for narrower CFB). On a final
        /// call with padding, the output of this call is unpadded and the shorter length is
        /// returned, so the last block must come in the call marked final.
        /// </summary>
        public int Decrypt(byte[] source, int inOffset, int count, byte[] destination, int outOffset, bool doFinal)
        {
            if (_cipherMode == CipherModeXts)
            {
                return TransformData(source, inOffset, count, destination, outOffset, _position, isEncyrption: false, isFinal: doFinal);
            }
            // Empty input returns before the output-space check, so a final call with nothing left
            // does not need any room.
            if (count == 0)
            {
                return 0;
            }

            int ntStatus = 0;

            bool isCTR = _cipherMode == CipherModeCtr;

            // A final call must have room for at least one feedback block at outOffset.
            if (doFinal && destination.Length - outOffset < _cfbBlockSizeInBytes)
            {
                throw new PgpException(ErrorOperationFailed, "The output buffer is too small.");
            }

            if (count % _cfbBlockSizeInBytes > 0)
            {
                throw new PgpException(ErrorOperationFailed, "Length must be a multiple of InputBlockSize.");
            }

            int total = 0;
            int bytesDone = 0;

            // Counts bytes still to decrypt; unlike Encrypt, nothing is held back, because padding
            // is stripped from the output afterwards.
            int paddingSize = count;

            byte[] safeSource = source;
            byte[] safeDestination = destination;

            while (paddingSize > total)
            {
                paddingSize = count - total;

                if (isCTR)
                {
                    // Output goes to outOffset + total; outOffset itself is not advanced here,
                    // unlike in Encrypt.
                    bytesDone = CounterModeEncryption(source, inOffset, paddingSize, destination, outOffset + total);
                }
                else
                {
                    // Same copy rule as Encrypt: BCrypt reads from index 0, so an offset span is
                    // copied into its own array first.
                    if (inOffset > 0)
                    {
                        safeSource = new byte[paddingSize];
                        Array.Copy(source, inOffset, safeSource, 0, safeSource.Length);
                    }
                    if (outOffset > 0)
                    {
                        safeDestination = new byte[paddingSize];
                    }
                    // BCrypt updates _initVector, so the next Decrypt call continues the CBC or
                    // CFB chain from here.
                    ntStatus = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, safeSource, paddingSize, IntPtr.Zero, _initVector, _initVectorLength, safeDestination, safeDestination.Length, out bytesDone, 0);
                    if (ntStatus != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Decrypt Error: " + ntStatus);
                    }
                    if (outOffset > 0)
                    {
                        Array.Copy(safeDestination, 0, destination, outOffset + total, bytesDone);
                    }
                }

                total += bytesDone;
                inOffset += bytesDone;
            }

            // Unpad reads the padding from the bytes written by this call and copies the shortened
            // plaintext back over the same place.
            if (doFinal && _paddingMode != PaddingMode.None)
            {
                byte[] unpadded = Unpad(destination, outOffset, total, _paddingMode);
                Array.Copy(unpadded, 0, destination, outOffset, unpadded.Length);
                total = unpadded.Length;
            }

            return total;
        }
        /// <summary>
        /// Encrypts or decrypts count bytes in counter mode, where both are the same XOR. It copies
        /// ceil(count / 16) successive counter values from _initVector into the keystream buffer,
        /// advancing the counter once per block, encrypts them in ECB, and XORs the first count
        /// keystream bytes with source. Returns the number of bytes written.
        /// </summary>
        private int CounterModeEncryption(byte[] source, int inOffset, int count, byte[] destination, int outOffset)
        {
            int bytesDone = 0;
            int actualCount = count;
            // Rounds count up to whole counter blocks: count 20 with a 16-byte counter gives 2
            // blocks and 32 keystream bytes.
            int intermediateCount = (count + _initVectorLength - 1) / _initVectorLength;
            int paddedCount = intermediateCount * _initVectorLength;

            // The keystream buffer is grown only when too small and reused otherwise; only its
            // first paddedCount bytes matter per call.
            if (_ctrModeKeyStream.Length < paddedCount)
            {
                _ctrModeKeyStream = new byte[paddedCount];
            }

            // The counter advances for every keystream block, so the unused tail of a partial last
            // block is discarded and the next call begins with a fresh counter value.
            for (int i = 0; i < intermediateCount; i++)
            {
                Array.Copy(_initVector, 0, _ctrModeKeyStream, i * _initVectorLength, _initVectorLength);
                IncrementIV(_initVector, 1);
            }

            // No IV is passed because the provider runs in ECB here; the keystream is encrypted in
            // place.
            int ntStatus = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, _ctrModeKeyStream, paddedCount, IntPtr.Zero, null, 0, _ctrModeKeyStream, paddedCount, out bytesDone, 0);
            if (ntStatus != StatusSuccess)
            {
                throw new PgpException(ErrorOperationFailed, "ProcessCTR Error: " + ntStatus);
            }

            // The provider returns whole blocks; the count is clipped to the requested length, so
            // count 20 uses 20 of 32 keystream bytes.
            if (bytesDone > actualCount)
            {
                bytesDone = actualCount;
            }

            for (int i = 0; i < bytesDone; i++)
            {
                destination[i + outOffset] = (byte)(source[i + inOffset] ^ _ctrModeKeyStream[i]);
            }
            return bytesDone;
        }
        /// <summary>
        /// Adds value to iv read as a big-endian unsigned number, last byte least significant,
        /// dropping any carry out of the first byte.
        /// </summary>
        private void IncrementIV(byte[] iv, int value)
        {
            // Fast path for +1: trailing 0xFF bytes wrap to zero and carry left, so ...00 FF FF
            // becomes ...01 00 00, and an all-0xFF counter wraps to all zero.
            if (value == 1)
            {
                for (int i = iv.Length - 1; i >= 0; i--)
                {
                    int b = iv[i] & 0xff;
                    if (b == 0xff)
                    {
                        iv[i] = 0;
                    }
                    else
                    {
                        iv[i] = (byte)(iv[i] + 1);
                        break;
                    }
                }
                return;
            }

            // General path: each step adds the low byte of value to one IV byte and shifts value
            // right by 8, stopping once nothing is left to add.
            for (int i = iv.Length - 1; i >= 0; i--)
            {
                int left = value & 0xff;
                value >>= 8;
                int b = iv[i];
                // On byte overflow the low 8 bits are kept and 1 is added to the remaining value,
                // which carries it into the next byte to the left.
                if (b + left > 0xff)
                {
                    iv[i] = (byte)((b + left) & 0xff);
                    value++;
                }
                else
                {
                    iv[i] = (byte)(iv[i] + left);
                    if (value == 0)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the data-unit number that the next XTS Encrypt or Decrypt uses as its starting
        /// tweak; TransformData advances it after each call.
        /// </summary>
        public void SetPosition(long position)
        {
            _position = position;
        }
        /// <summary>
        /// Changes the data-unit size for both XTS paths; with the native provider it also updates
        /// the key handle, so SetKey must have run first.
        /// </summary>
        public void SetMessageBlockLength(int length)
        {
            _messageBlockLength = length;
            if (s_preferXtsAesAlgorithm)
            {
                byte[] msgBlockLenInBytes = BitConverter.GetBytes(length);
                if (AuthenticatedCore.BCryptSetProperty(_ptrKeyHandle, AuthenticatedCore.BCRYPT_MESSAGE_BLOCK_LENGTH, msgBlockLenInBytes, msgBlockLenInBytes.Length, 0) != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Failed to set MessageBlockLength property.");
                }
            }
        }
        /// <summary>
        /// Runs XTS over count bytes starting at data unit offset and returns the bytes produced.
        /// The native path makes one CNG call with offset as the tweak. The software path whitens
        /// each 16-byte block with its own tweak, runs ECB with the data key, whitens again, and
        /// uses ciphertext stealing for a partial last block. Both paths advance _position by the
        /// number of whole data units processed.
        /// </summary>
        public int TransformData(byte[] source, int inOffset, int count, byte[] destination, int outOffset, long offset, bool isEncyrption, bool isFinal)
        {
            const int BytesPerSectorMinimum = BlockSize;

            if (count == 0)
            {
                return 0;
            }

            // Fewer than 16 bytes cannot be processed: ciphertext stealing needs at least one full
            // block to borrow from.
            if (count < BytesPerSectorMinimum)
            {
                throw new PgpException(ErrorOperationFailed, "Invalid Input.");
            }

            int ntStatus = 0;
            int outputSize = 0;

            byte[] safeSource = source;
            byte[] safeDestination = destination;

            // Span copies as in Encrypt; the software path also reads from safeSource after
            // writing safeDestination, so the two must be distinct whenever inOffset is nonzero.
            if (inOffset > 0)
            {
                safeSource = new byte[count];
                Array.Copy(source, inOffset, safeSource, 0, safeSource.Length);
            }

            if (outOffset > 0)
            {
                safeDestination = new byte[count];
            }

            byte[] tweakValue;
            if (s_preferXtsAesAlgorithm)
            {
                // Tweak is the 8-byte data-unit number from BitConverter, the first data unit in
                // this call.
                tweakValue = BitConverter.GetBytes(offset);

                if (isEncyrption)
                {
                    ntStatus = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, safeSource, count, IntPtr.Zero, tweakValue, tweakValue.Length, safeDestination, count, out outputSize, 0);
                }
                else
                {
                    ntStatus = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, safeSource, count, IntPtr.Zero, tweakValue, tweakValue.Length, safeDestination, count, out outputSize, 0);
                }

                if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ntStatus);
                }

                if (outOffset > 0)
                {
                    Array.Copy(safeDestination, 0, destination, outOffset, count);
                }

                // Whole data units only: 1024 bytes with 512-byte units add 2 to _position.
                _position += outputSize / _messageBlockLength;
                return outputSize;
            }
            else
            {
                long intermeidateValue = offset;
                int tweakCount = 0;
                int totalOutputSize = 0;
                // Example: count 40 gives 2 whole blocks and 8 leftover bytes.
                int intermediateCount = count / BlockSize;
                int leftOverSize = count % BlockSize;
                // Only the final call may end in a partial block, because stealing changes the
                // last full block as well.
                if (leftOverSize > 0 && !isFinal)
                {
                    throw new PgpException(ErrorOperationFailed, "Length is not a multiple of InputBlockSize.");
                }
                // With a leftover, the last full block is held back for stealing: count 40 gives 1
                // block for the bulk pass; with no leftover all blocks take the bulk pass.
                int lessOneBlockCount = leftOverSize == 0 ? intermediateCount : intermediateCount - 1;
                byte[] encryptedTweakValue = new byte[BlockSize];
                // Sized for one tweak per block including a partial one: count 40 gives 48 bytes,
                // three 16-byte tweak slots.
                byte[] tweakMask = new byte[((count + BlockSize - 1) / BlockSize) * BlockSize];
                int i = 0;
                // The extra i == 0 condition makes sure at least one tweak is computed.
                for (; i < intermediateCount || i == 0; i++)
                {
                    // Each new data unit starts a fresh tweak from the next data-unit number; with
                    // 512-byte units that is every 32 blocks, and _messageBlockLength below 16
                    // would make the modulo divide by zero.
                    if (i % (_messageBlockLength / BytesPerSectorMinimum) == 0)
                    {
                        Array.Clear(encryptedTweakValue, 0, BytesPerSectorMinimum);

                        // SectorNumber: nth sector starting from offset 0 counting from 0
                        StringHelper.PutBytes(intermeidateValue++, encryptedTweakValue, 0, 8);
                        // Encrypt as an ECB block with the tweak key the sector number
                        tweakCount = AuthenticatedCore.BCryptEncrypt(_ptrTweakKeyHandle, encryptedTweakValue, encryptedTweakValue.Length, IntPtr.Zero, null, 0, encryptedTweakValue, encryptedTweakValue.Length, out outputSize, 0);
                        if (tweakCount != StatusSuccess)
                        {
                            throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + tweakCount);
                        }
                    }

                    // Generate the tweak mask by encrypting the sector number with the tweak key
                    Array.Copy(encryptedTweakValue, 0, tweakMask, i * BlockSize, BlockSize);
                    // Doubling moves the tweak on to the next block within the same data unit.
                    MultiplyByTwo(encryptedTweakValue);
                }
                // After the loop encryptedTweakValue already holds the next doubled tweak, which
                // becomes the slot for the partial block: slot 2 when count is 40.
                if (leftOverSize > 0)
                {
                    Array.Copy(encryptedTweakValue, 0, tweakMask, i * BlockSize, BlockSize);
                }
                i = 0;
                // Pre-whitening: each block of the bulk span is XORed with its own tweak before
                // the ECB pass; the 16 byte XORs are written out one per byte.
                for (; i < lessOneBlockCount; i++)
                {
                    int b = i * BlockSize;
                    safeDestination[b] = (byte)(safeSource[b] ^ tweakMask[b]);
                    safeDestination[1 + b] = (byte)(safeSource[1 + b] ^ tweakMask[1 + b]);
                    safeDestination[2 + b] = (byte)(safeSource[2 + b] ^ tweakMask[2 + b]);
                    safeDestination[3 + b] = (byte)(safeSource[3 + b] ^ tweakMask[3 + b]);
                    safeDestination[4 + b] = (byte)(safeSource[4 + b] ^ tweakMask[4 + b]);
                    safeDestination[5 + b] = (byte)(safeSource[5 + b] ^ tweakMask[5 + b]);
                    safeDestination[6 + b] = (byte)(safeSource[6 + b] ^ tweakMask[6 + b]);
                    safeDestination[7 + b] = (byte)(safeSource[7 + b] ^ tweakMask[7 + b]);
                    safeDestination[8 + b] = (byte)(safeSource[8 + b] ^ tweakMask[8 + b]);
                    safeDestination[9 + b] = (byte)(safeSource[9 + b] ^ tweakMask[9 + b]);
                    safeDestination[10 + b] = (byte)(safeSource[10 + b] ^ tweakMask[10 + b]);
                    safeDestination[11 + b] = (byte)(safeSource[11 + b] ^ tweakMask[11 + b]);
                    safeDestination[12 + b] = (byte)(safeSource[12 + b] ^ tweakMask[12 + b]);
                    safeDestination[13 + b] = (byte)(safeSource[13 + b] ^ tweakMask[13 + b]);
                    safeDestination[14 + b] = (byte)(safeSource[14 + b] ^ tweakMask[14 + b]);
                    safeDestination[15 + b] = (byte)(safeSource[15 + b] ^ tweakMask[15 + b]);
                }
                // One ECB call, in place, covers the whole bulk span; when lessOneBlockCount is 0
                // it is called with length 0.
                if (isEncyrption)
                {
                    tweakCount = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, safeDestination, lessOneBlockCount * BlockSize, IntPtr.Zero, null, 0, safeDestination, lessOneBlockCount * BlockSize, out outputSize, 0);
                }
                else
                {
                    tweakCount = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, safeDestination, lessOneBlockCount * BlockSize, IntPtr.Zero, null, 0, safeDestination, lessOneBlockCount * BlockSize, out outputSize, 0);
                }
                if (tweakCount != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + tweakCount);
                }

                totalOutputSize += outputSize;
                // Post-whitening with the same tweaks completes XTS for every block except the one
                // held back.
                i = 0;
                for (; i < lessOneBlockCount; i++)
                {
                    int b = i * BlockSize;
                    safeDestination[b] = (byte)(safeDestination[b] ^ tweakMask[b]);
                    safeDestination[1 + b] = (byte)(safeDestination[1 + b] ^ tweakMask[1 + b]);
                    safeDestination[2 + b] = (byte)(safeDestination[2 + b] ^ tweakMask[2 + b]);
                    safeDestination[3 + b] = (byte)(safeDestination[3 + b] ^ tweakMask[3 + b]);
                    safeDestination[4 + b] = (byte)(safeDestination[4 + b] ^ tweakMask[4 + b]);
                    safeDestination[5 + b] = (byte)(safeDestination[5 + b] ^ tweakMask[5 + b]);
                    safeDestination[6 + b] = (byte)(safeDestination[6 + b] ^ tweakMask[6 + b]);
                    safeDestination[7 + b] = (byte)(safeDestination[7 + b] ^ tweakMask[7 + b]);
                    safeDestination[8 + b] = (byte)(safeDestination[8 + b] ^ tweakMask[8 + b]);
                    safeDestination[9 + b] = (byte)(safeDestination[9 + b] ^ tweakMask[9 + b]);
                    safeDestination[10 + b] = (byte)(safeDestination[10 + b] ^ tweakMask[10 + b]);
                    safeDestination[11 + b] = (byte)(safeDestination[11 + b] ^ tweakMask[11 + b]);
                    safeDestination[12 + b] = (byte)(safeDestination[12 + b] ^ tweakMask[12 + b]);
                    safeDestination[13 + b] = (byte)(safeDestination[13 + b] ^ tweakMask[13 + b]);
                    safeDestination[14 + b] = (byte)(safeDestination[14 + b] ^ tweakMask[14 + b]);
                    safeDestination[15 + b] = (byte)(safeDestination[15 + b] ^ tweakMask[15 + b]);
                }
                if (leftOverSize != 0)
                {
                    // CS operation:
                    byte[] smallBuffer = new byte[BlockSize];
                    int bOffset, aOffset;
                    // Encryption processes the last full block with its own tweak and the stolen
                    // block with the next one; decryption swaps them, using the later tweak on the
                    // last full ciphertext block first.
                    if (isEncyrption)
                    {
                        bOffset = lessOneBlockCount * BlockSize;
                        aOffset = (lessOneBlockCount + 1) * BlockSize;
                    }
                    else
                    {
                        aOffset = lessOneBlockCount * BlockSize;
                        bOffset = (lessOneBlockCount + 1) * BlockSize;
                    }
                    // The held-back full block is whitened with the tweak at bOffset and copied
                    // out so it can be transformed on its own.
                    for (int k = 0; k < BlockSize; k++)
                    {
                        safeDestination[k + lessOneBlockCount * BlockSize] = (byte)(safeSource[k + lessOneBlockCount * BlockSize] ^ tweakMask[k + bOffset]);
                    }
                    Array.Copy(safeDestination, lessOneBlockCount * BlockSize, smallBuffer, 0, BlockSize);
                    if (isEncyrption)
                    {
                        tweakCount = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, smallBuffer, BlockSize, IntPtr.Zero, null, 0, smallBuffer, smallBuffer.Length, out outputSize, 0);
                    }
                    else
                    {
                        tweakCount = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, smallBuffer, BlockSize, IntPtr.Zero, null, 0, smallBuffer, smallBuffer.Length, out outputSize, 0);
                    }
                    if (tweakCount != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + tweakCount);
                    }
                    totalOutputSize += outputSize;
                    for (int k = 0; k < BlockSize; k++)
                    {
                        // Full transform of the last full block; its head becomes the partial
                        // output and its tail supplies the bytes stolen below.
                        safeDestination[k + lessOneBlockCount * BlockSize] = (byte)(smallBuffer[k] ^ tweakMask[k + bOffset]);
                    }

                    byte[] cPrime = smallBuffer;
                    // cPrime takes the leftover input bytes at the front; the partial output at
                    // the next block position takes the first leftoverSize bytes just produced.
                    i = 0;
                    for (; i < leftOverSize; i++)
                    {
                        cPrime[i] = safeSource[i + (lessOneBlockCount + 1) * BlockSize];
                        safeDestination[i + (lessOneBlockCount + 1) * BlockSize] = safeDestination[i + lessOneBlockCount * BlockSize];
                    }
                    // The rest of cPrime is filled from the tail of the block just produced,
                    // making a full block again.
                    i = leftOverSize;
                    for (; i < BlockSize; i++)
                    {
                        cPrime[i] = safeDestination[i + lessOneBlockCount * BlockSize];
                    }
                    // cPrime is whitened with the tweak at aOffset before and after its ECB pass,
                    // then replaces the last full block position.
                    for (int k = 0; k < BlockSize; k++)
                    {
                        cPrime[k] ^= tweakMask[k + aOffset];
                    }

                    if (isEncyrption)
                    {
                        tweakCount = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, cPrime, BlockSize, IntPtr.Zero, null, 0, cPrime, BlockSize, out outputSize, 0);
                    }
                    else
                    {
                        tweakCount = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, cPrime, BlockSize, IntPtr.Zero, null, 0, cPrime, BlockSize, out outputSize, 0);
                    }
                    if (tweakCount != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + tweakCount);
                    }
                    // Only leftoverSize is added here because the 16 bytes of this block were
                    // already counted; the total then equals count.
                    totalOutputSize += leftOverSize;

                    for (int k = 0; k < BlockSize; k++)
                    {
                        safeDestination[k + lessOneBlockCount * BlockSize] = (byte)(cPrime[k] ^ tweakMask[k + aOffset]);
                    }
                }

                // Same data-unit accounting as the native path: 40 bytes with 512-byte units leave
                // _position unchanged.
                _position += (totalOutputSize / _messageBlockLength);

                // Output at a nonzero offset was built in a scratch array and is copied out as
                // count bytes.
                if (outOffset > 0)
                {
                    Array.Copy(safeDestination, 0, destination, outOffset, count);
                }
                return totalOutputSize;
            }
        }

        // Supports in-place encryption only
        public void EncryptSector(byte[] data, long sectorNumber)
        {
            // sectorNumber is a byte position that must fall on a sector boundary, and the data is
            // encrypted in place; the sector index used as the tweak is sectorNumber / 512, so
            // position 1024 starts at sector 2.
            if (sectorNumber % SectorSize != 0)
            {
                throw new PgpException(ErrorOperationFailed, "Position should be positive multiple of MessageBlockLength");
            }

            // Only whole 512-byte sectors are accepted, so data.Length % 16 is 0 and the stealing
            // branch below finds no leftover bytes.
            if (data.Length % SectorSize != 0)
            {
                throw new PgpException(ErrorOperationFailed, "The length of the data should be positive multiple of MessageBlockLength");
            }

            int val = 0;

            if (s_preferXtsAesAlgorithm)
            {
                // Native XTS takes the starting sector index as an 8-byte tweak and processes the
                // whole buffer in one call, in place.
                byte[] tweakValue = BitConverter.GetBytes(sectorNumber / SectorSize);
                int ntStatus = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, data, data.Length, IntPtr.Zero, tweakValue, tweakValue.Length, data, data.Length, out val, 0);
                if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ntStatus);
                }
            }
            else
            {
                // Software XTS with the sector index as the starting tweak number, advanced once
                // per 512-byte sector.
                long msec = sectorNumber / SectorSize;
                int ret = 0;
                // Block counts: a 1024-byte buffer gives 64 blocks and no remainder, so all 64
                // take the bulk pass.
                int intermediateSectorCount = data.Length / BlockSize;
                int remainingSectorCount = data.Length % BlockSize;
                int lessOneBlockCount = remainingSectorCount == 0 ? intermediateSectorCount : intermediateSectorCount - 1;
                byte[] encryptedSectorNumber = null;
                byte[] tweakMask = new byte[data.Length];
                // Builds one tweak per block; a new sector number is encrypted with the tweak key
                // every 32 blocks (512 / 16), and each later block within a sector doubles the
                // previous tweak.
                for (int i = 0; i < lessOneBlockCount || i == 0; i++)
                {
                    if (i % (SectorSize / BlockSize) == 0)
                    {
                        encryptedSectorNumber = new byte[BlockSize];
                        byte[] sectorNumberBlock = new byte[BlockSize];
                        // The 8-byte sector number fills the first half of a zeroed 16-byte block
                        // before it is encrypted.
                        byte[] sectorNumberBytes = StringHelper.GetBytes(msec++, 8);
                        Array.Copy(sectorNumberBytes, 0, sectorNumberBlock, 0, sectorNumberBytes.Length);

                        // Encrypt as an ECB block with the tweak key the sector number
                        ret = AuthenticatedCore.BCryptEncrypt(_ptrTweakKeyHandle, sectorNumberBlock, sectorNumberBlock.Length, IntPtr.Zero, null, 0, encryptedSectorNumber, encryptedSectorNumber.Length, out val, 0);
                        if (ret != StatusSuccess)
                        {
                            throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                        }

                        if (i == 0)
                        {
                            // Advanced to the position
                            int m = (int)(sectorNumber % SectorSize) / BlockSize;
                            for (int j = 0; j < m; j++)
                            {
                                MultiplyByTwo(encryptedSectorNumber);
                            }
                        }
                    }

                    // Generate the tweak mask by encrypting the sector number with the tweak key
                    Array.Copy(encryptedSectorNumber, 0, tweakMask, i * BlockSize, BlockSize);
                    MultiplyByTwo(encryptedSectorNumber);
                }
                // Pre-whitening with the per-block tweaks, done in place on data.
                for (int i = 0; i < lessOneBlockCount; i++)
                {
                    // In-place encryption
                    int tmp = i * BlockSize;
                    data[tmp] ^= tweakMask[tmp];
                    data[1 + tmp] ^= tweakMask[1 + tmp];
                    data[2 + tmp] ^= tweakMask[2 + tmp];
                    data[3 + tmp] ^= tweakMask[3 + tmp];
                    data[4 + tmp] ^= tweakMask[4 + tmp];
                    data[5 + tmp] ^= tweakMask[5 + tmp];
                    data[6 + tmp] ^= tweakMask[6 + tmp];
                    data[7 + tmp] ^= tweakMask[7 + tmp];
                    data[8 + tmp] ^= tweakMask[8 + tmp];
                    data[9 + tmp] ^= tweakMask[9 + tmp];
                    data[10 + tmp] ^= tweakMask[10 + tmp];
                    data[11 + tmp] ^= tweakMask[11 + tmp];
                    data[12 + tmp] ^= tweakMask[12 + tmp];
                    data[13 + tmp] ^= tweakMask[13 + tmp];
                    data[14 + tmp] ^= tweakMask[14 + tmp];
                    data[15 + tmp] ^= tweakMask[15 + tmp];
                }
                // The whitened span is copied and the copy is the ECB input, while the output is
                // written back into data from its start.
                byte[] tempBuff = StringHelper.CloneSubArray(data, 0, lessOneBlockCount * BlockSize);
                ret = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, tempBuff, tempBuff.Length, IntPtr.Zero, null, 0, data, data.Length, out val, 0);
                if (ret != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                }
                // Post-whitening with the same tweaks finishes XTS for every whole block.
                for (int i = 0; i < lessOneBlockCount; i++)
                {
                    int tmp = i * BlockSize;
                    data[tmp] ^= tweakMask[tmp];
                    data[1 + tmp] ^= tweakMask[1 + tmp];
                    data[2 + tmp] ^= tweakMask[2 + tmp];
                    data[3 + tmp] ^= tweakMask[3 + tmp];
                    data[4 + tmp] ^= tweakMask[4 + tmp];
                    data[5 + tmp] ^= tweakMask[5 + tmp];
                    data[6 + tmp] ^= tweakMask[6 + tmp];
                    data[7 + tmp] ^= tweakMask[7 + tmp];
                    data[8 + tmp] ^= tweakMask[8 + tmp];
                    data[9 + tmp] ^= tweakMask[9 + tmp];
                    data[10 + tmp] ^= tweakMask[10 + tmp];
                    data[11 + tmp] ^= tweakMask[11 + tmp];
                    data[12 + tmp] ^= tweakMask[12 + tmp];
                    data[13 + tmp] ^= tweakMask[13 + tmp];
                    data[14 + tmp] ^= tweakMask[14 + tmp];
                    data[15 + tmp] ^= tweakMask[15 + tmp];
                }
                // Ciphertext stealing, only reached when the length is not a multiple of 16.
                if (remainingSectorCount != 0)
                {
                    // CS operation:
                    byte[] smallBuffer = new byte[BlockSize];
                    // encryptedSectorNumber was doubled once past the last bulk block, so it is
                    // the tweak for the held-back block; doubling it again at the end of this step
                    // gives the tweak for the stolen block.
                    for (int i = 0; i < BlockSize; i++)
                    {
                        data[i + lessOneBlockCount * BlockSize] ^= encryptedSectorNumber[i];
                    }
                    ret = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, StringHelper.CloneSubArray(data, lessOneBlockCount * BlockSize, BlockSize), BlockSize, IntPtr.Zero, null, 0, smallBuffer, smallBuffer.Length, out val, 0);
                    if (ret != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                    }
                    for (int i = 0; i < BlockSize; i++)
                    {
                        data[i + lessOneBlockCount * BlockSize] = (byte)(smallBuffer[i] ^ encryptedSectorNumber[i]);
                    }
                    MultiplyByTwo(encryptedSectorNumber);
                    byte[] cPrime = new byte[BlockSize];
                    // Leftover plaintext moves into cPrime while the head of the block just
                    // encrypted becomes the partial output block.
                    for (int i = 0; i < remainingSectorCount; i++)
                    {
                        cPrime[i] = data[i + (lessOneBlockCount + 1) * BlockSize];
                        data[i + (lessOneBlockCount + 1) * BlockSize] = data[i + lessOneBlockCount * BlockSize];
                    }
                    for (int i = remainingSectorCount; i < BlockSize; i++)
                    {
                        cPrime[i] = data[i + lessOneBlockCount * BlockSize];
                    }
                    for (int i = 0; i < BlockSize; i++)
                    {
                        cPrime[i] ^= encryptedSectorNumber[i];
                    }
                    // The rebuilt block is encrypted with the later tweak and stored at the
                    // held-back block position.
                    ret = AuthenticatedCore.BCryptEncrypt(_ptrKeyHandle, cPrime, BlockSize, IntPtr.Zero, null, 0, smallBuffer, smallBuffer.Length, out val, 0);
                    if (ret != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                    }
                    for (int i = 0; i < BlockSize; i++)
                    {
                        data[i + lessOneBlockCount * BlockSize] = (byte)(smallBuffer[i] ^ encryptedSectorNumber[i]);
                    }
                }
            }
        }

        // Support in-place decryption only
        public void DecryptSector(byte[] data, long sectorNumber)
        {
            // Mirror of EncryptSector for in-place decryption with the same sector-aligned byte
            // position and whole-sector length rules.
            if (sectorNumber % SectorSize != 0)
            {
                throw new PgpException(ErrorOperationFailed, "Position should be positive multiple of MessageBlockLength");
            }

            if (data.Length % SectorSize != 0)
            {
                throw new PgpException(ErrorOperationFailed, "The length of the data should be positive multiple of MessageBlockLength");
            }

            int val = 0;

            if (s_preferXtsAesAlgorithm)
            {
                // Same tweak as EncryptSector, so a sector decrypts with the value it was
                // encrypted under.
                byte[] tweakValue = BitConverter.GetBytes(sectorNumber / SectorSize);
                int ntStatus = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, data, data.Length, IntPtr.Zero, tweakValue, tweakValue.Length, data, data.Length, out val, 0);
                if (ntStatus != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Decrypt Error: " + ntStatus);
                }
            }
            else
            {
                // Tweak generation below matches EncryptSector block for block; only the ECB
                // direction and the stealing order differ.
                long msec = sectorNumber / SectorSize;
                int ret = 0;
                int intermediateSectorCount = data.Length / BlockSize;
                int remainingSectorCount = data.Length % BlockSize;
                int lessOneBlockCount = remainingSectorCount == 0 ? intermediateSectorCount : intermediateSectorCount - 1;
                byte[] encryptedSectorNumber = null;
                byte[] tweakMask = new byte[data.Length];
                for (int i = 0; i < lessOneBlockCount || i == 0; i++)
                {
                    if (i % (SectorSize / BlockSize) == 0)
                    {
                        encryptedSectorNumber = new byte[BlockSize];
                        byte[] sectorNumberBlock = new byte[BlockSize];
                        byte[] sectorNumberBytes = StringHelper.GetBytes(msec++, 8);
                        Array.Copy(sectorNumberBytes, 0, sectorNumberBlock, 0, sectorNumberBytes.Length);

                        // Encrypt as an ECB block with the tweak key the sector number
                        ret = AuthenticatedCore.BCryptEncrypt(_ptrTweakKeyHandle, sectorNumberBlock, sectorNumberBlock.Length, IntPtr.Zero, null, 0, encryptedSectorNumber, encryptedSectorNumber.Length, out val, 0);
                        if (ret != StatusSuccess)
                        {
                            throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                        }

                        if (i == 0)
                        {
                            // Advanced to the position
                            int m = (int)(sectorNumber % SectorSize) / BlockSize;
                            for (int j = 0; j < m; j++)
                            {
                                MultiplyByTwo(encryptedSectorNumber);
                            }
                        }
                    }

                    // Generate the tweak mask by encrypting the sector number with the tweak key
                    Array.Copy(encryptedSectorNumber, 0, tweakMask, i * BlockSize, BlockSize);
                    MultiplyByTwo(encryptedSectorNumber);
                }
                for (int i = 0; i < lessOneBlockCount; i++)
                {
                    int tmp = i * BlockSize;
                    data[tmp] ^= tweakMask[tmp];
                    data[1 + tmp] ^= tweakMask[1 + tmp];
                    data[2 + tmp] ^= tweakMask[2 + tmp];
                    data[3 + tmp] ^= tweakMask[3 + tmp];
                    data[4 + tmp] ^= tweakMask[4 + tmp];
                    data[5 + tmp] ^= tweakMask[5 + tmp];
                    data[6 + tmp] ^= tweakMask[6 + tmp];
                    data[7 + tmp] ^= tweakMask[7 + tmp];
                    data[8 + tmp] ^= tweakMask[8 + tmp];
                    data[9 + tmp] ^= tweakMask[9 + tmp];
                    data[10 + tmp] ^= tweakMask[10 + tmp];
                    data[11 + tmp] ^= tweakMask[11 + tmp];
                    data[12 + tmp] ^= tweakMask[12 + tmp];
                    data[13 + tmp] ^= tweakMask[13 + tmp];
                    data[14 + tmp] ^= tweakMask[14 + tmp];
                    data[15 + tmp] ^= tweakMask[15 + tmp];
                }
                // As in EncryptSector, the whitened span is copied and the copy is the input, with
                // output written back into data.
                byte[] tempBuff = StringHelper.CloneSubArray(data, 0, lessOneBlockCount * BlockSize);

                ret = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, tempBuff, tempBuff.Length, IntPtr.Zero, null, 0, data, data.Length, out val, 0);
                if (ret != StatusSuccess)
                {
                    throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                }
                for (int i = 0; i < lessOneBlockCount; i++)
                {
                    int tmp = i * BlockSize;
                    data[tmp] ^= tweakMask[tmp];
                    data[1 + tmp] ^= tweakMask[1 + tmp];
                    data[2 + tmp] ^= tweakMask[2 + tmp];
                    data[3 + tmp] ^= tweakMask[3 + tmp];
                    data[4 + tmp] ^= tweakMask[4 + tmp];
                    data[5 + tmp] ^= tweakMask[5 + tmp];
                    data[6 + tmp] ^= tweakMask[6 + tmp];
                    data[7 + tmp] ^= tweakMask[7 + tmp];
                    data[8 + tmp] ^= tweakMask[8 + tmp];
                    data[9 + tmp] ^= tweakMask[9 + tmp];
                    data[10 + tmp] ^= tweakMask[10 + tmp];
                    data[11 + tmp] ^= tweakMask[11 + tmp];
                    data[12 + tmp] ^= tweakMask[12 + tmp];
                    data[13 + tmp] ^= tweakMask[13 + tmp];
                    data[14 + tmp] ^= tweakMask[14 + tmp];
                    data[15 + tmp] ^= tweakMask[15 + tmp];
                }
                if (remainingSectorCount != 0)
                {
                    // CS operation:
                    byte[] smallBuffer = new byte[BlockSize];
                    // Decryption needs the later tweak first: a doubled copy leaves
                    // encryptedSectorNumber unchanged for the stolen block afterwards.
                    byte[] tweakMask2 = new byte[encryptedSectorNumber.Length];
                    Array.Copy(encryptedSectorNumber, 0, tweakMask2, 0, encryptedSectorNumber.Length);
                    MultiplyByTwo(tweakMask2);
                    for (int i = 0; i < BlockSize; i++)
                    {
                        data[i + lessOneBlockCount * BlockSize] ^= tweakMask2[i];
                    }
                    ret = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, StringHelper.CloneSubArray(data, lessOneBlockCount * BlockSize, BlockSize), BlockSize, IntPtr.Zero, null, 0, smallBuffer, smallBuffer.Length, out val, 0);
                    if (ret != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                    }
                    for (int i = 0; i < BlockSize; i++)
                    {
                        data[i + lessOneBlockCount * BlockSize] = (byte)(smallBuffer[i] ^ tweakMask2[i]);
                    }
                    // Rebuilds the block encrypted last during encryption from the leftover
                    // ciphertext bytes and the tail of the block just decrypted.
                    byte[] cPrime = new byte[BlockSize];
                    for (int i = 0; i < remainingSectorCount; i++)
                    {
                        cPrime[i] = data[i + (lessOneBlockCount + 1) * BlockSize];
                        data[i + (lessOneBlockCount + 1) * BlockSize] = data[i + lessOneBlockCount * BlockSize];
                    }
                    for (int i = remainingSectorCount; i < BlockSize; i++)
                    {
                        cPrime[i] = data[i + lessOneBlockCount * BlockSize];
                    }
                    // The earlier tweak undoes the stolen block, whose plaintext lands at the
                    // held-back block position.
                    for (int i = 0; i < BlockSize; i++)
                    {
                        cPrime[i] ^= encryptedSectorNumber[i];
                    }
                    ret = AuthenticatedCore.BCryptDecrypt(_ptrKeyHandle, cPrime, BlockSize, IntPtr.Zero, null, 0, smallBuffer, smallBuffer.Length, out val, 0);
                    if (ret != StatusSuccess)
                    {
                        throw new PgpException(ErrorOperationFailed, "Encrypt Error: " + ret);
                    }
                    for (int i = 0; i < BlockSize; i++)
                    {
                        data[i + lessOneBlockCount * BlockSize] = (byte)(smallBuffer[i] ^ encryptedSectorNumber[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Doubles a 16-byte tweak in GF(2^128) with byte 0 least significant, as XTS requires:
        /// every byte shifts left one bit and takes the top bit of the byte before it. A carry out
        /// of byte 15 is reduced by XORing 135 into byte 0, so 00..00 80 (high bit of byte 15 set)
        /// becomes 87 00..00.
        /// </summary>
        private void MultiplyByTwo(byte[] input)
        {
            byte currentByte = 0;
            byte remainder = 0;
            for (int i = 0; i < BlockSize; i++)
            {
                remainder = (byte)(input[i] >> 7);
                input[i] = (byte)(((input[i] << 1) | currentByte) & 0xFF);
                currentByte = remainder;
            }
            if (remainder > 0)
            {
                input[0] ^= 135;
            }
        }
        /// <summary>
        /// Frees the native handles now and suppresses the finalizer, which would otherwise repeat
        /// the work.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Key handles and key object buffers are released before the algorithm provider is closed,
        /// since the keys were created from it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            FreeKeyHandleAndKeyObjectBuffer();
            if (_ptrAlgorithm != IntPtr.Zero)
            {
                AuthenticatedCore.BCryptCloseAlgorithmProvider(_ptrAlgorithm, 0);
                _ptrAlgorithm = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Each handle or buffer is freed only when nonzero and then reset to zero, so repeated
        /// calls from SetKey, Initialize, Dispose and the finalizer do not free anything twice.
        /// </summary>
        private void FreeKeyHandleAndKeyObjectBuffer()
        {
            if (_ptrKeyHandle != IntPtr.Zero)
            {
                AuthenticatedCore.BCryptDestroyKey(_ptrKeyHandle);
                _ptrKeyHandle = IntPtr.Zero;
            }
            if (_ptrKeyDataBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ptrKeyDataBuffer);
                _ptrKeyDataBuffer = IntPtr.Zero;
            }
            if (_ptrTweakKeyHandle != IntPtr.Zero)
            {
                AuthenticatedCore.BCryptDestroyKey(_ptrTweakKeyHandle);
                _ptrTweakKeyHandle = IntPtr.Zero;
            }
            if (_ptrTweakKeyDataBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ptrTweakKeyDataBuffer);
                _ptrTweakKeyDataBuffer = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Fills count bytes starting at offset as padding whose length is count; Encrypt passes 16
        /// - mod, so mod 13 gives 3 bytes: PKCS7 writes 03 03 03, ANSI X9.23 writes 00 00 03, ISO
        /// 10126 writes two random bytes then 03, Zeros writes three zeros. Other modes, including
        /// None, leave the block unchanged.
        /// </summary>
        private static void PadBlock(byte[] source, int offset, int count, PaddingMode paddingMode)
        {
            if (count > 0)
            {
                switch (paddingMode)
                {
                    case PaddingMode.ISO10126:
                        CryptoUtilities.FillRandomRange(source, offset, count - 1);
                        source[offset + count - 1] = (byte)(count);
                        break;

                    case PaddingMode.ANSIX923:
                        for (int i = 0; i < count - 1; i++)
                        {
                            source[offset + i] = 0;
                        }
                        source[offset + count - 1] = (byte)(count);
                        break;

                    case PaddingMode.Zeros:
                        for (int i = 0; i < count; i++)
                        {
                            source[offset + i] = 0;
                        }
                        break;

                    case PaddingMode.PKCS7:
                        for (int i = 0; i < count; i++)
                        {
                            source[offset + i] = (byte)(count);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Returns a copy of the first count bytes with the padding removed. PKCS7, ANSI X9.23 and
        /// ISO 10126 read the length from the last byte, so 32 bytes ending in 04 return 28; Zeros
        /// counts trailing zero bytes; other modes remove nothing.
        /// </summary>
        private static byte[] Unpad(byte[] source, int offset, int count, PaddingMode paddingMode)
        {
            int paddingSize = 0;

            if (count > 0)
            {
                switch (paddingMode)
                {
                    case PaddingMode.ISO10126:
                        byte lastByte = source[offset + count - 1];
                        paddingSize = lastByte;
                        break;
                    case PaddingMode.ANSIX923:
                        byte lastPadding = source[offset + count - 1];
                        paddingSize = lastPadding;
                        break;
                    case PaddingMode.Zeros:
                        // Walks back from the end while bytes are zero, stopping at the start of
                        // the span if every byte is zero.
                        while (count > paddingSize && source[offset + count - paddingSize - 1] == 0)
                        {
                            paddingSize++;
                        }
                        break;
                    case PaddingMode.PKCS7:
                        byte padding = source[offset + count - 1];
                        paddingSize = padding;
                        break;
                    default:
                        break;
                }
                // The only rule checked here is that the padding length does not exceed count; a
                // larger value points to a wrong key or corrupt data.
                if (paddingSize > count)
                {
                    throw new PgpException(ErrorInvalidLength, "Invalid padding. This may be an indication that the key is incorrect.");
                }
            }

            // For empty input paddingSize stays 0 and an empty array is returned.
            byte[] target = new byte[count - paddingSize];
            Array.Copy(source, offset, target, 0, target.Length);
            return target;
        }

        private CipherMode _cipherMode;
        private PaddingMode _paddingMode;
        /// <summary>
        /// Chaining IV or counter for non-XTS modes, updated in place by BCrypt and
        /// CounterModeEncryption; null in ECB and XTS.
        /// </summary>
        private byte[] _initVector;
        private int _initVectorLength;
        /// <summary>
        /// XTS data-unit number for the next TransformData call, set by SetPosition and advanced by
        /// the number of whole units processed.
        /// </summary>
        private long _position;
        /// <summary>
        /// XTS data-unit size in bytes; zero until SetKey or SetMessageBlockLength sets it.
        /// </summary>
        private int _messageBlockLength;
        /// <summary>
        /// Shared by all instances and set only by the static constructor: true when the native
        /// XTS-AES provider could be opened.
        /// </summary>
        private static bool s_preferXtsAesAlgorithm;
        private int _cfbBlockSizeInBytes = BlockSize;
        private IntPtr _ptrAlgorithm = IntPtr.Zero;
        private IntPtr _ptrKeyHandle = IntPtr.Zero;
        /// <summary>
        /// Unmanaged key object storage for the data key; released together with _ptrKeyHandle.
        /// </summary>
        private IntPtr _ptrKeyDataBuffer = IntPtr.Zero;
        /// <summary>
        /// Used only by software XTS: the key that encrypts sector numbers into tweaks.
        /// </summary>
        private IntPtr _ptrTweakKeyHandle = IntPtr.Zero;
        private IntPtr _ptrTweakKeyDataBuffer = IntPtr.Zero;
        /// <summary>
        /// Reusable counter-mode keystream buffer, grown on demand by CounterModeEncryption.
        /// </summary>
        private byte[] _ctrModeKeyStream = SecurityProvider.EmptyBytes;
    }
}
