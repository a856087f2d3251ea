using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// RemoteClient (WebDAV) against apache2 with mod_dav on 127.0.0.1:10880, started by
	/// .ci/servers/16-dav.sh: user alice, password alice-pw, share /dav/.
	/// </summary>
	public class RemoteClientDavTests
	{
		private const string Share = "http://127.0.0.1:10880/dav/";

		private static RemoteClient Create(string password)
		{
			RemoteClient dav = new RemoteClient();
			dav.SetSourceName("alice");
			dav.SetPayloadText(password);
			return dav;
		}

		private static HttpClient Reference()
		{
			HttpClient http = new HttpClient();
			http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("alice:alice-pw")));
			return http;
		}

		[Fact]
		public void ManagesResourcesOnTheServer()
		{
			string folder = Share + Guid.NewGuid().ToString("N") + "/";
			string upload = Path.GetTempFileName();
			string download = Path.GetTempFileName();
			File.WriteAllText(upload, "hello WebDAV");
			using (HttpClient http = Reference())
			using (RemoteClient dav = Create("alice-pw"))
			{
				dav.SetDigest(folder);
				dav.SetContentEncoding(upload);
				dav.SetRemote(folder + "a.txt");
				Assert.Equal("hello WebDAV", http.GetStringAsync(folder + "a.txt").Result);
				File.Delete(download);
				dav.SetContentEncoding(download);
				dav.WriteFile(folder + "a.txt");
				Assert.Equal("hello WebDAV", File.ReadAllText(download));
				dav.SetContentEncoding("");
				dav.SetCustomPair(folder + "a.txt", folder + "b.txt");
				dav.SetKeyValue(folder + "b.txt", folder + "c.txt");
				dav.SetDepth(2);
				dav.SetMarker(folder);
				string[] listed = Enumerable.Range(0, dav.GetResponseItemCount()).Select(i => dav.GetResponseHeaderEncoding(i)).OrderBy(h => h).ToArray();
				Assert.Equal(new[] { new Uri(folder).AbsolutePath, new Uri(folder + "a.txt").AbsolutePath, new Uri(folder + "c.txt").AbsolutePath }, listed);
				dav.SetDepth(1);
				dav.UploadFile(folder + "c.txt");
				Assert.Equal("12", dav.ReadText("getcontentlength"));
				dav.SetTargetFile(folder + "c.txt");
				Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(folder + "c.txt").Result.StatusCode);
				dav.SetLanguage("alice");
				dav.SetReferer("exclusive");
				dav.SetSignature(folder + "a.txt");
				Assert.StartsWith("opaquelocktoken:", dav.GetContentType());
				Assert.Equal((HttpStatusCode) 423, http.PutAsync(folder + "a.txt", new StringContent("overwritten")).Result.StatusCode);
				dav.SetTraceFile(folder + "a.txt");
				Assert.Equal(HttpStatusCode.NoContent, http.PutAsync(folder + "a.txt", new StringContent("overwritten")).Result.StatusCode);
			}
		}

		[Fact]
		public void ServerRefusalsComeBackAsErrors()
		{
			string folder = Share + Guid.NewGuid().ToString("N") + "/";
			using (RemoteClient intruder = Create("wrong"))
			{
				CryptoException refused = Assert.Throws<CryptoException>(() => intruder.SetDigest(folder));
				Assert.Equal(HttpRequestClient.ProtocolError, refused.GetErrorCode());
				Assert.Contains("401", refused.Message);
			}
			using (RemoteClient owner = Create("alice-pw"))
			using (RemoteClient other = Create("alice-pw"))
			{
				owner.SetDigest(folder);
				Assert.Contains("405", Assert.Throws<CryptoException>(() => owner.SetDigest(folder)).Message);
				owner.SetRemote(folder + "a.txt");
				owner.SetSignature(folder + "a.txt");
				Assert.Contains("423 Locked", Assert.Throws<CryptoException>(() => other.SetTargetFile(folder + "a.txt")).Message);
				owner.SetTraceFile(folder + "a.txt");
				other.SetTargetFile(folder);
				Assert.Contains("404", Assert.Throws<CryptoException>(() => other.UploadFile(folder)).Message);
			}
		}
	}
}
