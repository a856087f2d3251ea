/*
 * Extends SymmetricAlgorithm with virtual Get/Set methods over its Key, IV, KeySize, BlockSize and
 * FeedbackSize properties. It also adds a Mode setter that stores mode values the base setter is
 * not asked to check. Subclasses set the protected size, mode and padding fields directly and
 * store keys and IVs through SetKeyBytes and SetIV.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal abstract class SymmetricCipherBase : SymmetricAlgorithm
    {
        public override CipherMode Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                // Mode values 1 through 7 (CBC, ECB, OFB, CFB, CTS and the numeric values 6 and 7)
                // skip the base setter and go straight to ModeValue; any other value passes
                // through the base setter first.
                if (value != CipherMode.CTS && value != (CipherMode)6)
                {
                    if (value < CipherMode.CBC || CipherMode.CFB < value)
                    {
                        if (value != (CipherMode)7)
                        {
                            base.Mode = value;
                        }
                    }
                }
                this.ModeValue = value;
            }
        }
        public virtual int GetKeySize()
        {
            return this.KeySize;
        }

        public virtual void SetKeySize(int b)
        {
            this.KeySize = b;
        }

        public virtual int GetBlockSize()
        {
            return this.BlockSize;
        }

        public virtual void SetBlockSize(int b)
        {
            this.BlockSize = b;
        }

        public virtual int GetFeedbackSize()
        {
            return this.FeedbackSize;
        }

        public virtual void SetFeedbackSize(int b)
        {
            this.FeedbackSize = b;
        }

        public virtual byte[] GetIV()
        {
            return this.IV;
        }

        public virtual void SetIV(byte[] b)
        {
            // The array is cloned before it is assigned, so later changes the caller makes to b do
            // not reach the stored IV; a null b throws NullReferenceException.
            this.IV = (byte[])b.Clone();
        }

        /// <summary>
        /// With no key set, the base Key getter first calls GenerateKey, which in the subclasses
        /// shown stores random bytes through SetKeyBytes.
        /// </summary>
        public virtual byte[] GetKey()
        {
            return this.Key;
        }

        public virtual void SetKeyBytes(byte[] b)
        {
            this.Key = (byte[])b.Clone();
        }

        protected SymmetricCipherBase()
        {
        }
    }
}
