namespace Ixvazo
{
	/// <summary>
	/// Receives the events of a CipherSettings operation: messages, and progress as bytes done of
	/// the total; ListenerBase4 gives no-op defaults.
	/// </summary>
	internal interface CipherEventSink
	{
		void OnCodeText(int code, string text);

		void OnCountValue(long count, int value);
	}
}
