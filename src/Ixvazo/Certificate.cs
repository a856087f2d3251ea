namespace Ixvazo
{
	/// <summary>
	/// Public half of an asymmetric key.
	/// </summary>
	internal interface Certificate
	{
		/// <summary>Standard encoding of the key.</summary>
		byte[] Encode();
	}
}
