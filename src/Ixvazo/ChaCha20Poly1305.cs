/*
 * Runs ChaCha20Core encryption with a Poly1305Authenticator over the ciphertext. The first Encrypt
 * or Decrypt of a segment re-keys both from the stored key, nonce and initial counter and feeds in
 * the associated data; later calls continue the same keystream and MAC. ProcessSegment handles one
 * final slice, closes the MAC with padding and the two lengths, then stores or checks the tag.
 * Initialize must run before processing, since the key, nonce and associated data are used as
 * given.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// This is ChaCha20-Poly1305 AEAD. state 0 means not started, 1 means associated data has been
    /// absorbed, and 2 means data is being processed. Each finished segment returns to 0, so the
    /// next call re-keys from the same key and nonce. After an encrypted segment, encrypting again
    /// needs a new nonce from Configure or Initialize, so the keystream is never used twice.
    /// </summary>
    internal sealed class ChaCha20Poly1305
    {
        
        public ChaCha20Poly1305()
        {
            Reset();
        }

        
        /// <summary>
        /// Clears the key, nonce and associated data, so Initialize is needed again.
        /// </summary>
        public int Reset()
        {
            cipher.Reset();
            authenticator.Restart();
            this.state = 0;
            processedLength = 0L;
            encrypting = true;
            tag = new byte[16];
            tagBits = 128;
            associatedData = null;
            nonce = null;
            key = null;
            initialCounter = 0L;
            authenticationDisabled = false;
            nonceUsed = false;
            return 0;
        }

        
        /// <summary>
        /// Returns the stored array itself; an encrypting ProcessSegment writes the tag into it.
        /// </summary>
        public byte[] GetTag()
        {
            return tag;
        }

        
        public void SetTag(byte[] c)
        {
            tag = c;
        }

        
        public bool IsAuthenticationDisabled()
        {
            return authenticationDisabled;
        }

        
        public void SetAuthenticationDisabled(bool c)
        {
            authenticationDisabled = c;
        }

        
        /// <summary>
        /// c is the key, d the nonce (12 or 8 bytes, see ChaCha20Core.SetupState), e the associated
        /// data (non-null; empty for none), f the tag to fill or check, g the tag size in bits, i
        /// the initial block counter, and k the direction for ProcessSegment. It does not reset
        /// state or processedLength.
        /// </summary>
        public void Initialize(byte[] c, byte[] d, byte[] e, byte[] f, int g, long i, bool k)
        {
            key = c;
            nonce = d;
            associatedData = e;
            tag = f;
            tagBits = g;
            initialCounter = i;
            encrypting = k;
            nonceUsed = false;
            authenticator.Restart();
        }

        
        /// <summary>
        /// Keeps the key, counter and direction; any unfinished segment is dropped because state
        /// and processedLength return to 0.
        /// </summary>
        public void Configure(byte[] c, byte[] d, byte[] e, int f)
        {
            nonce = c;
            associatedData = d;
            tag = e;
            tagBits = f;
            cipher.Reset();
            authenticator.Restart();
            processedLength = 0L;
            this.state = 0;
            nonceUsed = false;
        }

        
        /// <summary>
        /// Works in place and returns the same array; it sets the direction that a later
        /// ProcessSegment uses.
        /// </summary>
        public byte[] Encrypt(byte[] c)
        {
            c = ProcessData(c, true);
            encrypting = true;
            return c;
        }

        
        public byte[] Decrypt(byte[] c)
        {
            c = ProcessData(c, false);
            encrypting = false;
            return c;
        }

        
        /// <summary>
        /// d and e are the offset and length in c; c is left unchanged and a new array is returned.
        /// </summary>
        public byte[] ProcessSegment(byte[] c, int d, int e)
        {
            return FinishSegment(c, d, e, tag, encrypting);
        }

        /// <summary>
        /// The first 64 keystream bytes, from block initialCounter, become the MAC key. They use up
        /// exactly one block, so data starts at block initialCounter + 1.
        /// </summary>
        private void InitializeAuthenticator(byte[] c, byte[] d, long e)
        {
            byte[] polyKey = new byte[64];
            cipher.Initialize(c, d, e);
            cipher.ProcessBytes(polyKey);
            authenticator.SetKey(polyKey);
            this.state = 0;
        }

        /// <summary>
        /// Zero-pads to a multiple of 16 unless authentication is disabled: 20 bytes get 12 zeros.
        /// </summary>
        private void AuthenticateAssociatedData(byte[] c)
        {
            int remainder = c.Length % 16;
            authenticator.Update(c, 0, c.Length);
            if (remainder > 0 && !authenticationDisabled)
            {
                byte[] padding = new byte[16 - remainder];
                authenticator.Update(padding, 0, padding.Length);
            }
            this.state = 1;
        }

        /// <summary>
        /// The MAC always covers ciphertext: encryption ciphers before Update, and decryption
        /// updates before deciphering.
        /// </summary>
        private byte[] ProcessData(byte[] c, bool d)
        {
            if (this.state != 2)
            {
                // The reuse guard covers encryption only.
                if (d && nonceUsed)
                {
                    throw new CryptoException2("The nonce has already been used for encryption; set a new nonce.");
                }
                InitializeAuthenticator(key, nonce, initialCounter);
                AuthenticateAssociatedData(associatedData);
            }
            if (this.state == 1)
            {
                this.state = 2;
            }
            if (this.state != 2)
            {
                throw new CryptoException2("Invalid arguments.");
            }
            if (c == null)
            {
                c = new byte[0];
            }
            // Sums every call in the segment, so the closing length covers all of them.
            processedLength += (long)c.Length;
            if (d)
            {
                cipher.ProcessBytes(c);
                authenticator.Update(c, 0, c.Length);
            }
            else
            {
                authenticator.Update(c, 0, c.Length);
                cipher.ProcessBytes(c);
            }
            return c;
        }

        /// <summary>
        /// state and processedLength return to 0 only on success; a failed tag check throws and
        /// leaves them unchanged.
        /// </summary>
        private byte[] FinishSegment(byte[] c, int d, int e, byte[] f, bool g)
        {
            if (d + e > c.Length)
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }
            byte[] segment = new byte[e];
            Array.Copy(c, d, segment, 0, e);
            byte[] result = ProcessData(segment, g);
            if (this.state != 2)
            {
                throw new CryptoException2("Invalid arguments");
            }
            // Data is zero-padded to 16 bytes (5 bytes get 11 zeros), then the associated-data and
            // data lengths follow as 8-byte little-endian values.
            if (!authenticationDisabled)
            {
                byte[] lengthBytes = new byte[8];
                int remainder = (int)(processedLength % 16L);
                if (remainder > 0)
                {
                    byte[] padding = new byte[16 - remainder];
                    authenticator.Update(padding, 0, padding.Length);
                }
                WriteLength(lengthBytes, (ulong)associatedData.Length);
                authenticator.Update(lengthBytes, 0, lengthBytes.Length);
                WriteLength(lengthBytes, (ulong)processedLength);
                authenticator.Update(lengthBytes, 0, lengthBytes.Length);
            }
            authenticator.Finish();
            // tagBits / 8 bytes of the computed tag go into tag, which is allocated at that size
            // if null, and the nonce then counts as used.
            if (g)
            {
                if (tag == null)
                {
                    tag = new byte[tagBits / 8];
                }
                Array.Copy(authenticator.GetTag(), 0, tag, 0, tagBits / 8);
                nonceUsed = true;
            }
            else
            {
                // f is the stored tag from ProcessSegment; a null or empty tag throws before any
                // comparison.
                if (f == null || f.Length == 0)
                {
                    throw new CryptoException2("tag not exists.");
                }
                // On decrypt the plaintext is already computed but is thrown away when the tag
                // check fails. The comparison is delegated to StringHelper.ArraysEqual.
                if (!StringHelper.BytesEqual(f, authenticator.GetTag()))
                {
                    throw new PgpException(2001, "Failed to decrypt: invalid cipher/tag.");
                }
            }
            this.state = 0;
            processedLength = 0L;
            return result;
        }

        /// <summary>
        /// Writes 8 bytes little-endian; callers pass one 8-byte array reused for both lengths.
        /// </summary>
        private static void WriteLength(byte[] c, ulong d)
        {
            int highWord = (int)(d >> 32);
            if (c == null || c.Length < 8)
            {
                c = new byte[8];
            }
            for (int i = 0; i < 4; i++)
            {
                c[i] = (byte)(d >> 8 * i);
            }
            for (int j = 0; j < 4; j++)
            {
                c[4 + j] = (byte)((long)highWord >> 8 * j);
            }
        }

        private const int StateInitial = 0;

        private const int StateAssociatedData = 1;

        private const int StateProcessing = 2;

        private int state;

        /// <summary>
        /// Bytes processed in the current segment.
        /// </summary>
        private long processedLength;

        private byte[] associatedData;

        private byte[] nonce;

        private byte[] key;

        private long initialCounter;

        private bool authenticationDisabled;

        /// <summary>
        /// Set when an encrypting segment ends; while it is set, starting another encrypting
        /// segment throws until Initialize or Configure clears it.
        /// </summary>
        private bool nonceUsed;

        private ChaCha20Core cipher = new ChaCha20Core();

        private Poly1305Authenticator authenticator = new Poly1305Authenticator();

        private bool encrypting = true;

        private byte[] tag = new byte[16];

        private int tagBits = 128;
    }
}
