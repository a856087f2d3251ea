using System.Collections.Generic;
using System.IO;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class EdiInterchangeTests
	{
		/// <summary>
		/// Two VDA 4905 delivery schedules: records of 128 characters, each a message from its
		/// 511 header to its 519 trailer.
		/// </summary>
		internal static readonly string Schedules = Record("51101CUST00001SUPP000010000100002240101") + Record("51201P01000000001240115MATERIAL-A") +
			Record("51201P01000000002240122MATERIAL-B") + Record("5190100000010000002") +
			Record("51101CUST00001SUPP000010000200003240201") + Record("51201P01000000003240215MATERIAL-C") + Record("5190100000010000001");

		static string Record(string text)
		{
			return text.PadRight(128) + "\r\n";
		}

		/// <summary>
		/// EdiInterchange hands its events only to an EdiEventHandlerBase: validation errors as
		/// DialFullProgress, each message start as DialQuadAlt.
		/// </summary>
		class Events : EdiEventHandlerBase
		{
			public List<string> Errors = new List<string>();
			public List<string> Messages = new List<string>();

			public override void DialFullProgress(int code, string message, int position, string tag, string context, string level, string detail, int element)
			{
				Errors.Add(code + "|" + message + "|" + position + "|" + tag);
			}

			public override void DialQuadAlt(string tag, string controlNumber, string type, string text)
			{
				Messages.Add(tag + "|" + controlNumber + "|" + type);
			}
		}

		internal static List<string> Read(string text, out List<string> messages, out string material)
		{
			Events events = new Events();
			using (EdiInterchange reader = new EdiInterchange(events))
			{
				// LoadText loads the schema and Write sets the input stream (fixed-width records
				// are read from a stream), Validate parses it and Reset checks that nothing was
				// left open. SetHeaderValue selects by XPath.
				reader.LoadText(EdiEvents.Schema("VDA", "01_511"));
				reader.Write(new MemoryStream(Encoding.ASCII.GetBytes(text)));
				reader.Validate();
				reader.Reset();
				reader.SetHeaderValue("/IX/TX[1]/512[2]");
				material = reader.GetSegmentData(4).Trim();
			}
			messages = events.Messages;
			return events.Errors;
		}

		[Fact]
		public void ReadsBothSchedulesWithoutErrors()
		{
			List<string> messages;
			string material;
			Assert.Empty(Read(Schedules, out messages, out material));
			Assert.Equal(new[] { "TXS|00002|511", "TXS|00003|511" }, messages);
			Assert.Equal("MATERIAL-B", material);
		}

		[Fact]
		public void ReportsScheduleWithoutItems()
		{
			List<string> messages;
			string material;
			string text = Schedules.Replace(Record("51201P01000000003240215MATERIAL-C"), "");
			Assert.Equal("30|The segment 512 with tag 512 is required, but was not found.(Error processing segment: 519)|10|519", Assert.Single(Read(text, out messages, out material)));
		}
	}
}
