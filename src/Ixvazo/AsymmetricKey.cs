namespace Ixvazo
{
	/// <summary>
	/// Private half of an asymmetric key.
	/// </summary>
	internal interface AsymmetricKey
	{
		/// <summary>Standard encoding of the key.</summary>
		byte[] Encode();
	}
}
