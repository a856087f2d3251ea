namespace Ixvazo;

/// <summary>
/// Declares indexed value, flagged block, named bool flag and text callbacks.
/// </summary>
internal interface ISignalSender
{
	void OnIndexedValue(int index, string value);

	void OnBlockReceived(long offset, int length, int count, bool[] flags);

	void OnFlagChanged(string name, bool value);

	void OnTextReceived(string text);
}
