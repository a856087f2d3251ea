/*
 * Decrypts the traditional ZIP password cipher over an inner stream. The constructor derives keys
 * from the password and at once consumes the 12-byte encryption header, so before any caller
 * reads, the key state already matches the first data byte. Each decrypted byte is fed back into
 * the keys, so bytes must be decrypted strictly in order.
 */
namespace Ixvazo
{
    internal sealed class TraditionalDecryptStream : ByteStream2
    {
        //==========================================================================================
        // Fields
        //==========================================================================================
        //------------------------------------------------------------------------------------------
        // Variables
        //------------------------------------------------------------------------------------------
        internal ByteStream2 Inner;
        internal ZipCryptoKeys Keys;
        /// <summary>
        /// OpenEntry passes the entry's CRC here; its top byte is one accepted header check value.
        /// </summary>
        internal long CheckHigh;
        /// <summary>
        /// OpenEntry passes the DOS time here; bits 8 to 15 give the other accepted check value.
        /// </summary>
        internal long CheckLow;

        //==============================================================================================
        // Constructor
        //==============================================================================================
        public TraditionalDecryptStream(ByteStream2 inner, byte[] password, long checkHigh, long checkLow)
        {
            Inner = inner;
            Keys = new ZipCryptoKeys(password);
            CheckHigh = checkHigh;
            CheckLow = checkLow;
            VerifyHeader();
        }

        //==============================================================================================
        // Private methods
        //==============================================================================================
        private void VerifyHeader()
        {
            for (int index = 0; index < 12; index++)
            {
                int value = Inner.ReadByte();
                // Only the last header byte is checked. With a CRC of 0x1A2B3C4D the decrypted
                // byte must be 0x1A or equal the second byte of the DOS time; anything else raises
                // error 105.
                if (index == 11)
                {
                    byte check = (byte)(value ^ Keys.GetKeyStreamByte());
                    byte high = (byte)(CheckHigh >> 24);
                    byte low = (byte)(CheckLow >> 8);
                    if (check != high && check != low)
                    {
                        throw new PgpException(105, "The password supplied is incorrect.");
                    }
                }
                // Every header byte, the checked one included, advances the keys, so the state is
                // ready for the data that follows.
                Keys.UpdateKeys((byte)(value ^ Keys.GetKeyStreamByte()));
            }
        }

        //==============================================================================================
        // Public methods
        //==============================================================================================
        public override int ReadByte()
        {
            int value = Inner.ReadByte();
            // End of stream is passed on without touching the keys.
            if (value == -1)
            {
                return -1;
            }
            int plain = (value & 255) ^ Keys.GetKeyStreamByte();
            Keys.UpdateKeys((byte)plain);
            return plain & 255;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = Inner.Read(buffer, offset, count);
            // Decrypts in place; when the read returns 0 or -1, no bytes are decrypted.
            for (int index = 0; index < read; index++)
            {
                buffer[offset + index] = (byte)((buffer[offset + index] & 255) ^ Keys.GetKeyStreamByte());
                Keys.UpdateKeys(buffer[offset + index]);
            }
            return read;
        }
    }
}
