/*
 * Holds four optional parts of a parameter SEQUENCE (tag 48): a hash identifier, a mask generation
 * identifier, a salt length and a trailer field, each in its own context wrapper tagged 160 to
 * 163. Defaults are a fixed hash identifier without parameters, salt length 20 and trailer 1.
 * Decoding reads a wrapper only when its tag byte comes next and fills the matching part from the
 * wrapper's content. Writing leaves out the hash and mask parts while they still name the default
 * hash, but always writes salt length and trailer.
 */
using System;

namespace Ixvazo
{
	internal sealed class PssParameters : Asn1Sequence
	{
		internal AlgorithmIdentifier HashAlgorithm = new AlgorithmIdentifier();

		internal MaskGenAlgorithmIdentifier MaskGenAlgorithm = new MaskGenAlgorithmIdentifier();

		internal Asn1Integer SaltLength = new Asn1Integer();

		internal Asn1Integer TrailerField = new Asn1Integer();

		public PssParameters()
		{
			HashAlgorithm.Oid.objectId = "1.3.14.3.2.26";
			HashAlgorithm.Parameters.SetIncludeHeader(false);
			SaltLength.Value = 20;
			TrailerField.Value = 1;
			expectedTag = 48;
		}

		/// <summary>
		/// Applies the defaults, then overrides both hash identifiers; a negative saltLength
		/// becomes the looked-up hash size for hashOid divided by 8, so a size of 256 gives a salt
		/// length of 32.
		/// </summary>
		public PssParameters(string hashOid, string maskHashOid, int saltLength)
		{
			HashAlgorithm.Oid.objectId = "1.3.14.3.2.26";
			HashAlgorithm.Parameters.SetIncludeHeader(false);
			SaltLength.Value = 20;
			TrailerField.Value = 1;
			expectedTag = 48;
			HashAlgorithm.Oid.objectId = hashOid;
			MaskGenAlgorithm.MaskHashAlgorithm.Oid.objectId = maskHashOid;
			if (saltLength < 0)
			{
				saltLength = CryptoUtilities.GetHashSizeByName(Oids.GetHashName(hashOid)) / 8;
			}
			SaltLength.Value = saltLength;
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Parts must appear in tag order; a missing one leaves its default in place.
			if (this.ReadByte(data, offset) == 160)
			{
				Asn1Sequence hashWrapper = new Asn1Sequence();
				hashWrapper.SetExpectedTag(160);
				offset = hashWrapper.DecodeFrom(data, offset);
				HashAlgorithm.DecodeComplete(hashWrapper.content);
			}
			if (this.ReadByte(data, offset) == 161)
			{
				Asn1Sequence maskWrapper = new Asn1Sequence();
				maskWrapper.SetExpectedTag(161);
				offset = maskWrapper.DecodeFrom(data, offset);
				MaskGenAlgorithm.DecodeComplete(maskWrapper.content);
			}
			if (this.ReadByte(data, offset) == 162)
			{
				Asn1Sequence saltWrapper = new Asn1Sequence();
				saltWrapper.SetExpectedTag(162);
				offset = saltWrapper.DecodeFrom(data, offset);
				SaltLength.DecodeComplete(saltWrapper.content);
			}
			if (this.ReadByte(data, offset) == 163)
			{
				Asn1Sequence trailerWrapper = new Asn1Sequence();
				trailerWrapper.SetExpectedTag(163);
				offset = trailerWrapper.DecodeFrom(data, offset);
				TrailerField.DecodeComplete(trailerWrapper.content);
			}
			// Completion is set here directly once the four optional parts have been tried.
			complete = true;
			return offset;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			// A hash equal to the default identifier is left out, and so is a mask whose inner
			// hash is the default.
			if (HashAlgorithm != null && !HashAlgorithm.Oid.objectId.Equals("1.3.14.3.2.26"))
			{
				BerCodec hashEncoder = new BerCodec();
				HashAlgorithm.WriteTo(hashEncoder);
				hashEncoder.SetPendingTag(160);
				encoder.WriteEncodedPart(hashEncoder.EncodeToPart());
			}
			if (MaskGenAlgorithm != null && MaskGenAlgorithm.MaskHashAlgorithm != null && !MaskGenAlgorithm.MaskHashAlgorithm.Oid.objectId.Equals("1.3.14.3.2.26"))
			{
				BerCodec maskEncoder = new BerCodec();
				MaskGenAlgorithm.WriteTo(maskEncoder);
				maskEncoder.SetPendingTag(161);
				encoder.WriteEncodedPart(maskEncoder.EncodeToPart());
			}
			BerCodec saltEncoder = new BerCodec();
			SaltLength.WriteTo(saltEncoder);
			saltEncoder.SetPendingTag(162);
			encoder.WriteEncodedPart(saltEncoder.EncodeToPart());
			BerCodec trailerEncoder = new BerCodec();
			TrailerField.WriteTo(trailerEncoder);
			trailerEncoder.SetPendingTag(163);
			encoder.WriteEncodedPart(trailerEncoder.EncodeToPart());
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}
	}
}
