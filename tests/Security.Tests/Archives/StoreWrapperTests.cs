using System.IO;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class StoreWrapperTests
	{
		[Fact]
		public void Bzip2FileIsReadByBzip2AndBzip2OutputIsExtracted()
		{
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			using (StoreWrapper store = new StoreWrapper())
			{
				// WriteString names the archive, WriteBytes gives the data; Drain compresses.
				store.WriteString(Path.Combine(directory, "plain.txt.bz2"));
				store.WriteBytes(Encoding.ASCII.GetBytes(text));
				store.Drain();
			}
			Assert.Equal(text, ArchiveTool.Run(directory, "bzip2", "-dc", "plain.txt.bz2"));

			File.WriteAllText(Path.Combine(directory, "tool.txt"), text);
			ArchiveTool.Run(directory, "bzip2", "tool.txt");
			using (StoreWrapper store = new StoreWrapper())
			{
				// SendText names the output directory; Advance extracts every stream.
				store.WriteString(Path.Combine(directory, "tool.txt.bz2"));
				store.SendText(Path.Combine(directory, "out"));
				store.Advance();
			}
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "tool.txt")));
		}

		[Fact]
		public void NonBzip2InputIsReportedAsInvalidHeader()
		{
			string directory = ArchiveTool.NewDirectory();
			File.WriteAllText(Path.Combine(directory, "plain.bz2"), "not bzip2 data");
			using (StoreWrapper store = new StoreWrapper())
			{
				store.WriteString(Path.Combine(directory, "plain.bz2"));
				store.SendText(Path.Combine(directory, "out"));
				CryptoException error = Assert.Throws<CryptoException>(() => store.Advance());
				Assert.Equal(104, error.ErrorCode);
			}
		}
	}
}
