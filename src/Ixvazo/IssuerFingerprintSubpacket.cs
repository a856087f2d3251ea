/*
 * Holds subpacket 33 as a version byte followed by fingerprint bytes. WriteBody encodes those two
 * fields, ReadBody decodes them, and ToString renders both.
 */
namespace Ixvazo
{
	internal sealed class IssuerFingerprintSubpacket : TypedSubpacket
	{
		private int version;

		private TextBuffer fingerprint = new TextBuffer();

		public IssuerFingerprintSubpacket()
			: base()
		{
			// Value type 4 is the byte kind in TypedSubpacket, but this class stores version and
			// fingerprint in its own fields and writes the body itself.
			SetSubpacketTypeAndFlag(33, 4, false);
			version = 4;
			indentLevel = 3;
		}

		public int GetVersion()
		{
			return version;
		}

		public void SetVersion(int value)
		{
			version = value;
		}

		public byte[] GetFingerprint()
		{
			return fingerprint.GetBytes();
		}

		/// <summary>
		/// Returns the fingerprint length, not the length of the whole body with its version byte.
		/// </summary>
		public new int GetBodyLength()
		{
			return fingerprint.GetLength();
		}

		public void SetFingerprint(byte[] value, int length)
		{
			fingerprint.Assign(value, length);
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			// Only the low byte of version is written, so a version of 260 would be stored as 4.
			output.Append((char)(version & 0xFF));
			output.Append(fingerprint.GetBytes(), fingerprint.GetLength());
		}

		protected internal override void ReadBody()
		{
			version = ReadOctets(1);
			fingerprint.Clear();
			CopyOctets(fingerprint, -1);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\t\t\tVersion: ");
			textBuffer.Append(version);
			textBuffer.Add("\r\n\t\t\tIssuer Fingerprint: ");
			PgpCryptoHelper.AppendHexEncoded(GetFingerprint(), GetBodyLength(), textBuffer);
			return textBuffer.GetText();
		}
	}
}
