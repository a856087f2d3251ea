/*
 * Models subpacket 31 as one public-key algorithm byte, one hash algorithm byte and trailing hash
 * bytes. Getters parse before each read, and setters mark the packet for re-encoding on change.
 */
namespace Ixvazo
{
	internal sealed class SignatureTargetSubpacket : Packet
	{
		private int publicKeyAlgorithm;

		private int hashAlgorithm;

		private TextBuffer hash = new TextBuffer();

		public SignatureTargetSubpacket()
			: base()
		{
			SetSubpacketTag(31, false);
			publicKeyAlgorithm = 0;
			hashAlgorithm = 0;
		}

		/// <summary>
		/// Returns the public-key algorithm, not the body.
		/// </summary>
		public new int GetBody()
		{
			EnsureParsed();
			return publicKeyAlgorithm;
		}

		public void SetPublicKeyAlgorithm(int value)
		{
			if (publicKeyAlgorithm != value)
			{
				publicKeyAlgorithm = value;
				MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the hash algorithm, not a length.
		/// </summary>
		public new int GetBodyLength()
		{
			EnsureParsed();
			return hashAlgorithm;
		}

		public void SetHashAlgorithm(int value)
		{
			if (hashAlgorithm != value)
			{
				hashAlgorithm = value;
				MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the hash bytes, not a format flag.
		/// </summary>
		public new byte[] IsNewFormat()
		{
			EnsureParsed();
			return hash.GetBytes();
		}

		/// <summary>
		/// Returns the hash length. This hides Packet.GetTag without overriding it, so callers
		/// holding a Packet reference, such as the signature's subpacket search, still get the real
		/// tag.
		/// </summary>
		public new int GetTag()
		{
			EnsureParsed();
			return hash.GetLength();
		}

		public void SetHash(byte[] value, int length)
		{
			// Marks for re-encoding even when the bytes are unchanged.
			hash.Assign(value, length);
			MarkNeedsEncode();
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, publicKeyAlgorithm, 1);
			Packet.WriteOctets(output, hashAlgorithm, 1);
			output.Append(hash.GetBytes(), hash.GetLength());
		}

		protected internal override void ReadBody()
		{
			publicKeyAlgorithm = ReadOctets(1);
			hashAlgorithm = ReadOctets(1);
			hash.Clear();
			CopyOctets(hash, -1);
		}

		public override string ToString()
		{
			base.ToString();
			base.textBuffer.Add("\r\n\t\t\tPublic-key Algorithm: ");
			base.textBuffer.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(GetBody()));
			base.textBuffer.Add("\r\n\t\t\tHash Algorithm: ");
			base.textBuffer.Add(PgpCryptoHelper.GetHashAlgorithmName(GetBodyLength()));
			base.textBuffer.Add("\r\n\t\t\tHash: ");
			PgpCryptoHelper.AppendHexEncoded(IsNewFormat(), GetTag(), base.textBuffer);
			return base.textBuffer.GetText();
		}
	}
}
