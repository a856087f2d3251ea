namespace talvoria
{
	/// <summary>
	/// Encoded bytes together with the length of the data they wrap.
	/// </summary>
	internal sealed class BerData
	{
		/// <summary>internal byte array</summary>
		internal byte[] data;

		internal int wrappedLength;

		/// <summary>Default constructor</summary>
		public BerData()
		{
		}
	}
}
