using System.Collections.Generic;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SharePointClientTests
	{
		private sealed class Listener : IDocumentSink2
		{
			public readonly List<string> Groups = new List<string>();
			public readonly List<string> Roles = new List<string>();
			public readonly List<string> Users = new List<string>();
			public void OnCodeReceived(int code, string text) { }
			public void OnRecordUpdated(string description, string id, string name, string a, string b) { Groups.Add(name + ": " + description); }
			public void OnSessionChanged(string description, bool hidden, string id, string name, long mask, string login) { Roles.Add(name + " " + mask); }
			public void OnDataReceived(byte[] data, string name, string type, string source, bool[] accept) { }
			public void OnWarning(string message) { }
			public void OnRequestCompleted(string email, string id, bool domainGroup, bool siteAdmin, string login, string name, string notes, string sid) { Users.Add(login + " " + name + " " + email); }
		}

		private static SharePointClient Open(Listener listener)
		{
			SharePointClient directory = new SharePointClient(listener);
			directory.SetAuthenticationName("BASIC");
			directory.SetConfigName(SharePointSite.Url);
			directory.SetConfigValue(SharePointSite.User);
			directory.ApplyAuthenticationName(SharePointSite.Password);
			return directory;
		}

		[Fact]
		public void ManagesARoleAGroupAndItsUsers()
		{
			string role = SharePointSite.UniqueName("Editors role");
			string group = SharePointSite.UniqueName("Editors");
			Listener listener = new Listener();
			using (SharePointClient directory = Open(listener))
			{
				// The "HTTP entries" are role definitions, CloseSession adds them.
				directory.AddHttpEntry();
				directory.SetHttpEntryOwner(0, role);
				directory.SetHttpEntryTitle(0, "Edit items");
				directory.SetHttpEntrySize(0, 0x21);
				directory.CloseSession();

				// The entries are groups: OpenSession adds them, OpenPath gives them a role.
				directory.AddEntry();
				directory.SetEntryOwner(0, group);
				directory.SetEntryLabel(0, SharePointSite.User);
				directory.SetEntryTitle(0, SharePointSite.User);
				directory.SetEntryUrl(0, "People who edit");
				directory.OpenSession();
				directory.OpenPath(role);

				// The attributes are users: DeleteItem adds them to a group.
				directory.AddAttribute();
				directory.SetAttributeKind(0, "bob");
				directory.SetAttributeLabel(0, "Bob");
				directory.SetAttributeName(0, "bob@example.test");
				directory.DeleteItem(group);

				directory.ReadItem("UserGroup=" + group);
				directory.ResetSession();
				Assert.Equal(new[] { "alice alice ", "bob Bob bob@example.test" }, listener.Users);
				directory.UploadItem(group);
				Assert.Equal(new[] { role + " 33" }, listener.Roles);
				directory.RollbackSession();
				Assert.Contains(group + ": People who edit", listener.Groups);

				directory.RenameItem(group);
				directory.CopyItem(role);
				listener.Groups.Clear();
				directory.RollbackSession();
				Assert.DoesNotContain(listener.Groups, g => g.StartsWith(group));
			}
		}

		[Fact]
		public void AddsAUserWhoseNameHasAnApostropheAndAnAmpersand()
		{
			string group = SharePointSite.UniqueName("Owners");
			Listener listener = new Listener();
			using (SharePointClient directory = Open(listener))
			{
				directory.AddEntry();
				directory.SetEntryOwner(0, group);
				directory.SetEntryLabel(0, SharePointSite.User);
				directory.SetEntryTitle(0, SharePointSite.User);
				directory.SetEntryUrl(0, "People who own");
				directory.OpenSession();

				directory.AddAttribute();
				directory.SetAttributeKind(0, "carol");
				directory.SetAttributeLabel(0, "Carol O'Brien & Sons");
				directory.SetAttributeName(0, "carol@example.test");
				directory.DeleteItem(group);

				directory.ReadItem("UserGroup=" + group);
				directory.ResetSession();
				Assert.Contains("carol Carol O'Brien & Sons carol@example.test", listener.Users);
				directory.RenameItem(group);
			}
		}

		[Fact]
		public void ClonedRoleAndGroupEntriesChangeAlone()
		{
			PermissionMask role = new PermissionMask();
			role.SetTitle("Edit items");
			role.SetOwnerName("Editors role");
			PermissionMask copy = (PermissionMask)role.Clone();
			copy.SetTitle("Read items");
			copy.SetOwnerName("Readers role");
			Assert.Equal("Edit items", role.GetTitle());
			Assert.Equal("Editors role", role.GetOwnerName());

			RequestContext group = new RequestContext();
			group.SetListName("Editors");
			group.SetListItemId("People who edit");
			RequestContext groupCopy = (RequestContext)group.Clone();
			groupCopy.SetListName("Owners");
			groupCopy.SetListItemId("People who own");
			Assert.Equal("Editors", group.GetListName());
			Assert.Equal("People who edit", group.GetListItemId());
		}
	}
}
