using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class XmppAgentTests
	{
		/// <summary>Keeps the messages and presences an XmppAgent reports, and accepts every subscription request.</summary>
		private sealed class Events : EventListenerBase
		{
			public readonly List<string> Messages = new List<string>();
			public readonly List<string> Presences = new List<string>();
			public override void OnExtendedRecord(string id, string node, string domain, string resource, int type, string subject, string thread, string body, string html, string other) { lock (Messages) Messages.Add(node + "@" + domain + ": " + body); }
			public override void OnLabeledEntry(string node, string domain, string resource, int state, string status) { lock (Presences) Presences.Add(node + "@" + domain + " " + state + " " + status); }
			public override void OnFlagList(string node, string domain, bool[] accept) { accept[0] = true; }
		}

		[Fact]
		public void LogsInAndExchangesRosterPresenceAndMessages()
		{
			Events aliceEvents = new Events(), bobEvents = new Events();
			using (XmppAgent alice = Create(aliceEvents))
			using (XmppAgent bob = Create(bobEvents))
			{
				// The wrapper's names are shuffled against XmppAgent2: SetConfigurationValue logs
				// in, SendMessage removes a roster item and SendIq adds one, Register retrieves the
				// roster, ExecuteCommand subscribes, SendNamedMessage sets the presence, SetOrigin
				// and DiscoverService send a message, Disconnect lets events be reported and
				// Connect logs out.
				alice.SetConfigurationValue("alice", "alice-pw");
				bob.SetConfigurationValue("bob", "bob-pw");
				// A roster item left by an earlier run is removed, so the subscription starts anew.
				alice.SendMessage("bob@localhost", "", "");
				alice.SendIq("bob@localhost", "Bob", "Friends");
				alice.Register();
				Pump(() => alice.GetRosterCount() > 0, alice, bob);
				Assert.Equal(1, alice.GetRosterCount());
				Assert.Equal("bob@localhost", alice.GetRosterItemName(0));
				Assert.Equal("Bob", alice.GetRosterItemNickname(0));
				Assert.Equal("Friends", alice.GetRosterItemJid(0));

				alice.ExecuteCommand("bob@localhost");
				bob.SendNamedMessage(3, "Busy with tests");
				Pump(() => Has(aliceEvents.Presences, "bob@localhost 3 Busy with tests"), alice, bob);
				Assert.True(Has(aliceEvents.Presences, "bob@localhost 3 Busy with tests"));

				alice.SetOrigin("Hello Bob over XMPP.");
				alice.DiscoverService("bob@localhost");
				Pump(() => Has(bobEvents.Messages, "alice@localhost: Hello Bob over XMPP."), alice, bob);
				Assert.True(Has(bobEvents.Messages, "alice@localhost: Hello Bob over XMPP."));
				alice.Connect();
				bob.Connect();
			}
		}

		[Fact]
		public void WrongPasswordGetsTheServerError()
		{
			using (XmppAgent agent = Create(new Events()))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => agent.SetConfigurationValue("alice", "wrong"));
				// prosody answers the SASL PLAIN attempt with <failure/>.
				Assert.Contains("SASL authentication failed.", error.Message);
			}
		}

		private static XmppAgent Create(Events events)
		{
			XmppAgent agent = new XmppAgent(events);
			// SetServerName is the host, SetLocalPort the server port, SetLanguage the XMPP domain.
			agent.SetServerName("127.0.0.1");
			agent.SetLocalPort(10222);
			agent.SetLanguage("localhost");
			return agent;
		}

		private static bool Has(List<string> list, string entry)
		{
			lock (list)
				return list.Contains(entry);
		}

		private static void Pump(Func<bool> done, params XmppAgent[] agents)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30))
				foreach (XmppAgent agent in agents)
					agent.Disconnect();
		}
	}
}
