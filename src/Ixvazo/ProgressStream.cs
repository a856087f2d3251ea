/*
 * Passes reads through to another stream while counting bytes and mapping the count onto a slice
 * of the owner's 0-100 progress range, so several streams can each report their share.
 */
namespace Ixvazo;

internal sealed class ProgressStream : ByteStream2
{
	private ByteStream2 source;

	private long totalLength;

	private int startPercent;

	private int endPercent;

	private long bytesRead;

	private long lastReported;

	private long reportInterval;

	private object syncLock;

	private MimeDocument owner;

	internal ProgressStream(ByteStream2 source, long totalLength, int startPercent, int endPercent, MimeDocument owner, object syncLock) : base()
	{
		this.source = source;
		this.totalLength = totalLength;
		this.startPercent = startPercent;
		this.endPercent = endPercent;
		this.owner = owner;
		this.syncLock = syncLock;
		// About one report per percentage point: 5000 bytes over 0..100 gives 50. An empty range
		// uses a fixed 1,000,000.
		this.reportInterval = endPercent > startPercent ? this.totalLength / (endPercent - startPercent) : 1000000L;
	}

	/// <summary>
	/// Reports once more than reportInterval bytes have passed since the last report: with 5000
	/// bytes over 0..100, reaching 51 bytes reports 0 + 51*100/5000 = 1. A zero totalLength skips
	/// the division, and reports are serialised on the owner's shared lock.
	/// </summary>
	private void Advance(int count)
	{
		this.bytesRead += count;
		if (this.bytesRead - this.lastReported > this.reportInterval)
		{
			lock (this.syncLock)
			{
				if (this.totalLength != 0L)
				{
					this.owner.NotifyProgress(this.startPercent + (int) (this.bytesRead * (this.endPercent - this.startPercent) / this.totalLength));
				}

				this.lastReported = this.bytesRead;
			}

		}

	}

	public override int ReadByte()
	{
		int value = this.source.ReadByte();
		this.Advance(1);
		return value;
	}

	public override int Read(byte[] buffer)
	{
		int count = this.source.Read(buffer);
		this.Advance(count);
		return count;
	}

	public override int Read(byte[] buffer, int offset, int length)
	{
		int count = this.source.Read(buffer,offset,length);
		this.Advance(count);
		return count;
	}

	public override long Seek(long offset)
	{
		long result = this.source.Seek(offset);
		// The count moves by the seek offset too, so a negative seek lowers it.
		this.bytesRead += offset;
		return result;
	}

	public override void Close()
	{
		this.source.Close();
	}
}
