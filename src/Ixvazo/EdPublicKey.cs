namespace Ixvazo
{
	using System.Formats.Asn1;

	/// <summary>
	/// Raw EdDSA-family public key with its curve code.
	/// </summary>
	internal sealed class EdPublicKey : Certificate
	{
		private byte[] keyData;
		private EdAlgorithm algorithm;

		public EdPublicKey(byte[] value, EdAlgorithm algorithm)
		{
			this.algorithm = algorithm;
			this.keyData = value;
		}

		public int GetSize()
		{
			if (this.keyData != null)
			{
				return this.keyData.Length;
			}
			return 0;
		}

		/// <summary>
		/// SubjectPublicKeyInfo: the algorithm identifier of the curve code followed by the raw key
		/// as a bit string.
		/// </summary>
		public byte[] Encode()
		{
			AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
			writer.PushSequence();
			writer.PushSequence();
			writer.WriteObjectIdentifier(EdDsaKey.GetAlgorithmOid(this.algorithm.GetAlgorithm()));
			writer.PopSequence();
			writer.WriteBitString(this.keyData == null ? new byte[0] : this.keyData);
			writer.PopSequence();
			return writer.Encode();
		}

		public EdAlgorithm GetAlgorithm()
		{
			return this.algorithm;
		}

		public byte[] GetData()
		{
			return this.keyData;
		}

		public string GetAlgorithmName()
		{
			return "EdDSA";
		}

		public string GetFormat()
		{
			return "";
		}

		/// <summary>
		/// Equality compares the raw key bytes only, not the algorithm.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is EdPublicKey))
			{
				return false;
			}
			EdPublicKey xkey = (EdPublicKey)obj;
			return ByteBuffer2.AreEqual(this.GetData(), xkey.GetData());
		}

		public override int GetHashCode()
		{
			System.HashCode hash = new System.HashCode();
			hash.AddBytes(this.GetData());
			return hash.ToHashCode();
		}
	}
}
