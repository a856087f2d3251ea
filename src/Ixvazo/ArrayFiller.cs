namespace Ixvazo
{
	/// <summary>
	/// Sets every element of an array to one value.
	/// </summary>
	internal static class ArrayFiller
	{
		internal static void w<T>(T[] array, T value)
		{
			System.Array.Fill(array, value);
		}
	}
}
