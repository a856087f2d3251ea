using System;
using System.Threading;
using MailKit.Net.Pop3;
using MimeKit;

namespace Security.Tests
{
	/// <summary>
	/// Reads a test user's mailbox through MailKit (the reference client) on the loopback POP3
	/// server, waiting until exim has delivered the message.
	/// </summary>
	internal static class MailboxReader
	{
		public static MimeMessage Find(string user, string subject)
		{
			for (int attempt = 0; attempt < 60; attempt++)
			{
				using (Pop3Client client = new Pop3Client())
				{
					client.Connect("127.0.0.1", 10110, MailKit.Security.SecureSocketOptions.None);
					client.Authenticate(user, user + "-pw");
					for (int i = client.Count - 1; i >= 0; i--)
					{
						MimeMessage message = client.GetMessage(i);
						if (message.Subject == subject)
							return message;
					}
				}
				Thread.Sleep(500);
			}
			throw new InvalidOperationException("No message '" + subject + "' for " + user);
		}
	}
}
