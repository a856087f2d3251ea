namespace Ixvazo
{
	/// <summary>
	/// Receives the span events that ItemSet forwards from its TarArchive.
	/// </summary>
	internal interface ItemListener
	{
		void OnSpanFlags(int value, bool[] flags);

		void OnSpanCode(int code);

		void OnSpanEntry(string name, int first, int second, string text, bool[] flags);

		void OnSpanList(string[] items, bool[] flags);

		void OnSpanBlock(byte[] data, string text, long number, int code);
	}
}
