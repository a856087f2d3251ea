namespace Ixvazo
{
	using System.Formats.Asn1;

	/// <summary>
	/// EdDSA-family private key. The first constructor value is kept as the key's main data
	/// (GetPublicData returns it) and the second as the companion value; EdDsaKey passes the
	/// private bytes first and the public bytes second.
	/// </summary>
	internal sealed class EdPrivateKey : AsymmetricKey
	{
		private byte[] publicData;
		private byte[] privateData;
		private string comment;
		private EdAlgorithm algorithm;

		public EdPrivateKey(byte[] x, byte[] d, string comment, EdAlgorithm algorithm)
		{
			this.algorithm = algorithm;
			this.publicData = x;
			this.privateData = d;
			this.comment = comment;
		}

		/// <summary>
		/// Size is the length of the main data, 0 when it is absent.
		/// </summary>
		public int GetSize()
		{
			if (this.publicData != null)
			{
				return this.publicData.Length;
			}
			return 0;
		}

		/// <summary>
		/// PKCS#8 form: version, algorithm identifier, the main data wrapped in an OCTET STRING, and
		/// the companion value as context tag [1] when present (version 1 then).
		/// </summary>
		public byte[] Encode()
		{
			bool hasCompanion = this.privateData != null && this.privateData.Length != 0;
			AsnWriter inner = new AsnWriter(AsnEncodingRules.DER);
			inner.WriteOctetString(this.publicData == null ? new byte[0] : this.publicData);
			AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
			writer.PushSequence();
			writer.WriteInteger(hasCompanion ? 1 : 0);
			writer.PushSequence();
			writer.WriteObjectIdentifier(EdDsaKey.GetAlgorithmOid(this.algorithm.GetAlgorithm()));
			writer.PopSequence();
			writer.WriteOctetString(inner.Encode());
			if (hasCompanion)
			{
				writer.WriteOctetString(this.privateData, new Asn1Tag(TagClass.ContextSpecific, 1));
			}
			writer.PopSequence();
			return writer.Encode();
		}

		public byte[] GetPublicData()
		{
			return this.publicData;
		}

		public EdAlgorithm GetAlgorithm()
		{
			return this.algorithm;
		}

		public string GetComment()
		{
			return this.comment;
		}

		public string GetAlgorithmName()
		{
			return "EdDSA";
		}

		public string GetFormat()
		{
			return "";
		}
	}
}
