/*
 * Reads and writes the body of a certificate as a SEQUENCE (tag 48): an optional version wrapped
 * in tag 160, then serial number, signature algorithm, issuer name, validity pair, subject name
 * and public key info, then optional parts tagged 161, 162 and 163. Each optional part is detected
 * once from its leading byte, and its include flag then drives both decoding and writing. Decoding
 * can stop partway and return the offset reached; versionStarted and the detection flags let a
 * later call pick up where the last one stopped.
 */
using System;

namespace Ixvazo
{
	internal sealed class TbsCertificate : Asn1Sequence
	{
		internal TaggedContent Version = new TaggedContent(160);

		/// <summary>
		/// True once a 160 byte has started the version, so a later call keeps decoding it even
		/// though the next byte is no longer 160.
		/// </summary>
		private bool versionStarted;

		internal RawBitString SerialNumber = new RawBitString();

		internal AlgorithmIdentifier2 Signature = new AlgorithmIdentifier2();

		internal RawNameSequence Issuer = new RawNameSequence();

		internal IntegerPair2 Validity = new IntegerPair2();

		internal RawNameSequence Subject = new RawNameSequence();

		internal SubjectPublicKeyInfo SubjectPublicKeyInfo = new SubjectPublicKeyInfo();

		private bool issuerUniqueIdChecked;

		internal IndefiniteElement IssuerUniqueId = new IndefiniteElement();

		private bool subjectUniqueIdChecked;

		internal IndefiniteElement SubjectUniqueId = new IndefiniteElement();

		private bool extensionsChecked;

		internal IndefiniteElement Extensions = new IndefiniteElement();

		/// <summary>
		/// These short-named properties read and replace the same fields as the long names, so
		/// setting one changes what the other returns.
		/// </summary>
		internal TaggedContent l { get { return Version; } set { Version = value; } }
		internal RawBitString b { get { return SerialNumber; } set { SerialNumber = value; } }
		internal AlgorithmIdentifier2 x { get { return Signature; } set { Signature = value; } }
		internal RawNameSequence a { get { return Issuer; } set { Issuer = value; } }
		internal IntegerPair2 fhu { get { return Validity; } set { Validity = value; } }
		internal RawNameSequence fhv { get { return Subject; } set { Subject = value; } }
		internal SubjectPublicKeyInfo fhw { get { return SubjectPublicKeyInfo; } set { SubjectPublicKeyInfo = value; } }
		internal IndefiniteElement p { get { return Extensions; } set { Extensions = value; } }

		public TbsCertificate()
		{
			expectedTag = 48;
			IssuerUniqueId.SetExpectedTag(161);
			SubjectUniqueId.SetExpectedTag(162);
			Extensions.SetExpectedTag(163);
			// All three optional parts start absent; decoding turns each on only when its tag byte
			// is found.
			IssuerUniqueId.SetIncludeHeader(false);
			SubjectUniqueId.SetIncludeHeader(false);
			Extensions.SetIncludeHeader(false);
			// The version wrapper holds a VersionNumber, so its content decodes as a version
			// value.
			Version.Inner = new VersionNumber();
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			// The version is written only when its include flag is set; decoding clears the flag
			// when no 160 byte opens the body.
			if (Version.includeHeader)
			{
				Version.WriteTo(encoder);
			}
			SerialNumber.WriteTo(encoder);
			Signature.WriteTo(encoder);
			Issuer.WriteTo(encoder);
			Validity.WriteTo(encoder);
			Subject.WriteTo(encoder);
			SubjectPublicKeyInfo.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			if (IssuerUniqueId.IsIncludeHeader())
			{
				IssuerUniqueId.SetExpectedTag(161);
				IssuerUniqueId.WriteTo(encoder);
			}
			if (SubjectUniqueId.IsIncludeHeader())
			{
				SubjectUniqueId.SetExpectedTag(162);
				SubjectUniqueId.WriteTo(encoder);
			}
			if (Extensions.IsIncludeHeader())
			{
				Extensions.SetExpectedTag(163);
				Extensions.WriteTo(encoder);
			}
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// An empty remainder returns at once, before any version decision is made.
			if (offset >= data.Length)
			{
				return offset;
			}
			// A version whose decoding began on an earlier call continues here, whatever byte now
			// comes first.
			if ((versionStarted && !Version.complete) || this.ReadByte(data, offset) == 160)
			{
				versionStarted = true;
				offset = Version.DecodeFrom(data, offset);
				if (!Version.complete)
				{
					return offset;
				}
			}
			else if (!Version.complete)
			{
				Version.SetIncludeHeader(false);
			}
			offset = SerialNumber.DecodeFrom(data, offset);
			if (!SerialNumber.complete)
			{
				return offset;
			}
			offset = Signature.DecodeFrom(data, offset);
			if (!Signature.complete)
			{
				return offset;
			}
			offset = Issuer.DecodeFrom(data, offset);
			if (!Issuer.complete)
			{
				return offset;
			}
			offset = Validity.DecodeFrom(data, offset);
			if (!Validity.complete)
			{
				return offset;
			}
			offset = Subject.DecodeFrom(data, offset);
			if (!Subject.complete)
			{
				return offset;
			}
			offset = SubjectPublicKeyInfo.DecodeFrom(data, offset);
			if (!SubjectPublicKeyInfo.complete)
			{
				return offset;
			}
			if (!issuerUniqueIdChecked)
			{
				// Running out of bytes before a check leaves it undone, so the next call repeats
				// it at the same point.
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectIssuerUniqueId(data, offset);
			}
			if (IssuerUniqueId.IsIncludeHeader())
			{
				offset = IssuerUniqueId.DecodeFrom(data, offset);
			}
			if (!subjectUniqueIdChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectSubjectUniqueId(data, offset);
			}
			if (SubjectUniqueId.IsIncludeHeader())
			{
				offset = SubjectUniqueId.DecodeFrom(data, offset);
			}
			if (!extensionsChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectExtensions(data, offset);
			}
			if (Extensions.IsIncludeHeader())
			{
				offset = Extensions.DecodeFrom(data, offset);
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}

		private void DetectIssuerUniqueId(byte[] data, int offset)
		{
			// Any other byte leaves the flag unchanged, so the part stays absent and the same byte
			// is offered to the next check.
			if (ReadByte(data, offset) == 161)
			{
				IssuerUniqueId.SetIncludeHeader(true);
			}
			issuerUniqueIdChecked = true;
		}

		private void DetectSubjectUniqueId(byte[] data, int offset)
		{
			if (ReadByte(data, offset) == 162)
			{
				SubjectUniqueId.SetIncludeHeader(true);
			}
			subjectUniqueIdChecked = true;
		}

		private void DetectExtensions(byte[] data, int offset)
		{
			if (ReadByte(data, offset) == 163)
			{
				Extensions.SetIncludeHeader(true);
			}
			extensionsChecked = true;
		}
	}
}
