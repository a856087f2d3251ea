/*
 * Adapts a WebHDFS-based client to path-level calls, mostly forwarding each path to one base
 * method. FormatUtcTime renders a Unix time value through a reused formatter and buffer. If
 * formatting throws, it falls back to the plain number. SetRecordFile fetches the file status and
 * makes it the only cached status before downloading, and TryRecord maps a PgpException to false.
 */
using System;

namespace Ixvazo
{
	internal sealed class UtcTimestampClient : WebHdfsClient
	{
		private TransferClient4 client;

		private DateTimeFormatter formatter = new DateTimeFormatter();
		/// <summary>
		/// Shared by every FormatUtcTime call and cleared at its start, so each result depends only
		/// on that call's value.
		/// </summary>
		private TextBuffer buffer = new TextBuffer();

		public UtcTimestampClient(object owner, object context, TransferClient4 transferClient)
			: base(owner, context)
		{
			client = transferClient;
		}

		public string FormatUtcTime(long value)
		{
			buffer.Clear();
			try
			{
				formatter.SetFromUnixTime(value);
				formatter.Format(buffer, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
			}
			catch (Exception)
			{
				buffer.SetNumber(value);
			}
			return buffer.GetText();
		}

		public void SetThreadCulture(string path)
		{
			this.ParseLong(path);
		}

		public void SetRecordFile(string path)
		{
			FileStatus status = new FileStatus();
			FetchFileStatus(path, status);
			// The status cache is emptied first so the download sees only this path's status.
			GetFileStatusCache().Clear();
			GetFileStatusCache().Add(status);
			this.DownloadFile(path);
		}

		public bool TryRecord(string path)
		{
			FileStatus status = new FileStatus();
			try
			{
				FetchFileStatus(path, status);
				return true;
			}
			catch (PgpException)
			{
			}
			return false;
		}

		public void ParseInt(string path)
		{
			ConfigureProxy(path);
		}

		public void HandleStatus(string path)
		{
			CreateDirectory(path);
		}

		public void ClearRecord(string path)
		{
			SetThreadCulture(path);
		}

		public void SetRecordAt(string path, string newName)
		{
			TextBuffer target = new TextBuffer();
			target.SetText(path);
			// Keeps the text up to the last "/" and appends newName, so the rename stays in the
			// same directory; a path with no slash becomes just newName.
			target.KeepRange(0, target.LastIndexOf('/') + 1);
			target.Add(newName);
			RenamePath(path, target.GetText());
		}

		public void GetFileStatus(string path)
		{
			GetRequestText(path);
		}
	}
}
