using System.Collections.Generic;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ClientSettingsTests
	{
		internal sealed class Listener : MessageSinkBase
		{
			public readonly List<string> Permissions = new List<string>();
			public override void WriteDocumentEntry(string id, int mask, bool isUser, bool isGlobal, string login) { Permissions.Add(login + " " + mask + " " + isUser); }
		}

		internal static ClientSettings Open(Listener listener, string scheme, string password)
		{
			ClientSettings permissions = new ClientSettings(listener);
			permissions.SetAuthenticationSchemeName(scheme);
			permissions.SetUserDomain(SharePointSite.Url);
			permissions.SetWorkstation(SharePointSite.User);
			permissions.SetRealm(password);
			return permissions;
		}

		[Fact]
		public void ListsThePermissionsOfAList()
		{
			Listener listener = new Listener();
			using (ClientSettings permissions = Open(listener, "BASIC", SharePointSite.Password))
			{
				// AddCustomHeader asks the Permissions service for the collection of a list.
				permissions.AddCustomHeader("Shared Documents", "List");
			}
			Assert.Contains("alice -1 True", listener.Permissions);
		}
	}
}
