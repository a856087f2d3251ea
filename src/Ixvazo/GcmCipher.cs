/*
 * Sets up a GCM authenticated cipher limited to a 128-bit block, a 256-bit key and a 128-bit tag.
 * It hands the key, nonce, associated data and its settings to encryptor and decryptor streams.
 * The tag size and verify-only flag are passed by value when a stream is created, so later changes
 * affect only streams created afterwards.
 */
namespace Ixvazo {
    internal sealed partial class GcmCipher : AeadAlgorithm {
        /// <summary>
        /// Starts at 0 until SetTagSize is called, and is kept apart from the tag length set
        /// through SetTagLength; the encryptor receives both values.
        /// </summary>
        private long tagSize;
        private bool verifyOnly;
        public GcmCipher() {
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(128, 128, 0)};
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(256, 256, 0)};
            // The minimum and maximum are both 128, so the 64-bit step admits no other tag size.
            TagSizes = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(128, 128, 64)};
            KeySizeValue = 256;
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            verifyOnly = false;
            SetTagLength(128);
        }
        protected override bool IsValidNonceSize(int size) {
            // Sizes are in bits, so only 8-byte or 12-byte nonces pass.
            return size == 64 || size == 96;
        }
        public override void GenerateKey() {
            SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
        }
        public override void GenerateIV() {
            // Twelve random bytes give a 96-bit nonce, one of the two sizes IsValidNonceSize
            // accepts.
            SetIV(CryptoUtilities.GenerateRandomBytes(12));
        }
        public void SetTagSize(long value) {
            tagSize = value;
        }
        public long GetTagSize() {
            return tagSize;
        }
        public void SetVerifyOnly(bool value) {
            verifyOnly = value;
        }
        public bool IsVerifyOnly() {
            return verifyOnly;
        }
        public override ICryptoStream CreateGcmEncryptor(byte[] key, byte[] iv, byte[] associatedData) {
            return new GcmCipher.GcmEncryptor(key, iv, associatedData, GetTagLength(), tagSize, verifyOnly);
        }
        public override ICryptoStream CreateGcmDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag) {
            return new GcmCipher.GcmDecryptor(key, iv, associatedData, tag, tagSize, verifyOnly);
        }
    }
}
