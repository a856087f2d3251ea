namespace Ixvazo;

/// <summary>
/// Connect is 1 and each later member is one more, so Close is 7 and the default value 0 names no
/// member.
/// </summary>
internal enum MessageKind2
{
	Connect = 1,
	Disconnect,
	Send,
	Receive,
	Acknowledge,
	Failure,
	Close
}
