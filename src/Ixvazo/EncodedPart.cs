namespace Ixvazo
{
	/// <summary>
	/// Encoded bytes with the prefix length of an indefinite length encoding.
	/// </summary>
	internal sealed class EncodedPart
	{
		/// <summary>
		/// This holds the encoded octets and, for indefinite encodings, the length of their prefix.
		/// </summary>
		internal byte[] Bytes;

		internal byte[] b { get { return Bytes; } }

		internal int PrefixLength;

		public EncodedPart()
		{
		}
	}
}
