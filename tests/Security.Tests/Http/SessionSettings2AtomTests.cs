using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SessionSettings2AtomTests
	{
		private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

		/// <summary>
		/// An AtomPub collection at /feed: GET lists the entries, POST adds one (201 with the stored
		/// entry and its edit link; the Slug header is kept), PUT and DELETE on /entry/N replace and
		/// remove one.
		/// </summary>
		private sealed class AtomService : IDisposable
		{
			public readonly Dictionary<int, XElement> Entries = new Dictionary<int, XElement>();
			public readonly LoopbackHttpServer Server;
			public string Slug;
			private int next = 1;

			public AtomService()
			{
				Server = new LoopbackHttpServer(context =>
				{
					string path = context.Request.Url.AbsolutePath;
					lock (Entries)
					{
						if (path == "/feed" && context.Request.HttpMethod == "GET")
						{
							XElement feed = new XElement(Atom + "feed", new XElement(Atom + "title", "Test feed"), new XElement(Atom + "id", "urn:test:feed"), Entries.Values);
							LoopbackHttpServer.Reply(context, 200, "application/atom+xml", feed.ToString());
						}
						else if (path == "/feed" && context.Request.HttpMethod == "POST")
						{
							int id = next++;
							Slug = context.Request.Headers["Slug"];
							Entries[id] = Store(id, XElement.Parse(LoopbackHttpServer.ReadBody(context.Request)));
							context.Response.AddHeader("Location", Server.Url("/entry/" + id));
							LoopbackHttpServer.Reply(context, 201, "application/atom+xml;type=entry", Entries[id].ToString());
						}
						else if (path.StartsWith("/entry/") && Entries.ContainsKey(int.Parse(path.Substring(7))))
						{
							int id = int.Parse(path.Substring(7));
							if (context.Request.HttpMethod == "PUT")
							{
								Entries[id] = Store(id, XElement.Parse(LoopbackHttpServer.ReadBody(context.Request)));
								LoopbackHttpServer.Reply(context, 200, "application/atom+xml;type=entry", Entries[id].ToString());
							}
							else
							{
								Entries.Remove(id);
								LoopbackHttpServer.Reply(context, 200, null, "");
							}
						}
						else
						{
							LoopbackHttpServer.Reply(context, 404, "text/plain", "no entry " + path);
						}
					}
				});
			}

			private XElement Store(int id, XElement entry)
			{
				Assert.Equal(Atom + "entry", entry.Name);
				entry.Elements(Atom + "id").Remove();
				entry.Elements(Atom + "link").Remove();
				entry.Add(new XElement(Atom + "id", "urn:test:entry:" + id), new XElement(Atom + "link", new XAttribute("rel", "edit"), new XAttribute("href", Server.Url("/entry/" + id))));
				return entry;
			}

			public void Dispose()
			{
				Server.Dispose();
			}
		}

		[Fact]
		public void PublishesEditsListsAndDeletesEntries()
		{
			using (AtomService service = new AtomService())
			using (SessionSettings2 atom = new SessionSettings2())
			{
				atom.SetPartBody("First post");
				atom.SetPartFileName("Hello Atom");
				atom.SetPartType("alice");
				atom.SetKeyStoreName("first-post");
				atom.SetCoreGroup(service.Server.Url("/feed"));
				XElement stored = service.Entries[1];
				Assert.Equal("first-post", service.Slug);
				Assert.Equal("First post", stored.Element(Atom + "title").Value);
				Assert.Equal("Hello Atom", stored.Element(Atom + "content").Value);
				Assert.Equal("alice", stored.Element(Atom + "author").Element(Atom + "name").Value);
				Assert.Equal("urn:test:entry:1", atom.GetPartGroup());
				string edit = atom.GetPartZone();
				Assert.Equal(service.Server.Url("/entry/1"), edit);

				atom.SetPartBody("Edited post");
				atom.SetCoreZone(edit);
				Assert.Equal("Edited post", service.Entries[1].Element(Atom + "title").Value);

				atom.SetCoreOwner(service.Server.Url("/feed"));
				Assert.Equal("Test feed", atom.GetMimeType());
				Assert.Equal(1, atom.GetHeaderTotal());
				Assert.Equal("Edited post", atom.GetEntryTitle(0));
				Assert.Equal("Hello Atom", atom.GetHeaderNote(0));

				atom.SetCoreValue(edit);
				Assert.Empty(service.Entries);
				CryptoException missing = Assert.Throws<CryptoException>(() => atom.SetCoreValue(edit));
				Assert.Contains("404", missing.Message);
			}
		}

		[Fact]
		public void EachPostReadsItsOwnEntry()
		{
			using (AtomService service = new AtomService())
			using (SessionSettings2 atom = new SessionSettings2())
			{
				for (int id = 1; id <= 2; id++)
				{
					atom.SetPartBody("Post " + id);
					atom.SetCoreGroup(service.Server.Url("/feed"));
					Assert.Equal("urn:test:entry:" + id, atom.GetPartGroup());
					Assert.Equal(service.Server.Url("/entry/" + id), atom.GetPartZone());
				}
			}
		}

		// A loaded feed that is changed is rebuilt (GetPassword) with its namespace declarations, and
		// an entry posted after it carries them too.
		[Fact]
		public void ChangedFeedIsRebuiltWithItsNamespaces()
		{
			using (AtomService service = new AtomService())
			using (SessionSettings2 atom = new SessionSettings2())
			{
				atom.SetPassword(System.Text.Encoding.UTF8.GetBytes("<feed xmlns=\"http://www.w3.org/2005/Atom\" xmlns:x=\"urn:x\"><title>Test feed</title><entry><title>First post</title><x:tag>a</x:tag></entry></feed>"));
				atom.SetEntryTitle(0, "Edited post");
				XElement feed = XDocument.Parse(System.Text.Encoding.UTF8.GetString(atom.GetPassword())).Root;
				Assert.Equal(Atom + "feed", feed.Name);
				Assert.Equal("urn:x", feed.GetNamespaceOfPrefix("x").NamespaceName);
				Assert.Equal("Edited post", feed.Element(Atom + "entry").Element(Atom + "title").Value);
				atom.SetPartBody("Second post");
				atom.SetCoreGroup(service.Server.Url("/feed"));
				Assert.Equal("Second post", service.Entries[1].Element(Atom + "title").Value);
			}
		}

		// SetRegion sets the feed's link href; the rebuilt feed carries it as an escaped attribute.
		[Fact]
		public void LinkHrefWithAnAmpersandIsWrittenEscaped()
		{
			using (SessionSettings2 atom = new SessionSettings2())
			{
				atom.SetPassword(System.Text.Encoding.UTF8.GetBytes("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Test feed</title><entry><title>First post</title></entry></feed>"));
				atom.SetRegion("http://example.test/feed?page=2&size=10");
				atom.SetEntryTitle(0, "Edited post");
				XElement feed = XDocument.Parse(System.Text.Encoding.UTF8.GetString(atom.GetPassword())).Root;
				Assert.Equal("http://example.test/feed?page=2&size=10", feed.Element(Atom + "link").Attribute("href").Value);
			}
		}

		// A loaded title without a type attribute keeps its ampersand escaped when the feed is rebuilt.
		[Fact]
		public void UntypedTitleWithAnAmpersandIsWrittenEscaped()
		{
			using (SessionSettings2 atom = new SessionSettings2())
			{
				atom.SetPassword(System.Text.Encoding.UTF8.GetBytes("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Tom &amp; Jerry</title><entry><title>First post</title></entry></feed>"));
				atom.SetEntryTitle(0, "Edited post");
				XElement feed = XDocument.Parse(System.Text.Encoding.UTF8.GetString(atom.GetPassword())).Root;
				Assert.Equal("Tom & Jerry", feed.Element(Atom + "title").Value);
			}
		}

		// Clearing the content removes it, also where the entry has none.
		[Fact]
		public void ClearedContentIsRemoved()
		{
			using (SessionSettings2 atom = new SessionSettings2())
			{
				atom.SetPartFileName("Hello Atom");
				atom.SetPartFileName("");
				atom.SetPartFileName("");
				Assert.Equal("", atom.GetPartFileName());
			}
		}

		// A posted entry's title and untyped author name keep their ampersands.
		[Fact]
		public void PostedEntryKeepsItsAmpersands()
		{
			using (AtomService service = new AtomService())
			using (SessionSettings2 atom = new SessionSettings2())
			{
				atom.SetPartBody("Tom & Jerry");
				atom.SetPartType("Tom & Jerry");
				atom.SetCoreGroup(service.Server.Url("/feed"));
				Assert.Equal("Tom & Jerry", service.Entries[1].Element(Atom + "title").Value);
				Assert.Equal("Tom & Jerry", service.Entries[1].Element(Atom + "author").Element(Atom + "name").Value);
			}
		}
	}
}
