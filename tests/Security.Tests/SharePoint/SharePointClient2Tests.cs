using System.Collections.Generic;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>Sign-in and errors of SharePointClient2, the base of the SharePoint clients.</summary>
	public class SharePointClient2Tests
	{
		private sealed class Listener : IDocumentWriter
		{
			public readonly List<string> Logins = new List<string>();
			public void WriteDocumentCode(int code, string text) { }
			public void WriteDocumentEntry(string id, int mask, bool isUser, bool isGlobal, string login) { Logins.Add(login); }
			public void WriteDocumentBlock(byte[] data, string a, string b, string c, bool[] flags) { }
			public void WriteDocumentName(string message) { }
		}

		private static ClientSettings Open(Listener listener, string scheme, string password)
		{
			ClientSettings permissions = new ClientSettings(listener);
			permissions.SetAuthenticationSchemeName(scheme);
			permissions.SetUserDomain(SharePointSite.Url);
			permissions.SetWorkstation(SharePointSite.User);
			permissions.SetRealm(password);
			return permissions;
		}

		[Fact]
		public void FormSignInGetsASessionCookieOnceAndAWrongPasswordFails()
		{
			Listener listener = new Listener();
			using (ClientSettings permissions = Open(listener, "FORM_BASED", SharePointSite.Password))
			{
				permissions.AddCustomHeader("Shared Documents", "List");
				permissions.AddCustomHeader("Shared Documents", "List");
				Assert.Equal(new[] { SharePointSite.User, SharePointSite.User }, listener.Logins);
			}
			using (ClientSettings permissions = Open(listener, "FORM_BASED", "wrong"))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => permissions.AddCustomHeader("Shared Documents", "List"));
				Assert.Equal(SoapClientCall.ErrorSoapFault, error.GetErrorCode());
				Assert.Contains("PasswordNotMatch", error.Message);
			}
		}

		[Fact]
		public void RefusedCredentialsAndServerFaultsComeBackAsErrors()
		{
			using (ClientSettings permissions = Open(new Listener(), "BASIC", "wrong"))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => permissions.AddCustomHeader("Shared Documents", "List"));
				Assert.Equal(HttpRequestClient.ProtocolError, error.GetErrorCode());
				Assert.Contains("401", error.Message);
			}
			using (ClientSettings permissions = Open(new Listener(), "BASIC", SharePointSite.Password))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => permissions.AddCustomHeader("No such list", "List"));
				Assert.Equal(SoapClientCall.ErrorSoapFault, error.GetErrorCode());
			}
		}
	}
}
