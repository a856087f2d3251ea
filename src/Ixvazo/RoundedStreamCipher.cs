using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>Represents a stream cipher with a 512-bit block, a selectable number of rounds and a block counter.</summary>
    internal sealed class RoundedStreamCipher : SymmetricCipherBase
    {
        // the number of rounds can be 8, 12 or 20 (default is 20)
        private int m_rounds;

        protected ulong Counter;
        private int m_blockStep = 1;

        /// <summary>Initializes a new instance of the RoundedStreamCipher class.</summary>
        public RoundedStreamCipher()
        {
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 128) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(512, 512, 0) };
            // default is a 512 bit block and a 256 bit key
            BlockSizeValue = 512;
            FeedbackSizeValue = 512;
            KeySizeValue = 256;
            m_rounds = 20;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public void SetCounter(ulong value)
        {
            Counter = value;
        }

        public ulong GetCounter()
        {
            return (Counter);
        }

        /// <summary>Sets the number of rounds.</summary>
        public void SetRounds(int roundsValue)
        {
            switch (roundsValue)
            {
                case 8:
                case 12:
                case 20:
                    m_rounds = roundsValue;
                    break;
                default:
                    throw new CryptoException2("The number of rounds must be 8, 12, or 20.");
            }
        }

        /// <summary>Sets the block step.</summary>
        public void SetBlockStep(int blockStep)
        {
            this.m_blockStep = blockStep;
        }

        public int GetBlockStep()
        {
            return m_blockStep;
        }

        /// <summary>Gets or sets the initialization vector (IV) to use for the symmetric algorithm.</summary>
        public override byte[] IV
        {
            get { return (this.GetIV()); }
            set { this.SetIV(value); }
        }

        /// <summary>Sets the initialization vector (IV) to use for the symmetric algorithm.</summary>
        public override void SetIV(byte[] rgbIV)
        {
            IVValue = (byte[])rgbIV.Clone();
        }

        /// <summary>Gets the initialization vector (IV) to use for the symmetric algorithm.</summary>
        public override byte[] GetIV()
        {
            return IVValue;
        }

        /// <summary>Generates a random key for the symmetric algorithm.</summary>
        public override void GenerateKey()
        {
            SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
        }

        /// <summary>Generates a random initialization vector (IV) to use for the symmetric algorithm.</summary>
        public override void GenerateIV()
        {
            SetIV(CryptoUtilities.GenerateRandomBytes(FeedbackSizeValue / 8));
        }

        /// <summary>Creates a decryptor with the specified key and initialization vector (IV) and the current settings.</summary>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new Block64ModeTransform(rgbKey, rgbIV, ModeValue, PaddingValue, Counter, m_rounds, m_blockStep);
        }

        /// <summary>Creates an encryptor with the specified key and initialization vector (IV) and the current settings.</summary>
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new Block64EcbTransform(rgbKey, rgbIV, ModeValue, PaddingValue, Counter, m_rounds, m_blockStep);
        }
    }
}
