using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class TransferClient3Tests
	{
		[Fact]
		public void AddsAListWithAFieldAndAContentTypeThenDeletesIt()
		{
			string title = SharePointSite.UniqueName("Books");
			string contentType = SharePointSite.UniqueName("Book");
			SharePointSite.ListEvents events = new SharePointSite.ListEvents();
			using (TransferClient3 lists = SharePointSite.OpenLists(events))
			{
				lists.Invoke(title, 100);
				// Entries are the fields that UpdateList (Execute2) adds.
				lists.AddEntry("Pages", "Page count");
				lists.SetEntryValue(0, "Number");
				lists.Execute2(title);
				lists.Invoke3(title);
				Assert.Contains("Number Pages Page count", events.Fields);

				string id = lists.InvokeWithResult(contentType, "0x01");
				Assert.StartsWith("0x0100", id);
				lists.Invoke(id, title);
				lists.Execute3(title);
				Assert.Contains(contentType, events.ContentTypes);

				lists.Execute10();
				Assert.Contains(title + " 100 0", events.Lists);
				lists.Invoke4(title);
				events.Lists.Clear();
				lists.Execute10();
				Assert.DoesNotContain(events.Lists, l => l.StartsWith(title));
			}
		}
	}
}
