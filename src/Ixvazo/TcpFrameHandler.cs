/*
 * Sends DNS queries over TCP with a two-byte length prefix and passes reply data to
 * DnsQueryClient.OnDataReceived. SendFramed resets the frame state that NotifyDataReceived uses to
 * read the reply's length prefix across chunks and to count the bytes still due. Once that count
 * is met, the connection is closed.
 */
using System;

namespace Ixvazo
{
	internal sealed class TcpFrameHandler : IFolderWriter, IBaseWriter2
	{
		private DnsQueryClient dnsClient;
		private SecureTcpClient tcpClient;
		/// <summary>
		/// Bytes of the current reply still expected after the prefix.
		/// </summary>
		private int remainingLength;
		private int lengthBytesRead;

		public TcpFrameHandler(DnsQueryClient client, SecureTcpClient connection)
		{
			dnsClient = client;
			tcpClient = connection;
			remainingLength = 0;
			lengthBytesRead = 0;
		}

		public void SendFramed(Byte[] data)
		{
			remainingLength = 0;
			lengthBytesRead = 0;
			ByteBuffer2 frame = new ByteBuffer2();
			frame.Append((byte)((data.Length >> 8) & 255));
			frame.Append((byte)(data.Length & 255));
			frame.Append(data);
			tcpClient.SendBytesChecked(frame.ToByteArray());
		}
		public void NotifyMessage(int code, String text)
		{
		}
		public void NotifyFailure(String host, int code, String text)
		{
		}
		public void ForwardMessage(String text)
		{
		}
		public void ForwardBlob(byte[] data, String first, String second, String third, bool[] flags)
		{

		}
		public void NotifyDataReceived(byte[] data, bool last)
		{
			int i = 0;
			while (((lengthBytesRead < 2) && (i < data.Length)))
			{
				lengthBytesRead++;
				// Prefix bytes are big-endian: 01 2C gives 256 + 44 = 300.
				remainingLength |= ((255 & data[i]) << (8 * (2 - lengthBytesRead)));
				i++;
			}

			// A chunk holding only prefix bytes passes nothing on; otherwise the rest of the chunk
			// is handed over as is, and each later chunk is handed over on its own.
			if (((lengthBytesRead == 2) && (i < data.Length)))
			{
				if (i > 0)
				{
					byte[] tmp = new byte[data.Length - i];
					DictionaryHelper.Copy(data, i, tmp, 0, tmp.Length);
					data = tmp;
				}
				dnsClient.OnDataReceived(data, tcpClient.GetRemoteHost(), tcpClient.GetRemotePort());
				remainingLength -= data.Length;
				// Once all expected bytes have arrived the connection is closed; a PgpException
				// from that is ignored.
				if (remainingLength <= 0)
				{
					try
					{
						tcpClient.SetConnected(false, false);
					}
					catch (PgpException) { }
				}
			}
		}
		public void NotifyCode(int code, String text)
		{
		}

		public void NotifyEvent(int code, String text)
		{
			// Status events go to the client's WriteTokenCode, which forwards them to its sink.
			dnsClient.WriteTokenCode(code, text);
		}

		public void NotifyClosed()
		{
		}
	}
}
