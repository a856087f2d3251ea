namespace Ixvazo;

/// <summary>
/// Declares blob, pair and string-record notifications whose parameters match IBatchSender's
/// OnBlob, OnPair and OnFullRecord one for one.
/// </summary>
internal interface IPayloadEncoder
{
	void NotifyBlob(string name, byte[] data, string type, string encoding, string text, bool[] flags);

	void NotifyPair(string name, string value);

	void NotifyStrings(string name, string value, string text, int[] codes, string[] keys, string[] values, string[] labels);
}
