/*
 * Provides the base for authenticated ciphers. It stores the tag length, associated data, tag and
 * nonce, and routes the standard CreateEncryptor and CreateDecryptor calls to two abstract factory
 * methods that each subclass supplies. Encryptors receive the key, the nonce and the stored
 * associated data. Decryptors also receive the stored tag, so SetTag must run before a decryptor
 * is built. Static helpers convert between algorithm names and numeric ids and build an instance
 * from either.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal abstract class AeadAlgorithm : SymmetricCipherBase
    {
        public const int BaseErrorCode = 2001;
        public const int AesGcmId = 0;
        public const int ChaCha20Poly1305Id = 1;
        public const int ExtraAlgorithmId = 2;

        private int tagLength;
        /// <summary>
        /// Allowed tag lengths in bits. Subclass constructors assign it before calling
        /// SetTagLength, because IsValidTagSize reads it.
        /// </summary>
        protected KeySizes[] TagSizes;

        public abstract ICryptoStream CreateGcmEncryptor(byte[] c, byte[] d, byte[] e);
        public abstract ICryptoStream CreateGcmDecryptor(byte[] c, byte[] d, byte[] e, byte[] f);

        public virtual void SetAssociatedData(byte[] c) { this.associatedData = (byte[])c.Clone(); }
        public virtual byte[] GetAssociatedData() { return this.associatedData; }
        /// <summary>
        /// Keeps the caller's array itself, whereas SetIV and SetAssociatedData store clones.
        /// </summary>
        public virtual void SetTag(byte[] c) { this.Tag = c; }
        public virtual byte[] GetTag() { return this.Tag; }
        public virtual int GetTagLength() { return this.tagLength; }
        /// <summary>
        /// Zero skips the range check. Any other value must lie in TagSizes: with a 96..128 step 8
        /// range, 104 passes and 100 throws.
        /// </summary>
        public virtual void SetTagLength(int c) { if (c != 0 && !this.IsValidTagSize(c)) throw new CryptoException2("Tag length is not valid."); this.tagLength = c; }
        public override void SetIV(byte[] c) { this.IVValue = (byte[])c.Clone(); }
        /// <summary>
        /// The size test is in bits, so 12 bytes are checked as 96. The base accepts every size,
        /// and a rejected nonce leaves the stored IV unchanged.
        /// </summary>
        public virtual bool TrySetIv(byte[] c) { if (this.IsValidNonceSize(c.Length * 8)) { this.IVValue = (byte[])c.Clone(); return true; } return false; }
        /// <summary>
        /// A missing key is generated first. The stored IV is used as it is, and the stream comes
        /// from CreateGcmEncryptor through CreateEncryptorWith.
        /// </summary>
        public override ICryptoTransform CreateEncryptor() { if (this.KeyValue == null) GenerateKey(); return this.CreateEncryptorWith(this.KeyValue, this.IVValue, this.associatedData); }
        public override ICryptoTransform CreateDecryptor() { return this.CreateDecryptorWith(this.KeyValue, this.IVValue, this.associatedData); }
        public override ICryptoTransform CreateEncryptor(byte[] c, byte[] d) { return this.CreateGcmEncryptor(c, d, this.associatedData); }
        public override ICryptoTransform CreateDecryptor(byte[] c, byte[] d) { return this.CreateGcmDecryptor(c, d, this.associatedData, this.Tag); }
        public ICryptoStream CreateEncryptorWith(byte[] c, byte[] d, byte[] e) { return this.CreateGcmEncryptor(c, d, e); }
        public ICryptoStream CreateDecryptorWith(byte[] c, byte[] d, byte[] e) { return this.CreateGcmDecryptor(c, d, e, this.Tag); }
        public static AeadAlgorithm CreateDefault() { return AeadAlgorithm.CreateByName("AES-GCM"); }
        /// <summary>
        /// Names are matched without regard to case, so "aes-gcm" gives id 0 and CreateById builds
        /// a GcmCore from it.
        /// </summary>
        public static AeadAlgorithm CreateByName(string c) { return AeadAlgorithm.CreateById(AeadAlgorithm.GetAlgorithmId(c)); }

        public static AeadAlgorithm CreateById(int c)
        {
            // When FIPS compliance mode is on, every id is rejected before it is examined.
            if (SecurityProvider.FipsCompliantEnabled) throw new CryptoException2("This algorithm is not supported in FIPS compliance mode.");
            if (c == 0) return new GcmCore();
            if (c == 1) return new GcmCipher();
            // Any id other than 0 or 1, ExtraAlgorithmId included, ends here.
            throw new CryptoException2("Cryptographic algorithmId " + c + " is not supported.");
        }

        private bool IsValidTagSize(int c)
        {
            for (int i = 0; i < this.TagSizes.Length; i++)
            {
                KeySizes keySizes = this.TagSizes[i];
                // Walks each range from MinSize to MaxSize in SkipSize steps, so a 96..128 step 8
                // range accepts 96, 104, 112, 120 and 128.
                for (int j = keySizes.MinSize; j <= keySizes.MaxSize; j += keySizes.SkipSize)
                {
                    if (j == c) return true;
                }
            }
            return false;
        }

        protected virtual bool IsValidNonceSize(int c) => true;

        public static int GetAlgorithmId(string c)
        {
            // Upper-cased with the invariant culture so the match does not depend on the current
            // locale.
            c = c.ToUpper(CultureInfo.InvariantCulture);
            if (AeadAlgorithm.AesGcmAlgorithmName.Equals(c)) return 0;
            if (AeadAlgorithm.ChaCha20Poly1305AlgorithmName.Equals(c)) return 1;
            throw new CryptoException2("Cryptographic algorithm " + c + " is not supported.");
        }

        public static string GetAlgorithmName(int c)
        {
            if (c == 0) return AeadAlgorithm.AesGcmAlgorithmName;
            if (c == 1) return AeadAlgorithm.ChaCha20Poly1305AlgorithmName;
            // Unknown ids get a name here rather than an exception, unlike GetAlgorithmId.
            return AeadAlgorithm.InvalidAlgorithmName;
        }

        public static string AesGcmAlgorithmName = "AES-GCM";
        public static string ChaCha20Poly1305AlgorithmName = "CHACHA20-POLY1305";
        public static string InvalidAlgorithmName = "Invalid";
        protected byte[] Tag = new byte[0];
        private byte[] associatedData = new byte[0];
    }
}
