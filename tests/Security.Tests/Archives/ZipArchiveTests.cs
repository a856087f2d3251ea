using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>ZipArchive (ZipArchive.cs) is the 7z archive.</summary>
	public class ZipArchiveTests
	{
		private static ZipArchive Open(string directory, string name, string password)
		{
			// SetComment holds the archive password.
			ZipArchive archive = new ZipArchive(null, new object());
			archive.SetArchiveFile(Path.Combine(directory, name));
			archive.SetComment(password);
			return archive;
		}

		private static void AssertExtracted(string directory, string name, string password, string text)
		{
			ZipArchive archive = Open(directory, name, password);
			archive.BeginProcessing();
			Assert.Equal(2, archive.Entries().Size());
			archive.SetBaseDirectory(Path.Combine(directory, "out-" + name));
			archive.Test();
			archive.Dispose();
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out-" + name, "big.txt")));
			Assert.Equal("small\n", File.ReadAllText(Path.Combine(directory, "out-" + name, "small.txt")));
		}

		/// <summary>The method index is 0 LZMA, 1 BZip2, 3 copy, 4 Deflate and 5 LZMA2.</summary>
		[Theory]
		[InlineData(0, "")]
		[InlineData(1, "")]
		[InlineData(3, "")]
		[InlineData(4, "")]
		[InlineData(5, "")]
		[InlineData(0, "secret")]
		public void SevenZipIsTestedBy7zAndReadBack(int method, string password)
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ZipArchive archive = Open(directory, "lib.7z", password);
			archive.SetArchiveCompressionLevel(method);
			archive.ApplyConfig("EnableHeaderEncryption=" + (password.Length > 0).ToString());
			archive.ProcessPatterns(Path.Combine(directory, "big.txt") + "|" + Path.Combine(directory, "small.txt"));
			archive.ValidateEntries();
			archive.Dispose();
			// 7z asks for a password when -p has none.
			Assert.Contains("Everything is Ok", ArchiveTool.Run(directory, "7z", "t", "-p" + (password.Length > 0 ? password : "-"), "lib.7z"));
			AssertExtracted(directory, "lib.7z", password, text);
		}

		[Fact]
		public void EntriesAreDeletedAndAppended()
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ZipArchive archive = Open(directory, "lib.7z", "");
			archive.ProcessPatterns(Path.Combine(directory, "big.txt") + "|" + Path.Combine(directory, "small.txt"));
			archive.ValidateEntries();
			// Remove deletes the matching entries and Save appends the listed files.
			archive.Remove("small.txt");
			archive.Entries().Clear();
			File.WriteAllText(Path.Combine(directory, "new.txt"), "new\n");
			archive.ProcessPatterns(Path.Combine(directory, "new.txt"));
			archive.Save();
			archive.Dispose();
			string listing = ArchiveTool.Run(directory, "7z", "l", "-slt", "lib.7z");
			Assert.Contains("Path = big.txt", listing);
			Assert.Contains("Path = new.txt", listing);
			Assert.DoesNotContain("Path = small.txt", listing);
			Assert.Equal(text + "new\n", ArchiveTool.Run(directory, "7z", "x", "-so", "lib.7z"));
		}

		[Theory]
		[InlineData("-m0=LZMA2")]
		[InlineData("-m0=LZMA")]
		[InlineData("-m0=BZip2")]
		[InlineData("-m0=Deflate")]
		[InlineData("-mhe=on")]
		public void ToolSevenZipIsExtracted(string method)
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			string password = method == "-mhe=on" ? "secret" : "";
			if (password.Length > 0)
			{
				ArchiveTool.Run(directory, "7z", "a", method, "-p" + password, "tool.7z", "big.txt", "small.txt");
			}
			else
			{
				ArchiveTool.Run(directory, "7z", "a", method, "tool.7z", "big.txt", "small.txt");
			}
			AssertExtracted(directory, "tool.7z", password, text);
		}

		[Fact]
		public void WrongPasswordIsReported()
		{
			string directory = ArchiveTool.BigAndSmallFiles(out string text);
			ArchiveTool.Run(directory, "7z", "a", "-psecret", "tool.7z", "small.txt", "big.txt");
			ZipArchive archive = Open(directory, "tool.7z", "wrong");
			archive.BeginProcessing();
			archive.SetBaseDirectory(Path.Combine(directory, "out"));
			Assert.Equal(105, Assert.Throws<PgpException>(() => archive.Test()).GetErrorCode());
		}

	}
}
