using System;
using System.IO;
using System.Linq;
using Ixvazo;
using MimeKit;
using Xunit;

namespace Security.Tests
{
	public class HtmlMessageTests
	{
		[Fact]
		public void SendsHtmlWithPlainTextAndEmbeddedImage()
		{
			string subject = "html plain " + Guid.NewGuid();
			string folder = Path.Combine(Path.GetTempPath(), "htmlmessage-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };
			File.WriteAllBytes(Path.Combine(folder, "logo.png"), image);
			try
			{
				HtmlMessage message = new HtmlMessage(null, new object());
				message.SetRemoteHost("127.0.0.1");
				message.SetRemotePort(10025);
				message.SetSender("bob@localhost");
				message.SetToAddresses("alice@localhost");
				message.SetSubject(subject);
				// Parsed HTML (stream mode) gives the plain-text alternative and embeds the image.
				message.SetHtmlStreamMode(true);
				message.SetCurrentDirectory(folder);
				message.SetServerCaKey("<html><body><p>Hello <b>Alice</b>.</p><img src=\"logo.png\"></body></html>");
				message.Send();
			}
			finally
			{
				Directory.Delete(folder, true);
			}
			MimeMessage received = MailboxReader.Find("alice", subject);
			MultipartRelated related = Assert.IsType<MultipartRelated>(received.Body);
			MultipartAlternative alternative = Assert.IsType<MultipartAlternative>(related[0]);
			Assert.Equal("Hello Alice.", alternative.TextBody.Trim());
			MimeKit.MimePart picture = related.OfType<MimeKit.MimePart>().Single(part => part.ContentType.MimeType == "image/png");
			Assert.Contains("cid:" + picture.ContentId, alternative.HtmlBody);
			using (MemoryStream content = new MemoryStream())
			{
				picture.Content.DecodeTo(content);
				Assert.Equal(image, content.ToArray());
			}
		}

		[Fact]
		public void DataUrlImageAndDottedStylesheetKeepTheirContentTypes()
		{
			string subject = "html parts " + Guid.NewGuid();
			string folder = Path.Combine(Path.GetTempPath(), "htmlmessage-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "site.min.css"), "p { color: red; }");
			byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 5, 6, 7, 8 };
			try
			{
				HtmlMessage message = new HtmlMessage(null, new object());
				message.SetRemoteHost("127.0.0.1");
				message.SetRemotePort(10025);
				message.SetSender("bob@localhost");
				message.SetToAddresses("alice@localhost");
				message.SetSubject(subject);
				message.SetHtmlStreamMode(true);
				((SecurityProvider)message).ApplyConfig("ConvertImgData2CID=true");
				message.SetCurrentDirectory(folder);
				message.SetServerCaKey("<html><head><link rel=\"stylesheet\" href=\"site.min.css\"></head><body><p>Hi.</p><img src=\"data:image/png;base64," + Convert.ToBase64String(image) + "\"></body></html>");
				message.Send();
			}
			finally
			{
				Directory.Delete(folder, true);
			}
			MimeMessage received = MailboxReader.Find("alice", subject);
			string[] types = received.BodyParts.OfType<MimeKit.MimePart>().Where(part => part.ContentId != null).Select(part => part.ContentType.MimeType).OrderBy(type => type).ToArray();
			Assert.Equal(new[] { "image/png", "text/css" }, types);
		}
	}
}
