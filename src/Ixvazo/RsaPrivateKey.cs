/*
 * Encodes and decodes a SEQUENCE (tag 48) of a version and eight big integers in fixed order,
 * followed by an optional list of extra prime records. The list is read only when a byte of 48
 * follows the last integer, and writing includes it only when its include flag is set. The
 * otherPrimeInfosChecked flag keeps the presence check from being made twice across calls.
 */
using System;

namespace Ixvazo
{
	internal sealed class RsaPrivateKey : Asn1Sequence
	{
		private bool otherPrimeInfosChecked;

		internal VersionNumber Version = new VersionNumber();

		internal Asn1BigInteger Modulus = new Asn1BigInteger();

		internal Asn1BigInteger PublicExponent = new Asn1BigInteger();

		internal Asn1BigInteger PrivateExponent = new Asn1BigInteger();

		internal Asn1BigInteger Prime1 = new Asn1BigInteger();

		internal Asn1BigInteger Prime2 = new Asn1BigInteger();

		internal Asn1BigInteger Exponent1 = new Asn1BigInteger();

		internal Asn1BigInteger Exponent2 = new Asn1BigInteger();

		internal Asn1BigInteger Coefficient = new Asn1BigInteger();

		internal OtherPrimeInfoList OtherPrimeInfos = new OtherPrimeInfoList();

		public RsaPrivateKey()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			Modulus.WriteTo(encoder);
			PublicExponent.WriteTo(encoder);
			PrivateExponent.WriteTo(encoder);
			Prime1.WriteTo(encoder);
			Prime2.WriteTo(encoder);
			Exponent1.WriteTo(encoder);
			Exponent2.WriteTo(encoder);
			Coefficient.WriteTo(encoder);
			// When written, the extra primes use a SEQUENCE tag (48), as decoding looks for.
			if (OtherPrimeInfos.IsIncludeHeader())
			{
				OtherPrimeInfos.SetExpectedTag(48);
				OtherPrimeInfos.WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Each integer must be complete before the next is read; a partial one stops decoding
			// at the offset reached.
			offset = Version.DecodeFrom(data, offset);
			if (!Version.complete)
			{
				return offset;
			}
			offset = Modulus.DecodeFrom(data, offset);
			if (!Modulus.complete)
			{
				return offset;
			}
			offset = PublicExponent.DecodeFrom(data, offset);
			if (!PublicExponent.complete)
			{
				return offset;
			}
			offset = PrivateExponent.DecodeFrom(data, offset);
			if (!PrivateExponent.complete)
			{
				return offset;
			}
			offset = Prime1.DecodeFrom(data, offset);
			if (!Prime1.complete)
			{
				return offset;
			}
			offset = Prime2.DecodeFrom(data, offset);
			if (!Prime2.complete)
			{
				return offset;
			}
			offset = Exponent1.DecodeFrom(data, offset);
			if (!Exponent1.complete)
			{
				return offset;
			}
			offset = Exponent2.DecodeFrom(data, offset);
			if (!Exponent2.complete)
			{
				return offset;
			}
			offset = Coefficient.DecodeFrom(data, offset);
			if (!Coefficient.complete)
			{
				return offset;
			}
			if (!otherPrimeInfosChecked)
			{
				// When the buffer ends right after the last integer, the list stays unchecked and
				// the offset goes straight through SkipEndOfContents.
				if (offset >= data.Length)
				{
					return this.SkipEndOfContents(data, offset);
				}
				this.DetectOtherPrimeInfos(data, offset);
			}
			if (OtherPrimeInfos.IsIncludeHeader())
			{
				offset = OtherPrimeInfos.DecodeFrom(data, offset);
			}
			offset = this.SkipEndOfContents(data, offset);
			return offset;
		}

		private void DetectOtherPrimeInfos(byte[] data, int offset)
		{
			// Any other byte leaves the include flag as it was, yet the check is still recorded as
			// done.
			if (this.ReadByte(data, offset) == 48)
			{
				OtherPrimeInfos.SetIncludeHeader(true);
			}
			otherPrimeInfosChecked = true;
		}
	}
}
