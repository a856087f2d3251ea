namespace talvoria
{
	/// <summary>
	/// Decrypts traditionally encrypted data from an archive. This implementation is not
	/// synchronized. 
	/// </summary>
	sealed internal class RHm : RCD 
	{

		internal RCD k;
		internal RHi K;
		internal long n;
		internal long h;

		/// <param name="data"> </param>
		/// <param name="password"> </param>
		/// <param name="CRC"> </param>
		/// <param name="dosTime"> </param>
		/// <exception cref="RBi"> if the password is wrong </exception>
		public RHm(RCD data, byte[] password, long CRC, long dosTime)
		{
			k = data;
			K = new RHi(password);

			n = CRC;
			h = dosTime;

			//now init the cipher (step 1 - read 12 bytes)
			this.s();
		}

		/// <exception cref="RBi"> if the password is wrong </exception>
		private void s()
		{
			// The 12-byte encryption header is decrypted to prime the key state. Its last byte
			// must match either the CRC's high byte or the second byte of the DOS time, otherwise
			// the password is rejected.
			for (int i = 0; i < 12; i++)
			{
				int t = k.tm();
				//if last byte is checked
			if (i == 11)
			{//check crc or dos time
				byte n2 = (byte) (t ^ K.X());
				byte crc3 = (byte) (n >> 24);
				byte dt2 = (byte) (h >> 8);
				if (n2 != crc3 && n2 != dt2)
				{
					throw new RBi(105,"The password supplied is incorrect.");
				}
			}
			// The key state is always updated with the decrypted byte, not the ciphertext.
			K.g((byte)(t ^ K.X()));
			}
		}

		public override int tm()
		{
			int temp = k.tm();
			if (temp == -1)
			{
				return -1;
			}
			int plain = (((temp & 0xFF) ^ K.X()));
			K.g((byte) plain);
			return plain & 0xFF;
		}

		public override int EF(byte[] body, int offset, int length)
		{
			int count = k.EF(body, offset, length);
			for (int i = 0; i < count; i++)
			{
				// Updated in place, so the key is fed the plaintext byte, in the same order as the
				// single-byte read.
				body[offset + i] = (byte) ((body[offset + i]&0xff) ^ K.X());
				K.g(body[offset + i]);
			}
			return count;
		}
	}

}
