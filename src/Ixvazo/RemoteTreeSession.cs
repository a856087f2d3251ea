/*
 * Adapts a remote session to path-level calls, mostly by forwarding the path to one base method.
 * ReplaceWith first fetches the entry and makes it the only resource before downloading. TryProbe
 * turns a PgpException from FetchResource into false. DrainPending lists until the resource marker
 * is empty, and Relink builds a sibling path for the move.
 */
namespace Ixvazo
{
	internal sealed class RemoteTreeSession : RemoteSessionBase
	{
		private TransferClient4 client;

		public RemoteTreeSession(object owner, object context, TransferClient4 transferClient)
			: base(owner, context)
		{
			client = transferClient;
		}

		/// <summary>
		/// Passes each item on to the transfer client, and skips this when the client is null.
		/// </summary>
		protected internal override void ProcessItem(StringCell item)
		{
			if (client != null)
			{
				client.SetLocalFileSpec(item);
			}
		}

		public void Refresh(string path)
		{
			DeleteResource(path);
		}

		public void ReplaceWith(string path)
		{
			RemoteEntry entry = new RemoteEntry();
			FetchResource(path, entry);
			GetResources().Clear();
			GetResources().Add(entry);
			DownloadFile(path);
		}

		public bool TryProbe(string path)
		{
			RemoteEntry entry = new RemoteEntry();
			try
			{
				FetchResource(path, entry);
				return true;
			}
			catch (PgpException)
			{
			}
			return false;
		}

		/// <summary>
		/// Repeats ListResources until GetResourceMarker is empty, so every page is read.
		/// </summary>
		public void DrainPending(string path)
		{
			do
			{
				ListResources(path);
			}
			while (((SecurityProvider)this).GetLength(GetResourceMarker()) > 0);
		}

		public void Dispatch(string path)
		{
			CreateFolder(path);
		}

		public void Reload(string path)
		{
			Refresh(path);
		}

		public void Relink(string path, string newName)
		{
			TextBuffer target = new TextBuffer();
			target.SetText(path);
			// For "/docs/a.txt" the last slash is at index 5, so the range ends at 6 and "b.txt"
			// is appended after "/docs/". When there is no slash, -1 + 1 gives 0.
			target.KeepRange(0, target.LastIndexOf('/') + 1);
			target.Add(newName);
			MoveResource(path, target.GetText());
		}

		public void Open(string path)
		{
			UploadFile(path);
		}
	}
}
