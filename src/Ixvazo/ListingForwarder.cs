/*
 * Base for every sink here: it holds the target client and relays count, log, notification,
 * byte-progress, data, text, state and chunk callbacks to it. Each relay does nothing when the
 * target is null. Subclasses override IsSuppressed, which mutes only count, operation-state and
 * chunk callbacks; log, notify, byte progress, data and text always pass through.
 */
using System.Runtime.CompilerServices;
namespace Ixvazo
{
internal abstract class ListingForwarder
{
	/// <summary>
	/// May be null; every forwarding method and every subclass callback checks it before use.
	/// </summary>
	protected internal TransferClient4 Target;

	public ListingForwarder(TransferClient4 target)
	{
		this.Target = target;
	}

	/// <summary>
	/// The default never mutes; subclasses return true while their source is set but not
	/// transferring.
	/// </summary>
	protected internal virtual bool IsSuppressed()
	{
		return false;
	}

	/// <summary>
	/// Muted by IsSuppressed, unlike the log, notify and byte-range relays below.
	/// </summary>
	public void ForwardCount(int count)
	{
		if ((this.Target != null) && !IsSuppressed())
		{
			this.Target.ReportProgress(count);
		}
	}

	public void WriteTokenCode(int code, string message)
	{
		if (this.Target != null)
		{
			this.Target.LogMessage(code, message);
		}
	}

	public void ReportBits(int code, int length, bool[] bits)
	{
	}

	public void ReportPair(string name, string value)
	{
	}

	public void ForwardTriple(int code, string first, string second)
	{
		if (this.Target != null)
		{
			this.Target.Notify(code, first, second);
		}
	}

	public void ForwardRange(int direction, long transferred, long total, int percent)
	{
		if (this.Target != null)
		{
			this.Target.ReportBytesProgress(direction, transferred, total, percent);
		}
	}

	public void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
	{
		if (this.Target != null)
		{
			this.Target.ReportData(data, first, second, third, flags);
		}
	}

	public void ForwardMessage(string message)
	{
		if (this.Target != null)
		{
			this.Target.ReportText(message);
		}
	}

	public void ForwardLimit(int state)
	{
		if ((this.Target != null) && !IsSuppressed())
		{
			this.Target.ReportOperationState(state);
		}
	}

	public void ForwardChunk(int direction, long offset, int length, byte[] data)
	{
		if ((this.Target != null) && !IsSuppressed())
		{
			this.Target.ProcessChunk(direction, offset, length, data);
		}
	}
}
}
