using System;
using System.Collections.Generic;
using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SharePointComponentTests
	{
		private sealed class Listener : IRecordStore
		{
			public readonly List<string> Documents = new List<string>();
			public readonly List<string> Versions = new List<string>();
			public void OnNumberText(int code, string text) { }
			public void OnNamedValue(string name, int value, string text) { }
			public void OnIndexedText(int index, string text) { }
			public void OnEntry(string name, string reference, string created, string modified, string author, string checkedOutBy, string version, bool isFolder) { Documents.Add(name + (isFolder ? "/" : "") + " " + checkedOutBy + " v" + version); }
			public void OnIndex(int index) { }
			public void OnCodeText(int code, string text) { }
			public void OnPair(string name, string value) { }
			public void OnTriple(int code, string name, string value) { }
			public void OnFlags(string name, bool[] flags) { }
			public void OnRecord(string name, string value, string type, string source, string target, bool flag) { }
			public void OnBlob(byte[] data, string name, string type, string source, bool[] accept) { }
			public void OnName(string name) { }
			public void OnCount(int count) { }
			public void OnLabeled(string label, int value, string text) { }
			public void OnChunk(int index, long position, int length, byte[] data) { }
			public void OnTransfer(string comment, string createdBy, string created, long size, string url, string version) { Versions.Add(version + " " + size + " " + comment); }
		}

		private static SharePointComponent Open(Listener listener, string library)
		{
			SharePointComponent documents = new SharePointComponent(listener);
			documents.SetAuthSchemeName("BASIC");
			documents.SetUrl(SharePointSite.Url);
			documents.SetUser(SharePointSite.User);
			documents.SetPassword(SharePointSite.Password);
			documents.SetTarget(library);
			return documents;
		}

		[Fact]
		public void UploadsListsChecksOutInDownloadsRenamesAndDeletesADocument()
		{
			string library = SharePointSite.CreateList("Reports", 101);
			string local = Path.Combine(Path.GetTempPath(), "w16b-" + Guid.NewGuid().ToString("N"));
			Listener listener = new Listener();
			try
			{
				using (SharePointComponent documents = Open(listener, library))
				{
					File.WriteAllText(local, "first draft");
					// The local host is the local file of uploads and downloads.
					documents.SetLocalHost(local);
					documents.CheckPath("report.txt");
					documents.QueryLength("Archive");
					documents.Refresh();
					Assert.Equal(new[] { "report.txt  v1", "Archive/  v1" }, listener.Documents);

					documents.ParseNumber("report.txt");
					File.WriteAllText(local, "final text");
					documents.Assign("report.txt", "reviewed");
					documents.Select("report.txt");
					Assert.Equal(new[] { "@3.0 10 reviewed", "2.0 10 ", "1.0 11 " }, listener.Versions);

					documents.Modify("report.txt", "final.txt");
					documents.Update("final.txt", "", "Archive/final.txt");
					File.Delete(local);
					documents.Get("Archive/final.txt");
					Assert.Equal("final text", File.ReadAllText(local));

					documents.Delete("Archive/final.txt");
					Assert.Throws<CryptoException>(() => documents.Get("Archive/final.txt"));
				}
			}
			finally
			{
				File.Delete(local);
			}
		}

		[Fact]
		public void EncryptedStreamUploadAfterCreatingAFolderKeepsItsContent()
		{
			string library = SharePointSite.CreateList("Reports", 101);
			string local = Path.Combine(Path.GetTempPath(), "w16d-" + Guid.NewGuid().ToString("N"));
			Listener listener = new Listener();
			try
			{
				using (SharePointComponent documents = Open(listener, library))
				{
					documents.Config("EncryptionKey=000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f");
					documents.Config("EncryptionIV=0f0e0d0c0b0a09080706050403020100");
					documents.SetUploadSource(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("streamed text")));
					// The folder RPC comes first; the stream is meant for the upload after it.
					documents.QueryLength("Archive");
					documents.CheckPath("report.txt");
					documents.SetLocalHost(local);
					documents.Get("report.txt");
					Assert.Equal("streamed text", File.ReadAllText(local));
				}
			}
			finally
			{
				File.Delete(local);
			}
		}

		[Fact]
		public void UploadWithAnEmptyRemoteNameUsesTheLocalFileName()
		{
			string library = SharePointSite.CreateList("Reports", 101);
			string local = Path.Combine(Path.GetTempPath(), "w16c-" + Guid.NewGuid().ToString("N"));
			Listener listener = new Listener();
			try
			{
				using (SharePointComponent documents = Open(listener, library))
				{
					File.WriteAllText(local, "draft");
					documents.SetLocalHost(local);
					documents.CheckPath("");
					documents.Refresh();
					Assert.Equal(new[] { Path.GetFileName(local) + "  v1" }, listener.Documents);
				}
			}
			finally
			{
				File.Delete(local);
			}
		}
	}
}
