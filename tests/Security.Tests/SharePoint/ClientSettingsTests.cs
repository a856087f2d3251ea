using System.Collections.Generic;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ClientSettingsTests
	{
		private sealed class Listener : IDocumentWriter
		{
			public readonly List<string> Permissions = new List<string>();
			public void WriteDocumentCode(int code, string text) { }
			public void WriteDocumentEntry(string id, int mask, bool isUser, bool isGlobal, string login) { Permissions.Add(login + " " + mask + " " + isUser); }
			public void WriteDocumentBlock(byte[] data, string a, string b, string c, bool[] flags) { }
			public void WriteDocumentName(string message) { }
		}

		[Fact]
		public void ListsThePermissionsOfAList()
		{
			Listener listener = new Listener();
			using (ClientSettings permissions = new ClientSettings(listener))
			{
				permissions.SetAuthenticationSchemeName("BASIC");
				permissions.SetUserDomain(SharePointSite.Url);
				permissions.SetWorkstation(SharePointSite.User);
				permissions.SetRealm(SharePointSite.Password);
				// AddCustomHeader asks the Permissions service for the collection of a list.
				permissions.AddCustomHeader("Shared Documents", "List");
			}
			Assert.Contains("alice -1 True", listener.Permissions);
		}
	}
}
