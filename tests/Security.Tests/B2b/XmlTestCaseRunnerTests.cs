using System;
using System.IO;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class XmlTestCaseRunnerTests
	{
		[Fact]
		public void ArchiveKeepsRequestWhenCopyFails()
		{
			string dir = Path.Combine(Path.GetTempPath(), "insitu-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// The directories are set as As2Sender sets them; a file of the same name already
				// in the archive folder makes the copy fail.
				XmlTestCaseRunner runner = new XmlTestCaseRunner();
				runner.SetReceiveDirectory(Path.Combine(dir, "requests"));
				runner.SetArchiveDirectory(Path.Combine(dir, "done"));
				File.WriteAllText(runner.GetReceiveDirectory() + "request.xml", "new");
				File.WriteAllText(runner.GetArchiveDirectory() + "request.xml", "old");

				Assert.NotEqual("", runner.ArchiveTestCase(new TestCase { FileName = "request.xml" }));
				Assert.Equal("new", File.ReadAllText(runner.GetReceiveDirectory() + "request.xml"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
