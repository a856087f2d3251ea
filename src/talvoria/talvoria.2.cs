/*
 * Holds an OpenPGP string-to-key specifier, a Base64 encoding stream and an event-forwarding
 * client. RPs reads and writes the S2K bytes and hashes a passphrase into key bytes. RPG pulls raw
 * bytes from another RCD in chunks and serves them as Base64 text. RPi relays events to an
 * optional callback and reads or writes two named properties. RwH and RwC only wrap an RfP input
 * in RwB or Rwz.
 */
namespace talvoria
{
	using System;
	using System.IO;
	using System.Security.Cryptography;

	internal sealed class RwH : RCD
	{
		public RwH(RfP input)
			: base(new RwB(input))
		{
		}
	}

	internal sealed class RwC : RCD
	{
		public RwC(RfP input)
			: base(new Rwz(input))
		{
		}
	}

	internal sealed class RPs : RBk
	{

		private const int SimpleS2K = 0;

		private const int SaltedS2K = 1;

		private const int IteratedSaltedS2K = 3;

		private int type = 3;

		private int hashAlgorithm = 2;

		/// <summary>
		/// The count is stored as one encoded byte: 96 decodes to (16 + 0) &lt;&lt; (6 + 6) = 65536
		/// bytes to hash.
		/// </summary>
		private int count = 96;

		private RBx salt = new RBx();

		private RBx text = new RBx();

		public RPs()
		{
			this.salt.w();
			RwY.M(this.salt, 8);
		}

		/// <summary>
		/// Reads the layout that L writes and returns the bytes consumed: 2 for type 0, 10 for type
		/// 1, 11 for type 3. Only the first byte is length-checked.
		/// </summary>
		public int h(byte[] data, int offset)
		{
			int length;

			if (data == null || data.Length <= offset)
			{
				throw new RBi(105, RwY.It(105));
			}
			length = 1;
			this.type = data[offset++] & 255;
			// The type is masked to 0..255, so this branch always runs and the hash byte is always
			// read.
			if (this.type >= 0)
			{
				length++;
				this.hashAlgorithm = data[offset++] & 255;
			}

			if (this.type >= 1)
			{
				length += 8;
				this.salt.K(RHz.D(data, offset, 8), 8);
				offset += 8;
			}

			if (this.type == 3)
			{
				length++;
				this.count = data[offset] & 255;
			}

			return length;

		}

		public void L(RBx output)
		{
			output.Y((byte) (this.type & 255));
			if (this.type >= 0)
			{
				output.Y((byte) (this.hashAlgorithm & 255));
			}

			if (this.type >= 1)
			{
				output.J(this.salt.X(), this.salt.n());
			}

			if (this.type == 3)
			{
				output.Y((byte) (this.count & 255));
			}

		}

		/// <summary>
		/// Each pass hashes salt plus passphrase in a fresh hash and adds its digest to key, until
		/// key holds at least bits bits. With a 20-byte digest and bits = 256, two passes give 40
		/// bytes, trimmed to 32.
		/// </summary>
		public void Y(RBx output, string passphrase, int bits)
		{
			RBx data = new RBx();
			if (this.type >= 1)
			{
				data.Aq(this.salt);
			}

			RwY.o(data, passphrase);
			RBx key = new RBx();
			// Pass n first hashes n zero bytes, so each pass yields a different digest.
			int preload = 0;
			while (key.n() * 8 < bits)
			{
				HashAlgorithm hash;
				byte[] zeros = new byte[preload];
				hash = RwY.e(this.hashAlgorithm);
				RwY.D(hash, zeros, preload);
				RwY.D(hash, data.X(), data.n());
				if (this.type == 3)
				{
					// The + binds tighter than <<, so this is (16 + (count & 15)) << ((count >> 4)
					// + 6).
					int remaining = 16 + (this.count & 15) << (this.count >> 4) + 6;
					// The full feed above counts toward the total, so data longer than the count
					// is hashed exactly once.
					remaining -= data.n();
					while (remaining > 0)
					{
						// The last feed is cut to what remains. For 65536 bytes and 20-byte data,
						// the loop sends 3275 whole copies and then 16 bytes.
						RwY.s(hash, data.X(), 0, data.n() > remaining ? remaining : data.n());
						remaining -= data.n();
					}
				}

				RwY.B(hash, RHC.V, 0);
				RwY.J(hash, key);
				preload++;
			}

			// Keeps only whole bytes of the requested bit length, rounding up.
			output.J(key.X(), (bits + 7) / 8);
		}

		public override string ToString()
		{
			// The shared text buffer is cleared on each call. An unknown type returns a fixed
			// string before any hash or salt is written.
			this.text.w();
			this.text.q("Type: ");
			switch (this.type)
			{
			case 0:
				this.text.f("Simple S2K");
				break;
			case 1:
				this.text.f("Salted S2K");
				break;
			case 3:
				this.text.f("Iterated and Salted S2K");
				break;
			default:
				return "Unknown S2K!!!";
			}

			if (this.type >= 0)
			{
				this.text.f(", Hash: ");
				this.text.f(RwY.wu(this.hashAlgorithm));
			}

			if (this.type >= 1)
			{
				this.text.f(", Salt: ");
				RwY.NX(this.salt.X(), this.salt.n(), this.text);
			}

			if (this.type == 3)
			{
				this.text.f(", Count: ");
				this.text.o(this.count);
				this.text.f(", real is: ");
				// Shows the decoded byte count next to the raw count byte.
				this.text.o(16 + (this.count & 15) << (this.count >> 4) + 6);
			}

			return this.text.f();
		}
	}

	internal sealed class RPi : ijB<iYi, iYG, iYT>
	{

		private RPR callback;

		private RCi firstHandler;

		private RCi secondHandler;

		private RCi thirdHandler;

		protected internal override iYi rr()
		{
			return new iYi();
		}

		protected internal override iYG rO()
		{
			return new iYG();
		}

		protected internal override iYT rE()
		{
			return new iYT();
		}

		protected internal override RCi rQ()
		{
			return this.firstHandler;
		}

		protected internal override RCi rk()
		{
			return this.secondHandler;
		}

		protected internal override RCi rP()
		{
			return this.thirdHandler;
		}

		/// <summary>
		/// For the two named properties, T() picks reading the current value or storing
		/// property.w(). A store returns an empty string. Any other name goes to the base class.
		/// </summary>
		protected internal override string QZ(RHB property)
		{
			if (property.w("GoogleProjectId"))
			{
				if (property.T())
				{
					return this.iP();
				}

				this.EM(property.w());
			}
			else if (property.w("OAuthAuthorization"))
			{
				if (property.T())
				{
					return this.f();
				}

				this.Y(property.w());
			}
			else
			{
				return base.QZ(property);
			}

			return "";
		}

		/// <summary>
		/// Each event override passes its arguments unchanged to the callback, and drops the event
		/// when no callback is set.
		/// </summary>
		public override void rN(string first, string second, string third, string fourth)
		{
			if (this.callback != null)
			{
				this.callback.WS(first, second, third, fourth);
			}
		}

		public override void b(int first, int second, bool[] flags)
		{
			if (this.callback != null)
			{
				this.callback.Au(first, second, flags);
			}
		}

		public override void Vl(string first, string second)
		{
			if (this.callback != null)
			{
				this.callback.EF(first, second);
			}
		}

		public override void O(string first, string second, string third, long number, string fifth, string sixth, string seventh, string eighth, string ninth, bool firstFlag, bool secondFlag)
		{
			if (this.callback != null)
			{
				this.callback.A(first, second, third, number, fifth, sixth, seventh, eighth, ninth, firstFlag, secondFlag);
			}
		}

		public override void Cb(int first, string second, string third, long number, string fifth, string sixth, string seventh)
		{
			if (this.callback != null)
			{
				this.callback.H(first, second, third, number, fifth, sixth, seventh);
			}
		}

		public override void VC(string first, string second)
		{
			if (this.callback != null)
			{
				this.callback.Et(first, second);
			}
		}
	}

	internal sealed class RPG : RCD
	{

		/// <summary>
		/// A 196608-byte read gives 65536 groups, so 262144 characters plus two break bytes per 19
		/// groups. That fits in 327680.
		/// </summary>
		private byte[] output = new byte[327680];

		/// <summary>
		/// Holds the one or two input bytes left after the last whole 3-byte group, to be prepended
		/// on the next refill.
		/// </summary>
		private byte[] remainder = new byte[0];

		private static char[] alphabet = new char[64];

		private int readPosition;

		private int bufferLength;

		private int lineLength;

		private RCD source;

		/// <summary>
		/// Fills the standard Base64 table: A-Z, a-z, 0-9, '+', '/'.
		/// </summary>
		static RPG()
		{
			int[] letters = new int[] {'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q', 'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '/'};

			for (int index = 0;index < 64;++index)
				RPG.alphabet[index] = (char) letters[index];
		}

		public RPG(RCD inner)
		{
			this.source = inner;
		}

		/// <summary>
		/// Returns -1 only when not even one byte is available. An IOException after the first byte
		/// ends the read and returns the count so far.
		/// </summary>
		public override int EF(byte[] buffer, int offset, int count)
		{
			int value, read;

			if ((value = this.tm()) == -1)
			{
				return -1;
			}

			buffer[offset] = (byte) value;
			read = 1;
			try
			{
				for (; read < count; ++read)
				{
					if ((value = this.tm()) == -1)
					{
						break;
					}

					buffer[offset + read] = (byte) value;
				}
			}
			catch (System.IO.IOException)
			{
			}
			return read;
		}

		public override int kP(byte[] buffer)
		{
			return this.EF(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Refills through D when the encoded buffer is used up. An empty refill means end of
		/// stream.
		/// </summary>
		public override int tm()
		{
			if (this.readPosition >= this.bufferLength)
			{
				this.D();
				if (this.bufferLength == 0)
				{
					return -1;
				}
			}

			return this.output[this.readPosition++];
		}

		public override void tG()
		{
			this.source.tG();
		}

		/// <summary>
		/// Encodes carried bytes plus one source read, and keeps the leftover bytes for the next
		/// call. Line length carries across calls, so breaks fall every 76 characters of the whole
		/// output.
		/// </summary>
		private void D()
		{
			byte[] buffer = new byte[196608];
			RBH.Y(this.remainder, 0, buffer, 0, this.remainder.Length);
			int read = this.source.EF(buffer, this.remainder.Length, buffer.Length - this.remainder.Length);
			int total = (read < 0?0:read) + this.remainder.Length;
			int groups;

			this.readPosition = 0;
			this.bufferLength = 0;
			groups = total / 3;
			this.remainder = new byte[total % 3];
			RBH.Y(buffer, total - this.remainder.Length, this.remainder, 0, this.remainder.Length);
			for (int group = 0; group < groups; ++group)
			{
				int offset = group * 3;
				// Each 3 input bytes become four 6-bit indexes. For example, "Man" (0x4D, 0x61,
				// 0x6E) becomes "TWFu".
				this.output[this.bufferLength++] = (byte) RPG.alphabet[(buffer[offset] >> 2) & 63];
				this.output[this.bufferLength++] = (byte) RPG.alphabet[((buffer[offset] << 4) & 48) + ((buffer[offset + 1] >> 4) & 15)];
				this.output[this.bufferLength++] = (byte) RPG.alphabet[((buffer[offset + 1] << 2) & 60) + ((buffer[offset + 2] >> 6) & 3)];
				this.output[this.bufferLength++] = (byte) RPG.alphabet[buffer[offset + 2] & 63];
				this.lineLength += 4;
				// 76 characters is 19 groups. The break is the first byte of RHH.lad followed by
				// the first byte of RHH.lae.
				if (this.lineLength == 76)
				{
					this.output[this.bufferLength++] = RHH.lad[0];
					this.output[this.bufferLength++] = RHH.lae[0];
					this.lineLength = 0;
				}
			}

			// A refill totalling under three bytes encodes its leftover as a padded group: one
			// byte gives two characters plus "==", two bytes give three characters plus "=" (61 is
			// '='). The next empty read then yields end of stream.
			if (total < 3 && this.remainder.Length != 0)
			{
				if (this.remainder.Length == 1)
				{
					this.output[this.bufferLength++] = (byte) RPG.alphabet[(this.remainder[0] >> 2) & 63];
					this.output[this.bufferLength++] = (byte) RPG.alphabet[(this.remainder[0] << 4) & 48];
					this.output[this.bufferLength++] = (byte) 61;
					this.output[this.bufferLength++] = (byte) 61;
				}
				else if (this.remainder.Length == 2)
				{
					this.output[this.bufferLength++] = (byte) RPG.alphabet[(this.remainder[0] >> 2) & 63];
					this.output[this.bufferLength++] = (byte) RPG.alphabet[((this.remainder[0] << 4) & 48) + ((this.remainder[1] >> 4) & 15)];
					this.output[this.bufferLength++] = (byte) RPG.alphabet[(this.remainder[1] << 2) & 60];
					this.output[this.bufferLength++] = (byte) 61;
				}

				this.remainder = new byte[0];
				this.lineLength += 4;
				if (this.lineLength == 76)
				{
					this.output[this.bufferLength++] = RHH.lad[0];
					this.output[this.bufferLength++] = RHH.lae[0];
					this.lineLength = 0;
				}
			}
		}
	}
}
