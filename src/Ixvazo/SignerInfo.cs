/*
 * Represents one signer record: a version, a signer identifier whose form depends on that version,
 * a digest algorithm, optional signed attributes tagged 160, a signature algorithm, signature
 * octets and optional unsigned attributes tagged 161. Version 1 uses IssuerAndSerialNumber;
 * version 3 uses a SubjectKeyIdentifierTag written with tag 128. Presence of each optional
 * attribute set is decided once from its leading byte and then governs both decoding and writing.
 */
using System;

namespace Ixvazo
{
	internal sealed class SignerInfo : Asn1Sequence
	{
		internal VersionNumber Version = new VersionNumber();

		private bool signedAttrsChecked;

		internal IssuerAndSerialNumber Sid = new IssuerAndSerialNumber();

		internal SubjectKeyIdentifierTag SubjectKeyIdentifier = new SubjectKeyIdentifierTag();

		internal AlgorithmIdentifier DigestAlgorithm = new AlgorithmIdentifier();

		internal AttributeSet SignedAttrs = new AttributeSet();

		internal AlgorithmIdentifier2 SignatureAlgorithm = new AlgorithmIdentifier();

		internal NullSignature Signature = new NullSignature();

		internal IndefiniteElement UnsignedAttrs = new IndefiniteElement();

		private bool unsignedAttrsChecked;

		public SignerInfo()
		{
			expectedTag = 48;
			// Both attribute sets start absent; only decoding or a caller turns their include
			// flags on.
			SignedAttrs.SetIncludeHeader(false);
			UnsignedAttrs.SetIncludeHeader(false);
			SignedAttrs.expectedTag = 160;
			UnsignedAttrs.expectedTag = 161;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			// Versions other than 1 and 3 write no signer identifier at all.
			if (Version.Value == 1)
			{
				Sid.WriteTo(encoder);
			}
			else if (Version.Value == 3)
			{
				SubjectKeyIdentifier.expectedTag = 128;
				SubjectKeyIdentifier.WriteTo(encoder);
			}
			DigestAlgorithm.WriteTo(encoder);
			if (SignedAttrs.IsIncludeHeader())
			{
				SignedAttrs.SetExpectedTag(160);
				SignedAttrs.WriteTo(encoder);
			}
			SignatureAlgorithm.WriteTo(encoder);
			Signature.WriteTo(encoder);
			if (UnsignedAttrs.IsIncludeHeader())
			{
				UnsignedAttrs.SetExpectedTag(161);
				UnsignedAttrs.WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Version.DecodeFrom(data, offset);
			if (!Version.complete)
			{
				return offset;
			}
			if (Version.Value == 1)
			{
				offset = Sid.DecodeFrom(data, offset);
				if (!Sid.complete)
				{
					return offset;
				}
			}
			else
			{
				// Decoding is stricter than writing: any version other than 1 or 3 raises error
				// 446.
				if (Version.Value != 3)
				{
					throw new PgpException(446, "not supported version number");
				}
				offset = SubjectKeyIdentifier.DecodeFrom(data, offset);
				if (!SubjectKeyIdentifier.complete)
				{
					return offset;
				}
			}
			offset = DigestAlgorithm.DecodeFrom(data, offset);
			if (!DigestAlgorithm.complete)
			{
				return offset;
			}
			if (!signedAttrsChecked)
			{
				// With no byte left to inspect, the signed-attribute check waits for a later call.
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectSignedAttrsTag(data, offset);
			}
			if (SignedAttrs.IsIncludeHeader())
			{
				offset = SignedAttrs.DecodeFrom(data, offset);
				if (!SignedAttrs.complete)
				{
					return offset;
				}
			}
			offset = SignatureAlgorithm.DecodeFrom(data, offset);
			if (!SignatureAlgorithm.complete)
			{
				return offset;
			}
			offset = Signature.DecodeFrom(data, offset);
			if (!Signature.complete)
			{
				return offset;
			}
			// Unsigned attributes are looked for only while bytes remain after the signature;
			// otherwise their earlier flag stands.
			if (offset < data.Length)
			{
				if (!unsignedAttrsChecked)
				{
					this.DetectUnsignedAttrsTag(data, offset);
				}
				if (UnsignedAttrs.IsIncludeHeader())
				{
					offset = UnsignedAttrs.DecodeFrom(data, offset);
				}
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}

		protected internal void DetectSignedAttrsTag(byte[] data, int offset)
		{
			if (ReadByte(data, offset) == 160)
			{
				SignedAttrs.SetIncludeHeader(true);
			}
			else
			{
				SignedAttrs.SetIncludeHeader(false);
			}
			signedAttrsChecked = true;
		}

		protected internal void DetectUnsignedAttrsTag(byte[] data, int offset)
		{
			// Only bits 0x80 and 0x20 are tested, so 0xA0 and 0xA1 both count as present while
			// 0x30 does not.
			if ((ReadByte(data, offset) & 0xA0) == 160)
			{
				UnsignedAttrs.SetIncludeHeader(true);
			}
			else
			{
				UnsignedAttrs.SetIncludeHeader(false);
			}
			unsignedAttrsChecked = true;
		}
	}
}
