namespace Ixvazo;

/// <summary>
/// Declares byte, status and flush operations on a packet writer.
/// </summary>
internal interface IPacketWriter
{
	void WriteBytes(byte[] data, string name, int length);

	void WriteStatus(int code, string text);

	void Flush();
}
