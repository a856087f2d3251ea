/*
 * Wraps a drive-style client so each public operation takes one path, hands it to ParseLong, and
 * then calls a single inherited operation. BeginUpload and CompareIgnoreCase first load the item
 * at the path into a fresh HashSettings and make it the only entry of the resource item list, so
 * the later operation sees just that item. TryBeginUpload turns a PgpException from LoadResource
 * into false. SetThreadCulture keeps listing while the children URL stays non-empty.
 */
namespace Ixvazo
{
	internal sealed class ChunkedUploadClient : GraphDriveClient
	{
		private TransferClient4 client;

		internal static byte[] payloadBuffer;

		public ChunkedUploadClient(object owner, object context, TransferClient4 transferClient)
			: base(owner, context)
		{
			client = transferClient;
		}

		public void SetEncoding(string path)
		{
			ParseLong(path);
			DeleteItem();
		}

		public void BeginUpload(string path)
		{
			HashSettings settings = new HashSettings();
			LoadResource("", path, "", settings);
			// The list is cleared before the add so the loaded settings become its single entry,
			// not one among items from an earlier call.
			GetResourceItemList().Clear();
			GetResourceItemList().Add(settings);
			ParseLong(path);
			DownloadFile();
		}

		public bool TryBeginUpload(string path)
		{
			HashSettings settings = new HashSettings();
			try
			{
				LoadResource("", path, "", settings);
				return true;
			}
			catch (PgpException)
			{
			}
			return false;
		}

		public void SetThreadCulture(string path)
		{
			ParseLong(path);
			do
			{
				// Repeats the listing until GetChildrenUrl reports an empty value, so a listing
				// spread over several pages is read in full.
				ListChildrenOrShared();
			} while (((SecurityProvider)this).GetLength(GetChildrenUrl()) > 0);
		}

		public void UploadWith(string path, string folderName)
		{
			ParseLong(path);
			CreateFolder(folderName);
		}

		public void ParseIntLenient(string path)
		{
			SetEncoding(path);
		}

		public void CompareIgnoreCase(string path, string newName)
		{
			HashSettings settings = new HashSettings();
			LoadResource("", path, "", settings);
			settings.SetPrefix(newName);
			GetResourceItemList().Clear();
			GetResourceItemList().Add(settings);
			ParseLong(path);
			FetchItemContent();
		}

		public void UploadChunk(string path, string fileName)
		{
			ParseLong(path);
			((TransferBase)this).BoolToBit(true);
			UploadFileByName(fileName);
		}
	}
}
