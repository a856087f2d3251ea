/*
 * Declares void callbacks for transfers, links, roster changes, peers and snapshots. None returns
 * a value, so an implementer can only observe these events and cannot refuse or alter them through
 * the call itself.
 */
namespace Ixvazo;

internal interface IAttachmentWriter
{
	void OnTransferStart(string name, string source, string target, int size, string text);

	void OnTransferProgress(int percent, string text);

	void OnTransferChunk(string name, int length, string text);

	void OnTransferPause(int code, string text);

	void OnTransferResume(int code, string text);

	void OnTransferData(int id, string name, int length, string type, string text, byte[] data);

	void OnLinkOpened(string name, string source, string target);

	void OnLinkClosed(int code, string name, string text);

	/// <summary>
	/// Unlike OnLinkOpened, this names the link by an integer id plus a result code instead of by
	/// source and target strings.
	/// </summary>
	void OnLinkOpenedWithId(int id, string name, int code, string text);

	void OnLinkClosedWithId(int id, string name, int code, string text);

	/// <summary>
	/// The flags array's length is not fixed by the signature, so check its Length before indexing.
	/// </summary>
	void OnRosterChanged(int id, string name, int count, string text, bool[] flags);

	void OnPeerJoined(int id, string name);

	void OnPeerLeft(int id, string name);

	void OnSnapshotReady(byte[] data, string name, string type, string text, bool[] flags);

	void OnRetired(string name);

	void OnHandshakeDone(string name, string source, string target, string protocol, string text);
}
