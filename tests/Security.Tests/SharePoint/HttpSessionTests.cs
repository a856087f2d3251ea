using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class HttpSessionTests
	{
		private sealed class Listener : CallbackHandler
		{
			public readonly List<string> Rows = new List<string>();
			public readonly List<string> Attachments = new List<string>();
			public override void OnError(string url) { Attachments.Add(url); }
			public override void OnRequest(int index, string id, string title, string created) { Rows.Add(id + ":" + title); }
		}

		private static HttpSession Open(Listener listener, string list)
		{
			HttpSession items = new HttpSession(listener);
			items.SetAuthScheme("BASIC");
			items.SetEngineBaseUrl(SharePointSite.Url);
			items.SetEngineLogFile(SharePointSite.User);
			items.SetReferer(SharePointSite.Password);
			// The "request body" is the list whose items are handled.
			items.SetRequestBody(list);
			return items;
		}

		/// <summary>Adds a row of one or two fields; the headers are the list item rows.</summary>
		private static void AddRow(HttpSession items, params string[] fields)
		{
			items.AddHeader();
			int row = items.GetHeaderCount() - 1;
			items.SetHeaderType(row, fields.Length / 2);
			for (int i = 0; i < fields.Length; i += 2)
			{
				items.SetHeaderFlags(row, i / 2);
				items.SetHeaderText(row, fields[i]);
				items.SetHeaderValue(row, fields[i + 1]);
			}
		}

		[Fact]
		public void CreatesReadsUpdatesAndDeletesListItems()
		{
			string list = SharePointSite.CreateList("Tasks", 100);
			Listener listener = new Listener();
			using (HttpSession items = Open(listener, list))
			{
				// Field values are sent as XML unless EscapeXML is set.
				items.EncodeEngineText("EscapeXML=true");
				AddRow(items, "Title", "Write report");
				AddRow(items, "Title", "Review <draft>");
				items.StartEngine();
				Assert.Equal(new[] { "1:Write report", "2:Review <draft>" }, listener.Rows);

				items.ClearHeaders();
				AddRow(items, "ID", "2", "Title", "Review final");
				items.ResetEngineState();

				listener.Rows.Clear();
				items.SaveEngine();
				Assert.Equal(new[] { "1:Write report", "2:Review final" }, listener.Rows);
				Assert.Equal("Review final", items.ReadEngineValue(1, "ows_Title"));

				// The field versions of item 2: the latest first.
				items.ClearHeaders();
				items.WriteEngineValue(list, "2", "Title");
				Assert.Equal("Review final", items.ReadEngineValue(0, "Title"));
				Assert.Equal("Review <draft>", items.ReadEngineValue(1, "Title"));

				items.ClearHeaders();
				AddRow(items, "ID", "1");
				items.ConnectEngine();
				listener.Rows.Clear();
				items.SaveEngine();
				Assert.Equal(new[] { "2:Review final" }, listener.Rows);
			}
		}

		[Fact]
		public void ReadsItemsPageByPage()
		{
			string list = SharePointSite.CreateList("Pages", 100);
			Listener listener = new Listener();
			using (HttpSession items = Open(listener, list))
			{
				AddRow(items, "Title", "one");
				AddRow(items, "Title", "two");
				AddRow(items, "Title", "three");
				items.StartEngine();
				listener.Rows.Clear();
				items.EncodeEngineText("RowLimit=2");
				items.SaveEngine();
				// The session state is the position of the next page; reading on from it appends.
				Assert.Equal("Paged=TRUE&p_ID=2", items.GetSessionState());
				items.SaveEngine();
				Assert.Equal("", items.GetSessionState());
				Assert.Equal(new[] { "1:one", "2:two", "3:three" }, listener.Rows);
				Assert.Equal(3, items.GetHeaderCount());
			}
		}

		[Fact]
		public async Task AddsListsAndDeletesAnAttachment()
		{
			string list = SharePointSite.CreateList("Notes", 100);
			string file = Path.Combine(Path.GetTempPath(), "w16b-" + System.Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "attached text");
			Listener listener = new Listener();
			try
			{
				using (HttpSession items = Open(listener, list))
				{
					AddRow(items, "Title", "With attachment");
					items.StartEngine();
					// SetEngineOption adds the local file as an attachment of item 1.
					items.SetEngineOption("1", file);
					items.LoadEngineFile("1");
					string url = Assert.Single(listener.Attachments);
					Assert.EndsWith("/Attachments/1/" + Path.GetFileName(file), url);
					using (HttpClient http = new HttpClient())
					{
						http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
							System.Convert.ToBase64String(Encoding.UTF8.GetBytes(SharePointSite.User + ":" + SharePointSite.Password)));
						Assert.Equal("attached text", await http.GetStringAsync(url));
					}
					items.SetEngineHeader("1", url);
					listener.Attachments.Clear();
					items.LoadEngineFile("1");
					Assert.Empty(listener.Attachments);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
