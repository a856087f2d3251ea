using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class TarStreamTests
	{
		[Fact]
		public void UnixCompressFileIsReadByCompressAndBack()
		{
			// TarStream is a .Z compressor: SetHashAlgorithm names the plain file.
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			File.WriteAllText(Path.Combine(directory, "plain.txt"), text);
			TarStream compressor = new TarStream(null, new object());
			compressor.SetArchiveFile(Path.Combine(directory, "plain.txt.Z"));
			compressor.SetHashAlgorithm(Path.Combine(directory, "plain.txt"));
			compressor.StartTimeoutClock();
			Assert.Equal(text, ArchiveTool.Run(directory, "compress", "-dc", "plain.txt.Z"));

			File.WriteAllText(Path.Combine(directory, "tool.txt"), text);
			ArchiveTool.Run(directory, "compress", "tool.txt");
			TarStream expander = new TarStream(null, new object());
			expander.SetArchiveFile(Path.Combine(directory, "tool.txt.Z"));
			expander.SetHashAlgorithm(Path.Combine(directory, "tool.out"));
			expander.GetRecordFile();
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "tool.out")));
		}
	}

	public class ArchiveStreamWriterTests
	{
		[Fact]
		public void Bzip2FileIsReadByBzip2AndBack()
		{
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			File.WriteAllText(Path.Combine(directory, "plain.txt"), text);
			ArchiveStreamWriter compressor = new ArchiveStreamWriter(null, new object());
			compressor.SetArchiveFile(Path.Combine(directory, "plain.txt.bz2"));
			compressor.SetThreadCulture(Path.Combine(directory, "plain.txt"));
			compressor.IsPlatformSecurityEnabled();
			Assert.Equal(text, ArchiveTool.Run(directory, "bzip2", "-dc", "plain.txt.bz2"));

			File.WriteAllText(Path.Combine(directory, "tool.txt"), text);
			ArchiveTool.Run(directory, "bzip2", "tool.txt");
			ArchiveStreamWriter expander = new ArchiveStreamWriter(null, new object());
			expander.SetArchiveFile(Path.Combine(directory, "tool.txt.bz2"));
			expander.SetDirectory(Path.Combine(directory, "out"));
			expander.ThrowUnspecifiedError();
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "tool.txt")));
		}
	}

	public class CompressionFilterTests
	{
		private static Stream DotNetDecoder(int format, Stream input)
		{
			return format == 0 ? new DeflateStream(input, CompressionMode.Decompress) : format == 1 ? new ZLibStream(input, CompressionMode.Decompress) : new GZipStream(input, CompressionMode.Decompress);
		}

		private static Stream DotNetEncoder(int format, Stream output)
		{
			return format == 0 ? new DeflateStream(output, CompressionLevel.Optimal) : format == 1 ? new ZLibStream(output, CompressionLevel.Optimal) : new GZipStream(output, CompressionLevel.Optimal);
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		public void RawZlibAndGzipAreReadByDotNetAndBack(int format)
		{
			byte[] text = Encoding.ASCII.GetBytes(ArchiveTool.Sample());
			CompressionFilter compressor = new CompressionFilter(null, new object());
			compressor.Format(format);
			compressor.SetPendingInput(text);
			compressor.GetDelay();
			MemoryStream plain = new MemoryStream();
			using (Stream decoder = DotNetDecoder(format, new MemoryStream(compressor.GetActiveThread())))
			{
				decoder.CopyTo(plain);
			}
			Assert.Equal(text, plain.ToArray());

			MemoryStream packed = new MemoryStream();
			using (Stream encoder = DotNetEncoder(format, packed))
			{
				encoder.Write(text);
			}
			CompressionFilter expander = new CompressionFilter(null, new object());
			expander.Format(format);
			expander.SetPendingInput(packed.ToArray());
			expander.ProcessPending();
			Assert.Equal(text, expander.GetActiveThread());
		}

		[Fact]
		public void ResetFilterReadsTheHeaderOfTheNextStream()
		{
			byte[] text = Encoding.ASCII.GetBytes("first stream, then the same once more after a reset");
			MemoryStream packed = new MemoryStream();
			using (Stream encoder = DotNetEncoder(2, packed))
			{
				encoder.Write(text);
			}
			CompressionFilter expander = new CompressionFilter(null, new object());
			for (int pass = 0; pass < 2; pass++)
			{
				// IsLegacyPlatformSecurity is the reset; it sets the format back to raw.
				expander.IsLegacyPlatformSecurity();
				expander.Format(2);
				expander.SetPendingInput(packed.ToArray());
				expander.ProcessPending();
				Assert.Equal(text, expander.GetActiveThread());
			}
		}
	}
}
