using System;
using System.Collections.Generic;
using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class RssFeedTests
	{
		private const string Feed = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>Loopback news</title>"
			+ "<link>http://127.0.0.1/</link><description>Test feed</description><language>en</language>"
			+ "<item><title>First item</title><link>http://127.0.0.1/1</link><description>One</description><category domain=\"test\">a</category></item>"
			+ "<item><title>Second item</title><link>http://127.0.0.1/2</link><description>Two</description></item>"
			+ "</channel></rss>";

		/// <summary>The OPML head entries and outlines the feed reports.</summary>
		private sealed class Outlines : IRecordRelay
		{
			public readonly List<string> Head = new List<string>();
			public readonly List<string[]> Items = new List<string[]>();
			public void OnPairReceived(string name, string value) { Head.Add(name + "=" + value); }
			public void OnFullRecordReceived(int depth, string text, string type, string title, string url, string xmlUrl, string htmlUrl, string created, string description, string other)
			{
				Items.Add(new[] { depth.ToString(), text, type, xmlUrl, other });
			}
			public void OnStatusChanged(int code, string status) { }
			public void OnProgress(string name, int percent, string message) { }
			public void OnDataReceived(int code, string data) { }
			public void OnNameValueReceived(string name, string value) { }
			public void OnFlagsReceived(string name, bool[] flags) { }
			public void OnDetailedReceived(string name, string value, string type, string source, string target, bool flag) { }
			public void OnNamedNumberReceived(string name, int value, string text) { }
			public void OnTripleReceived(int code, string name, string value) { }
			public void OnNumberReceived(int value) { }
			public void OnLargeDataReceived(int index, long position, int length, byte[] data) { }
			public void OnCodeReceived(int code) { }
			public void OnMessageReceived(int code, string message) { }
			public void ForwardMessage(string message) { }
			public void ForwardBlob(byte[] data, string name, string type, string source, bool[] accept) { }
		}

		[Fact]
		public void ReadsTheFeedAnOpmlFileLists()
		{
			using (LoopbackHttpServer server = new LoopbackHttpServer(context => LoopbackHttpServer.Reply(context, 200, "application/rss+xml", Feed)))
			{
				string opml = Path.GetTempFileName();
				File.WriteAllText(opml, "<?xml version=\"1.0\"?><opml version=\"2.0\"><head><title>Subscriptions</title></head><body>"
					+ "<outline text=\"News\"><outline text=\"Loopback\" type=\"rss\" xmlUrl=\"" + server.Url("/news.xml") + "\" rank=\"1\"/></outline>"
					+ "</body></opml>");
				Outlines outlines = new Outlines();
				using (RssFeed rss = new RssFeed(outlines, outlines))
				{
					rss.WriteSetting(opml);
					Assert.Equal(new[] { "title=Subscriptions" }, outlines.Head);
					Assert.Equal(new[] { "0", "News", "", "", "" }, outlines.Items[0]);
					Assert.Equal(new[] { "1", "Loopback", "rss", server.Url("/news.xml"), "rank" }, outlines.Items[1]);

					rss.ParseLong(outlines.Items[1][3]);
					Assert.Equal("Loopback news", rss.GetField("title"));
					Assert.Equal(2, rss.IsReady());
					Assert.Equal("Second item", rss.GetField("item[2]/title"));
					Assert.Equal("test", rss.GetField("item[1]/category@domain"));
				}
			}
		}

		[Fact]
		public void RendersAnEditedFeedAsWellFormedXml()
		{
			Outlines outlines = new Outlines();
			using (RssFeed rss = new RssFeed(outlines, outlines))
			{
				// ApplyConfig parses the feed, SetField edits it and GetPostDataAfterNegotiate renders it again.
				rss.ApplyConfig(Feed);
				rss.SetField("title", "Edited news");
				System.Xml.XmlDocument rendered = new System.Xml.XmlDocument();
				rendered.LoadXml(rss.GetPostDataAfterNegotiate());
				Assert.Equal("rss", rendered.DocumentElement.Name);
				Assert.Equal("Edited news", rendered.SelectSingleNode("/rss/channel/title").InnerText);
				Assert.Equal(2, rendered.SelectNodes("/rss/channel/item").Count);

				// An edited item is written with its new value.
				rss.SetField("item[2]/title", "Edited item");
				rendered.LoadXml(rss.GetPostDataAfterNegotiate());
				Assert.Equal("Edited item", rendered.SelectSingleNode("/rss/channel/item[2]/title").InnerText);

				// The feed's namespace declarations are written back as xmlns attributes of the root.
				rss.ApplyConfig(Feed.Replace("<rss version=\"2.0\">", "<rss version=\"2.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">"));
				rss.SetField("title", "Edited news");
				rendered.LoadXml(rss.GetPostDataAfterNegotiate());
				Assert.Equal("http://purl.org/dc/elements/1.1/", rendered.DocumentElement.GetAttribute("xmlns:dc"));
			}
		}

		[Fact]
		public void RefusesAtomFeedsAndFilesThatAreNotOpml()
		{
			using (LoopbackHttpServer server = new LoopbackHttpServer(context => LoopbackHttpServer.Reply(context, 200, "application/atom+xml", "<feed xmlns=\"http://www.w3.org/2005/Atom\"/>")))
			{
				string notOpml = Path.GetTempFileName();
				File.WriteAllText(notOpml, Feed);
				Outlines outlines = new Outlines();
				using (RssFeed rss = new RssFeed(outlines, outlines))
				{
					Assert.Equal(RssFeed.ErrorFormat, Assert.Throws<PgpException>(() => rss.ParseLong(server.Url("/atom.xml"))).GetErrorCode());
					Assert.Equal(OpmlReader.ErrMissingRoot, Assert.Throws<PgpException>(() => rss.WriteSetting(notOpml)).GetErrorCode());
					Assert.Empty(outlines.Items);
				}
			}
		}
	}
}
