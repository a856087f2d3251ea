namespace Ixvazo
{
	/// <summary>
	/// Sets every element of an array to one value.
	/// </summary>
	internal static class ArrayFiller
	{
		internal static void Fill<T>(T[] array, T value)
		{
			System.Array.Fill(array, value);
		}
	}
}
