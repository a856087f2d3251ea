using System.IO;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class EdiParser2Tests
	{
		internal const string Messages = "MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120000||ADT^A01|MSG00001|P|2.5\r" +
			"EVN|A01|20240101120000\rPID|1||12345^^^HOSP^MR||DOE^JOHN||19800101|M\rPV1|1|I|WARD^101^1\r" +
			"MSH|^~\\&|SENDAPP|SENDFAC|RECVAPP|RECVFAC|20240101120500||ADT^A01|MSG00002|P|2.5\r" +
			"EVN|A01|20240101120500\rPID|1||67890^^^HOSP^MR||ROE^JANE||19900202|F\rPV1|1|O\r";

		/// <summary>
		/// Parses HL7 text with the ADT_A01 schema; IDispatchSender gets validation errors as
		/// OnInterchangeHeader and each message start as OnError.
		/// </summary>
		internal static EdiEvents Read(string text, out string controlId)
		{
			EdiEvents events;
			using (EdiParser2 parser = new EdiParser2(EdiEvents.Listen<IDispatchSender>(out events)))
			{
				// RemoveAttribute loads the schema and WriteTo sets the input stream; MoveNext
				// parses it to its end, which closes the last message, and SkipToEnd checks that
				// nothing was left open. SetDocumentTitle selects by XPath.
				parser.RemoveAttribute(EdiEvents.Schema("HL7", "2.5_ADT_A01"));
				parser.WriteTo(new MemoryStream(Encoding.ASCII.GetBytes(text)));
				parser.MoveNext();
				parser.SkipToEnd();
				parser.SetDocumentTitle("/IX/TX[2]");
				controlId = parser.GetSegmentValue(9);
			}
			return events;
		}

		[Fact]
		public void ReadsBothMessagesWithoutErrors()
		{
			string controlId;
			EdiEvents events = Read(Messages, out controlId);
			Assert.Empty(events.Named("OnInterchangeHeader"));
			Assert.Empty(events.Named("OnNumber"));
			Assert.Equal(2, events.Named("OnError").Length);
			Assert.StartsWith("OnError|MSH|MSG00002|ADT_A01|", events.Named("OnError")[1]);
			Assert.Equal("MSG00002", controlId);
		}

		[Fact]
		public void ReportsMissingRequiredField()
		{
			string controlId;
			EdiEvents events = Read(Messages.Replace("PV1|1|O\r", "PV1|1\r"), out controlId);
			Assert.Contains("OnInterchangeHeader|10|Data Element PV1.2 is required, but it's missing.|10|PV1|000|8|1|2", events.Calls);
		}
	}
}
