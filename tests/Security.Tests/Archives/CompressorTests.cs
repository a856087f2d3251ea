using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class CompressorTests
	{
		[Fact]
		public void GzipFileIsReadByGzipAndGzipOutputIsExtracted()
		{
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			File.WriteAllText(Path.Combine(directory, "plain.txt"), text);
			using (Compressor compressor = new Compressor())
			{
				// SetPrefix names the archive, SetComment the file; Initialize compresses and
				// Finish appends a second member.
				compressor.SetPrefix(Path.Combine(directory, "plain.txt.gz"));
				compressor.SetComment(Path.Combine(directory, "plain.txt"));
				compressor.Initialize();
				compressor.Finish();
			}
			Assert.Equal(text + text, ArchiveTool.Run(directory, "gzip", "-dc", "plain.txt.gz"));

			File.WriteAllText(Path.Combine(directory, "tool.txt"), text);
			ArchiveTool.Run(directory, "gzip", "-9", "tool.txt");
			using (Compressor compressor = new Compressor())
			{
				// SetTrailer names the output directory; Start extracts every member under the name
				// stored in its header.
				compressor.SetPrefix(Path.Combine(directory, "tool.txt.gz"));
				compressor.SetTrailer(Path.Combine(directory, "out"));
				compressor.Start();
			}
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "tool.txt")));
		}

		[Fact]
		public void UnixCompressFileIsReadByCompressAndCompressOutputIsExtracted()
		{
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			File.WriteAllText(Path.Combine(directory, "plain.txt"), text);
			using (Compressor compressor = new Compressor())
			{
				compressor.SetMode("LZCCOMPRESS");
				compressor.SetPrefix(Path.Combine(directory, "plain.txt.Z"));
				compressor.SetComment(Path.Combine(directory, "plain.txt"));
				compressor.Initialize();
			}
			Assert.Equal(text, ArchiveTool.Run(directory, "compress", "-dc", "plain.txt.Z"));

			File.WriteAllText(Path.Combine(directory, "tool.txt"), text);
			ArchiveTool.Run(directory, "compress", "tool.txt");
			Directory.CreateDirectory(Path.Combine(directory, "out"));
			using (Compressor compressor = new Compressor())
			{
				compressor.SetModeCode(Compressor.LzCompress);
				compressor.SetPrefix(Path.Combine(directory, "tool.txt.Z"));
				compressor.SetTrailer(Path.Combine(directory, "out"));
				compressor.Start();
			}
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "tool.txt")));
		}

		[Fact]
		public void DamagedGzipAndUnixCompressAppendAreReportedAsErrors()
		{
			string directory = ArchiveTool.NewDirectory();
			File.WriteAllText(Path.Combine(directory, "plain.txt"), ArchiveTool.Sample());
			ArchiveTool.Run(directory, "gzip", "-k", "plain.txt");
			byte[] archive = File.ReadAllBytes(Path.Combine(directory, "plain.txt.gz"));
			// The CRC-32 is the first word of the 8-byte trailer.
			archive[archive.Length - 8] ^= 1;
			File.WriteAllBytes(Path.Combine(directory, "plain.txt.gz"), archive);
			using (Compressor compressor = new Compressor())
			{
				compressor.SetPrefix(Path.Combine(directory, "plain.txt.gz"));
				compressor.SetTrailer(Path.Combine(directory, "out"));
				CryptoException error = Assert.Throws<CryptoException>(() => compressor.Start());
				Assert.Equal("The CRC-32 checksum is incorrect.", error.Message);

				compressor.SetMode("LZCCOMPRESS");
				compressor.SetComment(Path.Combine(directory, "plain.txt"));
				Assert.Throws<CryptoException>(() => compressor.Finish());
			}
		}

		[Fact]
		public void GzipFileIsExtractedAgainByASecondStart()
		{
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			File.WriteAllText(Path.Combine(directory, "tool.txt"), text);
			ArchiveTool.Run(directory, "gzip", "tool.txt");
			using (Compressor compressor = new Compressor())
			{
				compressor.SetPrefix(Path.Combine(directory, "tool.txt.gz"));
				compressor.SetTrailer(Path.Combine(directory, "first"));
				compressor.Start();
				compressor.SetTrailer(Path.Combine(directory, "second"));
				compressor.Start();
			}
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "first", "tool.txt")));
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "second", "tool.txt")));
		}
	}
}
