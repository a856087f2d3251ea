using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class DocumentTests
	{
		private const string Manifest = "Manifest-Version: 1.0\nMain-Class: Main\n\n";

		[Fact]
		public void JarWithManifestIsReadByUnzipListedAndExtracted()
		{
			string directory = ArchiveTool.NewDirectory();
			string text = ArchiveTool.Sample();
			File.WriteAllText(Path.Combine(directory, "Main.class"), text);
			File.WriteAllText(Path.Combine(directory, "MANIFEST.MF"), Manifest);
			using (Document jar = new Document())
			{
				// SetName names the jar, SetValue the manifest file; WriteString adds files and
				// CloseBlock writes the jar with META-INF/ and its manifest first.
				jar.SetName(Path.Combine(directory, "app.jar"));
				jar.SetValue(Path.Combine(directory, "MANIFEST.MF"));
				jar.WriteString(Path.Combine(directory, "Main.class"));
				jar.CloseBlock();
			}
			Assert.Equal("META-INF/\nMETA-INF/MANIFEST.MF\nMain.class\n", ArchiveTool.Run(directory, "zipinfo", "-1", "app.jar"));
			Assert.Equal(Manifest, ArchiveTool.Run(directory, "unzip", "-p", "app.jar", "META-INF/MANIFEST.MF"));
			Assert.Contains("No errors detected", ArchiveTool.Run(directory, "unzip", "-t", "app.jar"));

			using (Document jar = new Document())
			{
				// WriteComma lists, SetSeparator names the output directory, WriteName extracts the
				// entries that match and WriteEnd extracts them all.
				jar.SetName(Path.Combine(directory, "app.jar"));
				jar.WriteComma();
				Assert.Equal(3, jar.GetItemCount());
				Assert.Equal("Main.class", jar.GetStringAt(2));
				Assert.Equal(text.Length, jar.GetOffsetAt(2));
				jar.SetSeparator(Path.Combine(directory, "one"));
				jar.WriteName("*.class");
				Assert.Equal(text, File.ReadAllText(Path.Combine(directory, "one", "Main.class")));
				Assert.False(File.Exists(Path.Combine(directory, "one", "META-INF", "MANIFEST.MF")));
				jar.SetSeparator(Path.Combine(directory, "all"));
				jar.WriteEnd();
				Assert.Equal(Manifest, File.ReadAllText(Path.Combine(directory, "all", "META-INF", "MANIFEST.MF")));
			}
		}

		[Fact]
		public void JarWithoutManifestGetsTheDefaultOneAndZipJarIsRead()
		{
			string directory = ArchiveTool.NewDirectory();
			File.WriteAllText(Path.Combine(directory, "Main.class"), "class");
			using (Document jar = new Document())
			{
				jar.SetName(Path.Combine(directory, "plain.jar"));
				jar.WriteString(Path.Combine(directory, "Main.class"));
				jar.CloseBlock();
			}
			Assert.Equal("Manifest-Version: 1.0\n\n", ArchiveTool.Run(directory, "unzip", "-p", "plain.jar", "META-INF/MANIFEST.MF"));

			Directory.CreateDirectory(Path.Combine(directory, "META-INF"));
			File.WriteAllText(Path.Combine(directory, "META-INF", "MANIFEST.MF"), Manifest);
			ArchiveTool.Run(directory, "zip", "-r", "tool.jar", "META-INF", "Main.class");
			using (Document jar = new Document())
			{
				// AppendBytes reads the jar from memory.
				jar.AppendBytes(File.ReadAllBytes(Path.Combine(directory, "tool.jar")));
				jar.WriteComma();
				Assert.Equal(Path.Combine("META-INF", "MANIFEST.MF"), jar.GetValue());
				jar.SetSeparator(Path.Combine(directory, "out"));
				jar.WriteEnd();
			}
			Assert.Equal(Manifest, File.ReadAllText(Path.Combine(directory, "out", "META-INF", "MANIFEST.MF")));
			Assert.Equal("class", File.ReadAllText(Path.Combine(directory, "out", "Main.class")));
		}
	}
}
