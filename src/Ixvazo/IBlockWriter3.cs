namespace Ixvazo;

/// <summary>
/// Declares void notifications that mostly pair an int code with one or two strings. It also has a
/// four-int notice, key blobs, a completion signal, a flagged byte record, text, and a named range
/// or count. Nothing returns a value.
/// </summary>
internal interface IBlockWriter3
{
	void NotifyIntName(int code, string name);

	void NotifyNameIntText(string name, int code, string text);

	void NotifyIntNameAlt(int code, string name);

	void NotifyIntNameB(int code, string name);

	void NotifyIntTwoStrings(int code, string name, string value);

	void NotifyFourInts(int first, int second, int third, int fourth);

	/// <summary>
	/// The encrypted and final flags let one blob be sent in parts. length is passed separately, so
	/// it need not equal data.Length.
	/// </summary>
	void NotifyKeyBlob(int index, string name, int length, byte[] data, bool encrypted, bool final);

	/// <summary>
	/// NotifyKeyBlobAlt has the same signature as NotifyKeyBlob, so only the method chosen tells
	/// the two apart.
	/// </summary>
	void NotifyKeyBlobAlt(int index, string name, int length, byte[] data, bool encrypted, bool final);

	void NotifyCompleted();

	void NotifyBytesRecord(byte[] data, string name, string type, string text, bool[] flags);

	void NotifyText(string text);

	void NotifyNameRange(string name, int start, int end);

	void NotifyNameCount(string name, int count);
}
