using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>Sign-in and errors of SharePointClient2, the base of the SharePoint clients.</summary>
	public class SharePointClient2Tests
	{
		[Fact]
		public void FormSignInGetsASessionCookieAndAWrongPasswordFails()
		{
			ClientSettingsTests.Listener listener = new ClientSettingsTests.Listener();
			using (ClientSettings permissions = ClientSettingsTests.Open(listener, "FORM_BASED", SharePointSite.Password))
			{
				permissions.AddCustomHeader("Shared Documents", "List");
				permissions.AddCustomHeader("Shared Documents", "List");
				Assert.Equal(2, listener.Permissions.FindAll(p => p == "alice -1 True").Count);
			}
			using (ClientSettings permissions = ClientSettingsTests.Open(listener, "FORM_BASED", "wrong"))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => permissions.AddCustomHeader("Shared Documents", "List"));
				Assert.Equal(SoapClientCall.ErrorSoapFault, error.GetErrorCode());
				Assert.Contains("PasswordNotMatch", error.Message);
			}
		}

		[Fact]
		public void RefusedCredentialsAndServerFaultsComeBackAsErrors()
		{
			using (ClientSettings permissions = ClientSettingsTests.Open(new ClientSettingsTests.Listener(), "BASIC", "wrong"))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => permissions.AddCustomHeader("Shared Documents", "List"));
				Assert.Equal(HttpRequestClient.ProtocolError, error.GetErrorCode());
				Assert.Contains("401", error.Message);
			}
			using (ClientSettings permissions = ClientSettingsTests.Open(new ClientSettingsTests.Listener(), "BASIC", SharePointSite.Password))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => permissions.AddCustomHeader("No such list", "List"));
				Assert.Equal(SoapClientCall.ErrorSoapFault, error.GetErrorCode());
			}
		}
	}
}
