namespace Ixvazo
{

	/// <summary>
	/// The three keys of the traditional zip encryption.
	/// </summary>
	internal sealed class ZipCryptoKeys
	{

		private uint key0 = 0;
		private uint key1 = 0;
		private uint key2 = 0;

		public ZipCryptoKeys()
		{

		}

		/// <param name="seed"> the bytes to initialize the keys with </param>
		public ZipCryptoKeys(byte[] seed)
		{
			InitializeKeys(seed);
		}

		/// <param name="seed"> the bytes to initialize the keys with </param>
		public void InitializeKeys(byte[] seed)
		{
			// Fixed start values; the same seed always gives the same key stream.
			key0 = 0x12345678;
			key1 = 0x23456789;
			this.key2 = 0x34567890;

			// Update the keys with the bytes of the seed
			UpdateKeysFromBuffer(seed);
		}

		/// <returns> the next byte of the key stream </returns>
		public byte GetKeyStreamByte()
		{
			// Temporary Key = Key | 2
			uint temp = this.key2 & 0xFFFF | 2;

			// Pseudo Random Byte = ( (Temporary Key * (Temporary Key ^ 1) ) >> 8) & 0xFF
			return (byte)(temp * (temp ^ 1) >> 8);
		}

		/// <summary>
		/// Updates the keys with one byte.
		/// </summary>
		/// <param name="value"> the byte to update the keys with </param>
		public void UpdateKeys(byte value)
		{
			key0 = Crc32Checksum.UpdateCrc(key0, value);
			// Only the low byte of key0 feeds key1; the uint arithmetic wraps modulo 2^32 by
			// design.
			key1 += key0 & 0xFF;
			key1 = key1 * 134775813 + 1;

			this.key2 = Crc32Checksum.UpdateCrc(this.key2, (byte)(key1 >> 24));
		}

		/// <param name="buffer"> the bytes to update the keys with </param>
		public void UpdateKeysFromBuffer(byte[] buffer)
		{
			// A null buffer throws here.
			for (int index = 0; index < buffer.Length; index++)
			{
				UpdateKeys(buffer[index]);
			}
		}
	}

}
