using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ItemSetTests
	{
		private static string MakeFiles(string text)
		{
			string directory = ArchiveTool.NewDirectory();
			Directory.CreateDirectory(Path.Combine(directory, "src"));
			File.WriteAllText(Path.Combine(directory, "src", "one.txt"), "one\n");
			File.WriteAllText(Path.Combine(directory, "src", "two.txt"), text);
			return directory;
		}

		[Fact]
		public void TarIsCreatedListedExtractedAndEntriesRenamedAndDeleted()
		{
			string text = ArchiveTool.Sample();
			string directory = MakeFiles(text);
			using (ItemSet tar = new ItemSet())
			{
				// SetText names the archive; Rename adds files, SetItemText renames an entry and
				// Finish writes the archive.
				tar.SetText(Path.Combine(directory, "a.tar"));
				tar.Rename(Path.Combine(directory, "src", "one.txt") + "|" + Path.Combine(directory, "src", "two.txt"));
				tar.SetItemText(1, "docs/second.txt");
				tar.Finish();
			}
			Assert.Equal("one.txt\ndocs/second.txt\n", ArchiveTool.Run(directory, "tar", "tf", "a.tar"));

			using (ItemSet tar = new ItemSet())
			{
				// Rewind lists, SetValue names the output directory and Attach extracts the
				// entries that match.
				tar.SetText(Path.Combine(directory, "a.tar"));
				tar.Rewind();
				Assert.Equal(2, tar.GetItemCount());
				Assert.Equal("docs/second.txt", tar.GetItemText(1));
				Assert.Equal(text.Length, tar.GetItemLength(1));
				tar.SetValue(Path.Combine(directory, "out"));
				tar.Attach("docs/*");
				Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "docs", "second.txt")));
				Assert.False(File.Exists(Path.Combine(directory, "out", "one.txt")));

				// Register deletes the matching entries from the archive.
				tar.Register("one.txt");
				Assert.Equal(1, tar.GetItemCount());
				// Associate appends a file under the given entry name.
				tar.Associate(Path.Combine(directory, "src", "one.txt"), "again/one.txt");
			}
			Assert.Equal("docs/second.txt\nagain/one.txt\n", ArchiveTool.Run(directory, "tar", "tf", "a.tar"));
		}

		[Fact]
		public void DirectoryEntryNamedAboveTheOutputFolderIsNotCreated()
		{
			string directory = ArchiveTool.NewDirectory();
			using (FileStream stream = File.Create(Path.Combine(directory, "a.tar")))
			using (System.Formats.Tar.TarWriter writer = new System.Formats.Tar.TarWriter(stream))
			{
				writer.WriteEntry(new System.Formats.Tar.UstarTarEntry(System.Formats.Tar.TarEntryType.Directory, "../escaped/"));
			}
			using (ItemSet tar = new ItemSet())
			{
				tar.SetText(Path.Combine(directory, "a.tar"));
				tar.Rewind();
				tar.SetValue(Path.Combine(directory, "out"));
				Assert.Equal(112, Assert.Throws<CryptoException>(() => tar.Attach("*")).GetErrorCode());
			}
			Assert.False(Directory.Exists(Path.Combine(directory, "escaped")));
		}

		[Fact]
		public void FileNamedTwiceInOneListIsAddedOnce()
		{
			string directory = MakeFiles("two\n");
			using (ItemSet tar = new ItemSet())
			{
				tar.SetText(Path.Combine(directory, "a.tar"));
				tar.Rename(Path.Combine(directory, "src", "one.txt") + "|" + Path.Combine(directory, "src", "one.txt"));
				Assert.Equal(1, tar.GetItemCount());
			}
		}

		[Fact]
		public void ArchiveIsWrittenIntoAFolderThatDoesNotExistYet()
		{
			string directory = MakeFiles("two\n");
			using (ItemSet tar = new ItemSet())
			{
				tar.SetText(Path.Combine(directory, "new", "a.tar"));
				tar.Rename(Path.Combine(directory, "src", "one.txt"));
				tar.Finish();
			}
			Assert.Equal("one.txt\n", ArchiveTool.Run(Path.Combine(directory, "new"), "tar", "tf", "a.tar"));
		}

		[Theory]
		[InlineData("a.tar.gz", "z")]
		[InlineData("a.tar.bz2", "j")]
		public void CompressedTarIsReadByTarAndTarOutputIsExtracted(string name, string tarFlag)
		{
			string text = ArchiveTool.Sample();
			string directory = MakeFiles(text);
			using (ItemSet tar = new ItemSet())
			{
				tar.SetText(Path.Combine(directory, name));
				Compression(tar, tarFlag);
				tar.Rename(Path.Combine(directory, "src", "two.txt"));
				tar.Finish();
			}
			Directory.CreateDirectory(Path.Combine(directory, "tool"));
			ArchiveTool.Run(directory, "tar", "x" + tarFlag + "f", name, "-C", "tool");
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "tool", "two.txt")));

			ArchiveTool.Run(directory, "tar", "c" + tarFlag + "f", "tool." + name, "src");
			using (ItemSet tar = new ItemSet())
			{
				tar.SetText(Path.Combine(directory, "tool." + name));
				Compression(tar, tarFlag);
				tar.SetValue(Path.Combine(directory, "out"));
				// Flush extracts every entry.
				tar.Flush();
			}
			Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "out", "src", "two.txt")));
			Assert.Equal("one\n", File.ReadAllText(Path.Combine(directory, "out", "src", "one.txt")));

			static void Compression(ItemSet tar, string tarFlag)
			{
				if (tarFlag == "z")
				{
					tar.SetAuthenticated(true);
				}
				else
				{
					tar.Lookup("UseBzip2Compression=true");
				}
			}
		}

		[Fact]
		public void CompressedTarRefusesDeleteAndAppend()
		{
			string directory = MakeFiles("two\n");
			using (ItemSet tar = new ItemSet())
			{
				tar.SetText(Path.Combine(directory, "a.tar.gz"));
				tar.SetAuthenticated(true);
				tar.Rename(Path.Combine(directory, "src", "two.txt"));
				tar.Finish();
				Assert.Equal(122, Assert.Throws<CryptoException>(() => tar.Register("two.txt")).ErrorCode);
				Assert.Equal(121, Assert.Throws<CryptoException>(() => tar.Associate(Path.Combine(directory, "src", "one.txt"), "one.txt")).ErrorCode);
			}
		}
	}
}
