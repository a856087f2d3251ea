namespace Ixvazo;

/// <summary>
/// Declares two callbacks: one for indexed text and one for a named byte array.
/// </summary>
internal interface IBlobSender
{
	void OnIndexedText(int index, string text);

	void OnNamedBytes(string name, byte[] data);
}
