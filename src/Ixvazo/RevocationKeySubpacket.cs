/*
 * Models subpacket 12 as decoded fields: a class, a public-key algorithm and a fingerprint.
 * Getters run the base parse first, and setters mark the packet for re-encoding. WriteBody and
 * ReadBody share one layout: a class byte, an algorithm byte, then the fingerprint.
 */
namespace Ixvazo
{
	/// <summary>
	/// Subpacket 12 holds a class byte, an algorithm byte and a fingerprint. A class with bit 64
	/// set is read as sensitive; setting sensitive writes 192 and insensitive 128.
	/// </summary>
	internal sealed class RevocationKeySubpacket : Packet
	{
		private const int SensitiveClass = 64;

		private const int NormalClass = 128;

		private int revocationClass;

		private int publicKeyAlgorithm;

		private TextBuffer fingerprint = new TextBuffer();

		public RevocationKeySubpacket()
			: base()
		{
			SetSubpacketTag(12, false);
			revocationClass = 0;
			publicKeyAlgorithm = 0;
		}

		/// <summary>
		/// Returns the class byte after the base parse.
		/// </summary>
		public new int EnsureParsed()
		{
			base.EnsureParsed();
			return revocationClass;
		}

		public void SetClass(int value)
		{
			if (revocationClass != value)
			{
				revocationClass = value;
				MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Tests the same bit that SetSensitive toggles, so 192 reads as true and 128 as false.
		/// </summary>
		public new bool IsNeedingDecode()
		{
			return (EnsureParsed() & 64) != 0;
		}

		public void SetSensitive(bool sensitive)
		{
			// 192 is 128 with bit 64 added, so both values keep bit 128 set.
			SetClass((!sensitive) ? 128 : 192);
		}

		public int GetPublicKeyAlgorithm()
		{
			base.EnsureParsed();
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
		/// Returns the fingerprint bytes, not a length.
		/// </summary>
		public new byte[] GetBodyLength()
		{
			base.EnsureParsed();
			return fingerprint.GetBytes();
		}

		public int GetFingerprintLength()
		{
			base.EnsureParsed();
			return fingerprint.GetLength();
		}

		/// <summary>
		/// Unlike the other setters, this one marks the packet for re-encoding even when the bytes
		/// are unchanged.
		/// </summary>
		public void SetFingerprint(byte[] value, int length)
		{
			fingerprint.Assign(value, length);
			MarkNeedsEncode();
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, revocationClass, 1);
			Packet.WriteOctets(output, publicKeyAlgorithm, 1);
			output.Append(fingerprint.GetBytes(), fingerprint.GetLength());
		}

		protected internal override void ReadBody()
		{
			revocationClass = ReadOctets(1);
			publicKeyAlgorithm = ReadOctets(1);
			fingerprint.Clear();
			// Exactly 20 fingerprint bytes are taken after the two leading bytes.
			CopyOctets(fingerprint, 20);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\t\t\tClass: ");
			textBuffer.Append(EnsureParsed());
			textBuffer.Add("\r\n\t\t\tPublic-key Algorithm: ");
			textBuffer.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(GetPublicKeyAlgorithm()));
			textBuffer.Add("\r\n\t\t\tFingerprint: ");
			PgpCryptoHelper.AppendHexEncoded(GetBodyLength(), GetFingerprintLength(), textBuffer);
			return textBuffer.GetText();
		}
	}
}
