using System.Collections.Generic;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ClientFacadeTests
	{
		private sealed class Listener : MessageHandler
		{
			public readonly List<string> Views = new List<string>();
			public override void WriteConfigEntry(string id, string displayName, string type, string url, bool isDefault) { Views.Add(displayName + " " + type + " " + isDefault); }
		}

		private static ClientFacade Open(Listener listener)
		{
			ClientFacade views = new ClientFacade(listener);
			views.SetAuthenticationMethod("BASIC");
			views.SetChildPath(SharePointSite.Url);
			views.SetSecondaryUserName(SharePointSite.User);
			views.SetPassword(SharePointSite.Password);
			// The "host name" is the list whose views are managed.
			views.SetHostName("Shared Documents");
			return views;
		}

		[Fact]
		public void AddsReadsUpdatesAndDeletesAView()
		{
			string name = SharePointSite.UniqueName("View");
			Listener listener = new Listener();
			using (ClientFacade views = Open(listener))
			{
				views.SetContentType(name);
				views.SetRangeSpec("Title,Modified");
				views.SetLogLevel("Html");
				views.SetQuery("<OrderBy><FieldRef Name=\"Modified\" /></OrderBy>");
				views.Rtorlelix();
				string id = views.GetOtherHeaders();
				Assert.StartsWith("{", id);

				views.Reset();
				views.SetChildPath(SharePointSite.Url);
				views.SetSecondaryUserName(SharePointSite.User);
				views.SetPassword(SharePointSite.Password);
				views.SetHostName("Shared Documents");
				views.SetOtherHeaders(id);
				views.CompleteRequest();
				Assert.Equal(name, views.GetContentType());
				Assert.Equal("Title,Modified", views.GetRangeSpec());
				Assert.Contains("FieldRef Name=\"Modified\"", views.GetQuery());

				views.SetRangeSpec("Title");
				views.SetLogLevel("Grid");
				views.UpdateView();
				Assert.Equal("Title", views.GetRangeSpec());

				views.GetViewCollection();
				Assert.Contains(name + " GRID False", listener.Views);

				views.SwitchPort();
				listener.Views.Clear();
				views.GetViewCollection();
				Assert.DoesNotContain(listener.Views, v => v.StartsWith(name));
			}
		}
	}
}
