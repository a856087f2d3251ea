namespace Ixvazo;

/// <summary>
/// Declares a coded message callback and a bare code callback.
/// </summary>
internal interface IIndexWriter3
{
	void OnMessage(int code, string text);

	void OnCode(int code);
}
