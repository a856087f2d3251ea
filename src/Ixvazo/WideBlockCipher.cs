/*
 * Configures a cipher with a 512-bit block, a 256-bit key and no padding by default. It also holds
 * a 64-bit tweak, which is passed along with the key, IV, mode and padding into each encryptor or
 * decryptor it creates. The tweak, mode and padding are value types passed at creation, so
 * changing them later does not affect transforms already made.
 */
namespace Ixvazo {
    internal sealed class WideBlockCipher : SymmetricCipherBase {
        private long tweak;
        public WideBlockCipher() {
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(256, 256, 0)};
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]{new System.Security.Cryptography.KeySizes(512, 512, 0)};
            BlockSizeValue = 512;
            FeedbackSizeValue = 512;
            KeySizeValue = 256;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        public void SetTweak(long value) {
            tweak = value;
        }
        public long GetTweak() {
            return tweak;
        }
        public override byte[] IV {
            get {
                return this.GetIV();
            }
            set {
                SetIV(value);
            }
        }
        public override void SetIV(byte[] value) {
            // Stores a copy, so later changes to the caller's array do not alter the IV; a null
            // value throws when Clone is called.
            IVValue = (byte[])value.Clone();
        }
        public override byte[] GetIV() {
            // Returns the stored array itself, not a copy.
            return IVValue;
        }
        public override void GenerateKey() {
            SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
        }
        public override void GenerateIV() {
            // Sixty-four random bytes, exactly one 512-bit block.
            SetIV(CryptoUtilities.GenerateRandomBytes(BlockSizeValue / 8));
        }
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            return new WideBlockDecryptor(key, iv, ModeValue, PaddingValue, tweak);
        }
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            return new WideBlockEncryptor(key, iv, ModeValue, PaddingValue, tweak);
        }
    }
}
