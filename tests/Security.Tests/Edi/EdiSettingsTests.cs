using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class EdiSettingsTests
	{
		internal const string Interchange = "STX=ANA:1+5000000000000:SENDER+5010000000000:RECEIVER+240101:120000+REF1'\n" +
			"MHD=1+INVOIC:9'\nCLO=5010000000001:LOC1'\nIRF=INV1+240101'\nILD=1+1+2+500'\nILD=1+2+1+250'\nTLR=750+750'\nMTR=7'\n" +
			"MHD=2+INVOIC:9'\nCLO=5010000000001:LOC1'\nIRF=INV2+240102'\nILD=1+1+4+500'\nTLR=2000+2000'\nMTR=6'\n" +
			"END=2'\n";

		/// <summary>
		/// Parses TRADACOMS text with the INVOIC schema; EdiEventSink gets validation errors as
		/// DialFullProgress and each message start as DialQuadAlt.
		/// </summary>
		internal static EdiEvents Read(string text, out string invoiceNumber)
		{
			EdiEvents events;
			using (EdiSettings reader = new EdiSettings(EdiEvents.Listen<EdiEventSink>(out events)))
			{
				// RemoveValue loads the schema, SetOwner sets the input, ClearBuffer parses it,
				// ResetValues checks that nothing was left open and SetPath selects by XPath.
				reader.RemoveValue(EdiEvents.Schema("TRADACOMS", "9_INVOIC"));
				reader.SetOwner(text);
				reader.ClearBuffer();
				reader.ResetValues();
				reader.SetPath("/IX/TX[2]/IRF");
				invoiceNumber = reader.GetSegmentValue(0);
			}
			return events;
		}

		[Fact]
		public void ReadsBothMessagesWithoutErrors()
		{
			string invoiceNumber;
			EdiEvents events = Read(Interchange, out invoiceNumber);
			Assert.Empty(events.Named("DialFullProgress"));
			Assert.Empty(events.Named("DialStatus"));
			Assert.Equal(2, events.Named("DialQuadAlt").Length);
			Assert.Equal("INV2", invoiceNumber);
		}

		[Fact]
		public void ReadsHeaderWithEscapedTerminator()
		{
			// The released "'" in the STX sender name does not end the header.
			string invoiceNumber;
			EdiEvents events = Read(Interchange.Replace(":SENDER+", ":SENDER?'S+"), out invoiceNumber);
			Assert.Empty(events.Named("DialFullProgress"));
			Assert.Equal(2, events.Named("DialQuadAlt").Length);
			Assert.Equal("INV2", invoiceNumber);
		}

		[Fact]
		public void ReportsWrongMessageSegmentCount()
		{
			string invoiceNumber;
			EdiEvents events = Read(Interchange.Replace("MTR=6'", "MTR=9'"), out invoiceNumber);
			Assert.Equal("DialFullProgress|1|MTR01 has an invalid total count number. Actual count was 6|14|MTR|000|8|7|0", Assert.Single(events.Named("DialFullProgress")));
		}
	}
}
