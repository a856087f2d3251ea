/*
 * Derives key bytes from a password and salt in the PBKDF2 manner, with HMAC-SHA1 taken from Yx.f.
 * The constructor or p, J and R set the password, salt and iteration count before g is called. g
 * then asks block for one 20-byte block per step.
 */
namespace talvoria
{
	internal sealed class RDA
	{
		
		internal byte[] i;
		
		
		internal byte[] x;
		
		internal int Q;
		
		public RDA()
		{
		}
		
		public RDA(byte [] password, byte[] salt, int iterations)
		{
			this.i = password;
			this.x = salt;
			this.Q = iterations;
		}
		
		public void p(byte[] password)
		{
			this.i = password;
		}
		
		public void J(byte[] salt)
		{
			this.x = salt;
		}
		
		public void R(int iterations)
		{
			this.Q = iterations;
		}
		
		
		private byte[] padKey(byte[] key)
		{
			byte[] padded = new byte[64];
			if (key.Length <= 64)
				RBH.Y(key, 0, padded, 0, key.Length);
			else
				RBH.Y(key, 0, padded, 0, 64);
			return padded;
		}
		
		
		
		private byte[] hmac(byte[] key, byte[] data)
		{
			return Yx.f("hmacsha1", key, data);
		}
		
		private byte[] block(byte[] password, byte[] salt, int blockIndex)
		{
			byte[] saltWithIndex = new byte[salt.Length + 4];
			RBH.Y(salt, 0, saltWithIndex, 0, salt.Length); 
			// Of the four index bytes after the salt only the last is written, so the block number
			// is stored big-endian while it stays below 256.
			saltWithIndex[salt.Length+3] = (byte)blockIndex;
			byte[] istate = saltWithIndex; //this is the initial salt u1 with indices
			byte[] finalresult = new byte[20];
			for (int j = 1; j <= this.Q; j++)
			{

				istate = hmac(password, istate);
				for (int k = 0; k < istate.Length; k++) 
				{
					// Add U1+U2+U3+...+
					finalresult[k] ^= istate[k];
				}
			}
			return finalresult;
		}
		
		public byte[] g(int keylength)
		{
			int hlen = 20; //is sha1 byte length
			// l is the block count rounded up and rp is the number of bytes used from the last
			// block. For example, keylength 32 gives l 2, r 8 and rp 12, so block 2 fills
			// key[20..31].
			int l = 1 + ((keylength - 1) / hlen);
			int r = hlen * l - keylength;
			int rp = hlen - r; //bytes left in last block
			byte[] key = new byte[keylength];
			
			for (int blockNumber = 0; blockNumber < l; blockNumber++)
			{
				byte[] result = block(this.i, x, blockNumber+1);

				int cplen = hlen;
				if (blockNumber+1 == l)
				{
					cplen = rp; // last pass copies fewer bytes
				}

				RBH.Y(result, 0, key, hlen*blockNumber, cplen);
			}
			return key;
			
		}
	}
}
