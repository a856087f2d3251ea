using System;
using System.IO;
using System.Threading.Tasks;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ZipArchive2Tests
	{
		private static void Extract(string directory, string name, string password, string output)
		{
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, name));
			zip.SetPassword(password);
			zip.BeginProcessing();
			zip.SetBaseDirectory(Path.Combine(directory, output));
			zip.Test();
			zip.Dispose();
		}

		/// <summary>Method 0 is deflate, 1 PPMd and 2 bzip2; strength 0 with a password is ZipCrypto, 1 to 3 AES.</summary>
		[Theory]
		[InlineData(0, "", 0, false)]
		[InlineData(1, "", 0, false)]
		[InlineData(2, "", 0, false)]
		[InlineData(0, "secret", 0, false)]
		[InlineData(0, "secret", 3, false)]
		[InlineData(2, "secret", 1, false)]
		[InlineData(0, "", 0, true)]
		public void ZipIsTestedBy7zAndReadBack(int method, string password, int strength, bool zip64)
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, "lib.zip"));
			zip.SetCompressionMethod(method);
			zip.SetPassword(password);
			zip.SetKeyStrength(strength);
			zip.ApplyConfig("forceZip64Format=" + zip64.ToString());
			zip.ProcessPatterns(Path.Combine(directory, "big.txt") + "|" + Path.Combine(directory, "small.txt"));
			zip.ValidateEntries();
			zip.Dispose();
			// 7z asks for a password when -p has none.
			Assert.Contains("Everything is Ok", ArchiveTool.Run(directory, "7z", "t", "-p" + (password.Length > 0 ? password : "-"), "lib.zip"));
			if (method != 1 && strength == 0)
			{
				// unzip knows neither PPMd nor AES.
				Assert.Equal(text, ArchiveTool.Run(directory, "unzip", "-p", "-P", password, "lib.zip", "big.txt"));
			}
			if (zip64)
			{
				// The Zip64 end of central directory record.
				Assert.Contains("PK\u0006\u0006", File.ReadAllText(Path.Combine(directory, "lib.zip"), System.Text.Encoding.Latin1));
			}

			Extract(directory, "lib.zip", password, "out");
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "big.txt")));
			Assert.Equal("small\n", File.ReadAllText(Path.Combine(directory, "out", "small.txt")));
		}

		[Fact]
		public void EntriesAreDeletedAndAppended()
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, "lib.zip"));
			zip.ProcessPatterns(Path.Combine(directory, "big.txt") + "|" + Path.Combine(directory, "small.txt"));
			zip.ValidateEntries();
			zip.RemoveEntries("small.txt");
			Assert.Equal(1, zip.Entries().Size());
			File.WriteAllText(Path.Combine(directory, "new.txt"), "new\n");
			zip.ProcessPatterns(Path.Combine(directory, "new.txt"));
			zip.Append();
			zip.Dispose();
			Assert.Equal("big.txt\nnew.txt\n", ArchiveTool.Run(directory, "zipinfo", "-1", "lib.zip"));
			Assert.Equal(text + "new\n", ArchiveTool.Run(directory, "unzip", "-p", "lib.zip"));
		}

		[Theory]
		[InlineData("7z", "-mm=Deflate64", "")]
		[InlineData("7z", "-mm=BZip2", "")]
		[InlineData("7z", "-mm=PPMd", "")]
		[InlineData("7z", "-mem=AES256", "secret")]
		[InlineData("zip", "-P", "secret")]
		[InlineData("zip", "-fz", "")]
		public void ToolZipIsExtracted(string tool, string option, string password)
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			if (tool == "7z" && password.Length > 0)
			{
				ArchiveTool.Run(directory, "7z", "a", "-tzip", option, "-p" + password, "tool.zip", "big.txt", "small.txt");
			}
			else if (tool == "7z")
			{
				ArchiveTool.Run(directory, "7z", "a", "-tzip", option, "tool.zip", "big.txt", "small.txt");
			}
			else if (password.Length > 0)
			{
				ArchiveTool.Run(directory, "zip", option, password, "tool.zip", "big.txt", "small.txt");
			}
			else
			{
				ArchiveTool.Run(directory, "zip", option, "tool.zip", "big.txt", "small.txt");
			}
			Extract(directory, "tool.zip", password, "out");
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "big.txt")));
			Assert.Equal("small\n", File.ReadAllText(Path.Combine(directory, "out", "small.txt")));
		}

		[Fact]
		public void DirectoryEntryNamedAboveTheOutputFolderIsNotCreated()
		{
			string directory = ArchiveTool.NewDirectory();
			using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(Path.Combine(directory, "up.zip"), System.IO.Compression.ZipArchiveMode.Create))
			{
				// 16 is the DOS directory attribute.
				archive.CreateEntry("../escaped/").ExternalAttributes = 16;
			}
			Assert.Equal(112, Assert.Throws<PgpException>(() => Extract(directory, "up.zip", "", "out")).GetErrorCode());
			Assert.False(Directory.Exists(Path.Combine(directory, "escaped")));
		}

		[Fact]
		public void WrongPasswordIsReported()
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ArchiveTool.Run(directory, "zip", "-P", "secret", "zc.zip", "small.txt");
			ArchiveTool.Run(directory, "7z", "a", "-tzip", "-mem=AES256", "-psecret", "aes.zip", "small.txt");
			ZipArchive2 zip = new ZipArchive2(null, new object());
			foreach (string name in new[] { "zc.zip", "aes.zip" })
			{
				zip.SetArchiveFile(Path.Combine(directory, name));
				zip.SetPassword("wrong");
				zip.BeginProcessing();
				zip.SetBaseDirectory(Path.Combine(directory, "out"));
				Assert.Equal(105, Assert.Throws<PgpException>(() => zip.Test()).GetErrorCode());
			}
		}

		[Fact]
		public void LzmaEntryIsReportedAsUnsupported()
		{
			// The reader knows methods 0, 8, 9, 12 and 98; a ZIP LZMA entry (method 14) is refused.
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ArchiveTool.Run(directory, "7z", "a", "-tzip", "-mm=LZMA", "lzma.zip", "big.txt");
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, "lzma.zip"));
			zip.BeginProcessing();
			zip.SetBaseDirectory(Path.Combine(directory, "out"));
			Assert.Equal(199, Assert.Throws<PgpException>(() => zip.Test()).GetErrorCode());
		}

		/// <summary>Extracts the other archive on the first progress event.</summary>
		private sealed class NestedExtraction : IArchiveReader
		{
			private readonly string directory;
			private bool done;

			internal NestedExtraction(string directory)
			{
				this.directory = directory;
			}

			public void ReadSpanBlock(byte[] data, string name, long offset, int percent)
			{
				if (!done)
				{
					done = true;
					Extract(directory, "d64.zip", "", "d64");
				}
			}

			public void ReadSpanNames(int index, string[] names) { }
			public void ReadSpanList(string[] names, bool[] overwrite) { }
			public void ReadSpanEntry(string name, int code, int index, string path, bool[] skip) { }
			public void ReadSpanFlags(int index, bool[] skip) { }
			public void ReadSpanCode(int index) { }
		}

		[Fact]
		public void DeflateEntryDecodesWhileADeflate64EntryIsRead()
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			// Long runs make the deflate stream use length code 285, which Deflate64 reads
			// differently.
			string runs = text + new string('a', 200000);
			File.WriteAllText(Path.Combine(directory, "runs.txt"), runs);
			ArchiveTool.Run(directory, "zip", "runs.zip", "runs.txt");
			ArchiveTool.Run(directory, "7z", "a", "-tzip", "-mm=Deflate64", "d64.zip", "big.txt");

			ZipArchive2 zip = new ZipArchive2(new NestedExtraction(directory), new object());
			zip.SetArchiveFile(Path.Combine(directory, "runs.zip"));
			zip.BeginProcessing();
			zip.SetBaseDirectory(Path.Combine(directory, "out"));
			// Decoding with the Deflate64 tables stalls, so the extraction gets a time limit.
			Assert.True(Task.Run(() => zip.Test()).Wait(TimeSpan.FromMinutes(2)), "The deflate entry did not finish.");
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "d64", "big.txt")));
			Assert.Equal(runs, File.ReadAllText(Path.Combine(directory, "out", "runs.txt")));
		}

		[Fact]
		public void AppendingPastTheClassicEntryLimitKeepsEveryEntryListed()
		{
			string directory = ArchiveTool.NewDirectory();
			using (System.IO.Compression.ZipArchive existing = System.IO.Compression.ZipFile.Open(Path.Combine(directory, "many.zip"), System.IO.Compression.ZipArchiveMode.Create))
			{
				for (int i = 0; i < 65500; i++)
				{
					existing.CreateEntry("old" + i + ".txt", System.IO.Compression.CompressionLevel.NoCompression);
				}
			}
			string[] added = new string[100];
			for (int i = 0; i < added.Length; i++)
			{
				added[i] = Path.Combine(directory, "new" + i + ".txt");
				File.WriteAllText(added[i], "new\n");
			}
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, "many.zip"));
			zip.ProcessPatterns(string.Join("|", added));
			zip.Append();
			zip.Dispose();
			// 65600 entries do not fit the classic format's 16-bit count.
			Assert.Equal(65600, ArchiveTool.Run(directory, "zipinfo", "-1", "many.zip").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
		}

		[Fact]
		public void TimeCheckedZipCryptoIsTestedBy7zAndReadBack()
		{
			// UseFileModifiedByte checks the password against the time, so each entry ends in a
			// data descriptor.
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, "lib.zip"));
			zip.SetPassword("secret");
			zip.ApplyConfig("UseFileModifiedByte=true");
			zip.ProcessPatterns(Path.Combine(directory, "big.txt") + "|" + Path.Combine(directory, "small.txt"));
			zip.ValidateEntries();
			zip.Dispose();
			Assert.Contains("Everything is Ok", ArchiveTool.Run(directory, "7z", "t", "-psecret", "lib.zip"));
			Assert.Equal(text, ArchiveTool.Run(directory, "unzip", "-p", "-P", "secret", "lib.zip", "big.txt"));

			Extract(directory, "lib.zip", "secret", "out");
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "big.txt")));
			Assert.Equal("small\n", File.ReadAllText(Path.Combine(directory, "out", "small.txt")));
		}

		[Fact]
		public void EntryWithADataDescriptorKeepsItsDataWhenUpdated()
		{
			// zip writing into a pipe ends each entry in a data descriptor.
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ArchiveTool.Run(directory, "sh", "-c", "zip - big.txt small.txt | cat > lib.zip");
			ZipArchive2 zip = new ZipArchive2(null, new object());
			zip.SetArchiveFile(Path.Combine(directory, "lib.zip"));
			zip.BeginProcessing();
			zip.UpdateFiles("big.txt");
			zip.Dispose();
			Assert.Contains("Everything is Ok", ArchiveTool.Run(directory, "7z", "t", "lib.zip"));

			Extract(directory, "lib.zip", "", "out");
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "big.txt")));
			Assert.Equal("small\n", File.ReadAllText(Path.Combine(directory, "out", "small.txt")));
		}
	}
}
