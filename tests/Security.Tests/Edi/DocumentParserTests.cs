using System.IO;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class DocumentParserTests
	{
		internal const string Interchange =
			"ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*U*00401*000000001*0*T*>~\n" +
			"GS*IN*SENDER*RECEIVER*20240101*1200*1*X*004010~\n" +
			"ST*810*0001~\nBIG*20240101*INV1~\nIT1*1*2*EA~\nIT1*2*3*EA~\nTDS*1000~\nSE*6*0001~\n" +
			"ST*810*0002~\nBIG*20240102*INV2~\nIT1*1*7*EA~\nTDS*2000~\nSE*5*0002~\n" +
			"GE*2*1~\nIEA*1*000000001~\n";

		/// <summary>
		/// Parses X12 text with the 810 schema; ISessionEvents gets validation errors as OnDetail
		/// and each transaction start as OnWarning.
		/// </summary>
		internal static EdiEvents Read(string text)
		{
			EdiEvents events;
			using (DocumentParser parser = new DocumentParser(EdiEvents.Listen<ISessionEvents>(out events)))
			{
				// ApplyOption loads the schema, SetSchemaName sets the input text, Flush parses it
				// and Reset checks that nothing was left open.
				parser.ApplyOption(EdiEvents.Schema("X12", "004010_810"));
				parser.SetSchemaName(text);
				parser.Flush();
				parser.Reset();
			}
			return events;
		}

		[Fact]
		public void ReadsBothTransactionsWithoutErrors()
		{
			EdiEvents events = Read(Interchange);
			Assert.Empty(events.Named("OnDetail"));
			Assert.Empty(events.Named("OnSegmentStart"));
			Assert.Equal(2, events.Named("OnWarning").Length);
			Assert.StartsWith("OnWarning|ST|0002|810|", events.Named("OnWarning")[1]);
		}

		[Fact]
		public void ReportsMissingSegmentAndWrongSegmentCount()
		{
			string text = Interchange.Replace("BIG*20240102*INV2~\n", "");
			EdiEvents events = Read(text);
			Assert.Contains(events.Named("OnDetail"), c => c.StartsWith("OnDetail|30|The segment BIG with tag BIG is required, but was not found."));
			Assert.Contains("OnDetail|1|SE01 has an invalid total count number. Actual count was 4|12|SE|000|8|7|0", events.Calls);
		}

		[Fact]
		public void ReportsInvalidInterchangeDateAndControlNumber()
		{
			string text = Interchange.Replace("*240101*", "*241301*").Replace("IEA*1*000000001", "IEA*1*000000002");
			EdiEvents events = Read(text);
			Assert.Contains("OnDetail|12|ISA09 contains invalid date.|1|ISA|014|8|8|17", events.Calls);
			Assert.Contains("OnDetail|4|IEA02 has an invalid control number. Expected value was: 000000001|15|IEA|001|8|7|0", events.Calls);
		}
	}
}
