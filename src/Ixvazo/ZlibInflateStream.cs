/*
 * Inflates a zlib stream: it checks the two-byte header, updates an Adler-32 over every byte
 * returned by Read, and at stream end compares it with the four-byte footer. The header is read in
 * the constructor unless readHeader is false, in which case the first Read does it.
 */
using System.IO;

namespace Ixvazo {
	/**
	*This class implements a FilterInputStream that uncompresses data
	* that was compressed using the 'deflate' or 'zlib' format.
	* 
	**/
	internal sealed class ZlibInflateStream : DecodingStream2 {
		/** Has the header been read? */
		private bool headerRead;
		/**
		* To compute the Adler-32 checksum.
		**/
		private Adler32 adler;

		public ZlibInflateStream(ByteStream2 c) :this(c, true) {
		}

		public ZlibInflateStream(ByteStream2 c, bool readHeader) :base(c, new Inflater(), 4096){
			adler = new Adler32();
			if (readHeader) {
				ReadZlibHeader();
			}
		}

		public void ReadZlibHeader() {
			int i = BaseStream.ReadByte();
			if (i == -1) {
				throw new IOException("The ZLIB header is invalid.");
			}
			
			int j = BaseStream.ReadByte();
			if (j == -1) {
				throw new IOException("The ZLIB header is invalid.");
			}
			
			// Rejects anything but method 8 in the low nibble, a window field above 7, a preset
			// dictionary, or a header whose 16-bit value is not a multiple of 31; for 0x78 0x9C
			// that value is 30876 = 31 × 996.
			if ((i&0x0f) != 8) {
				throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
			}
			
			if (i>0x7f) {
				throw new IOException("Unsupported LZ77 window size.");
			}
			
			if ((j&0x20) == 0x20) {
				throw new IOException("Dictionaries are not supported.");
			}
			
			if (((i << 8) + j)%31 != 0) {
				throw new IOException("FCHECK value is incorrect.");
			}
			
			base.Position += 2;
			headerRead = true;
		}

		public void SetHeaderRead(bool value) {
			headerRead=value;
		}

		public override int Read(byte[] buffer, int offset, int count) {
			if (!headerRead) {
				ReadZlibHeader();
			}
			
			int i=base.Read(buffer, offset, count);
			if (i > 0) {
				adler.Update(buffer, offset, i);
			}
			
			return i;
		}

		private static int ChecksumLength=4;

		protected internal override void OnStreamEnd() {
			byte[] abyte0 = ReadFooterBytes(ChecksumLength);
			byte[] abyte1 = adler.GetChecksumBytes();
			for (int i=0; i < abyte0.Length; i++) {
				if (abyte0[i] != abyte1[i])
					throw new PgpException(127,"The Adler-32 checksum is incorrect.");
			}
		}
	}
}
