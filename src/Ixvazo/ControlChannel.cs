/*
 * Sends data over a SecureTcpClient with a four-byte length prefix in front of it, and reconnects
 * when the owner reports a different remote host or port. Incoming bytes arrive through
 * NotifyDataReceived and are buffered per "host:port" until a whole length-prefixed message is
 * present, which then goes to the owner's ReceiveReply. Client events are passed on as notices to
 * an optional path writer taken from the listener. Most other callbacks do nothing.
 */
using System;
using System.Collections;

namespace Ixvazo
{

	/// <summary>
	/// Implements both writer interfaces so the client can call back into this instance. pathWriter
	/// stays null unless the listener implements IPathWriter2.
	/// </summary>
	internal sealed class ControlChannel : IFolderWriter, IBaseWriter2
	{
		private LoggerBase owner;
		private IPathWriter2 pathWriter;
		private SecureTcpClient client;
		private bool active;
		/// <summary>
		/// Holds partial incoming data keyed by "host:port". Every SetActive call replaces it with
		/// an empty table, so anything partly received is discarded.
		/// </summary>
		private Hashtable buffers = new Hashtable();

		public ControlChannel(object listener, object context, LoggerBase settings)
		{
			owner = settings;
			if (listener is IPathWriter2)
			{
				pathWriter = (IPathWriter2)listener;
			}
			client = new SecureTcpClient(this, context);
		}

		public void SetEnabled(bool disposing)
		{
			client.DisposeManaged(disposing);
		}

		public bool IsActive()
		{
			return active;
		}

		public void SetActive(bool value)
		{
			// The non-short-circuit & still evaluates IsActive. Error 104 is thrown only when
			// turning on a channel that is already active.
			if (IsActive() & value)
			{
				throw new PgpException(104, "Control is already Active.");
			}
			active = value;
			buffers = new Hashtable();
			if (!value)
			{
				Connect(false);
			}
		}

		public void Send(byte[] data, int length)
		{
			// Null data or a zero length sends nothing, not even a prefix.
			if ((data == null) || (length == 0))
			{
				return;
			}
			else
			{
				// For example, a length of 10 becomes 14 bytes on the wire: the prefix, then the
				// payload.
				data = StringHelper.Concat(StringHelper.ToBigEndian32(length), data);
				length += 4;
				string host = owner.ChannelRemoteHost();
				int port = owner.ChannelRemotePort();
				client.WaitForTimeout(0);
				if (!client.IsConnected())
				{
					client.SetLocalHost(owner.ChannelLocalHost());
					client.SetLocalPort(owner.ChannelLocalPort());
					client.SetRemoteHost(host);
					client.SetRemotePort(port);
					Connect(true);
				}
				else if ((!client.GetRemoteHost().Equals(host)) || (client.GetRemotePort() != port))
				{
					// Reached when already connected but the owner now reports a different remote
					// endpoint. The local host and port are not reapplied here.
					Connect(false);
					client.SetRemoteHost(host);
					client.SetRemotePort(port);
					Connect(true);
				}
				client.SendRaw(data, 0, length);
			}
		}

		public string GetStatusText(ConfigProperty property)
		{
			return "";
		}

		public void Close()
		{
			((ExpectSession)client).GetSyncLock();
		}

		public void ReportError(Exception error)
		{
			client.SetLastException(error);
		}

		public void Reset()
		{
			client.RaiseInterrupt();
		}

		private void Connect(bool open)
		{
			// Connecting uses a fixed 60-second timeout, then restores the owner's timeout for
			// later operations.
			client.SetTimeoutSeconds(60);
			client.ConnectInternal(open);
			client.SetTimeoutSeconds(owner.GetTimeout());
		}

		private void AppendReceived(byte[] data, String host, int port)
		{
			String key = host + ":" + port.ToString();
			ByteBuffer2 buffer = null;
			if (!buffers.ContainsKey(key))
			{
				buffer = new ByteBuffer2();
				DictionaryHelper.SetValue(buffers, key, buffer);
			}
			else
			{
				buffer = (ByteBuffer2)DictionaryHelper.Get(buffers, key);
			}
			buffer.Append(data);
			// Reads the first four buffered bytes as the declared payload length; a message counts
			// as complete once the buffer holds the prefix and that many bytes.
			int size = StringHelper.ToInt32(buffer.ToByteArray(), 0, 4);
			if ((size < 0) || (size > int.MaxValue - 4))
			{
				// A negative declared length drops everything buffered for that endpoint.
				buffers.Remove(key);
				return;
			}
			// At most one message is delivered per call. With a prefix of 5 and 9 bytes buffered,
			// the data from offset 4 goes to the owner and all 9 bytes are removed.
			if (buffer.GetLength() >= size + 4)
			{
				owner.ReceiveReply(buffer.SliceFrom(4), host, port);
				buffer.Remove(0, size + 4);
			}
		}

		public void NotifyMessage(int code, string message)
		{
		}

		public void NotifyFailure(String message, int code, String detail)
		{
		}

		public void NotifyDataReceived(byte[] data, bool last)
		{
			// Incoming data is attributed to the client's current remote endpoint.
			AppendReceived(data, client.GetRemoteHost(), client.GetRemotePort());
		}

		public void NotifyCode(int code, string message)
		{
		}

		public void NotifyEvent(int code, String message)
		{
			// Events are routed through RaiseError, so they reach the path writer's ForwardNotice.
			RaiseError(code, message);
		}

		public void NotifyClosed()
		{
		}

		public void ForwardMessage(String message)
		{
		}

		public void OnListing(String path, String name, String type, int[] sizes, String[] names, String[] dates, String[] attributes)
		{
		}

		public void ForwardBlob(byte[] data, String name, String type, String path, bool[] flags)
		{
		}

		public void OnRecord(String name, byte[] data, String type, String path, String extra, bool[] flags)
		{
		}

		public void OnPair(String name, String value)
		{
		}

		public void RaiseWarning(int code, String message)
		{
			// Without a path writer, warnings are dropped.
			if (pathWriter != null)
			{
				pathWriter.ForwardPayload(code, message);
			}
		}

		public void RaiseError(int code, String message)
		{
			if (pathWriter != null)
			{
				pathWriter.ForwardNotice(code, message);
			}
		}

	}
}
