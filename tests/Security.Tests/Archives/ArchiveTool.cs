using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// Runs the Debian archive tools (gzip, bzip2, compress, tar, zip, unzip, 7z) on files in a
	/// fresh directory, and makes the text the archive tests pack.
	/// </summary>
	internal static class ArchiveTool
	{
		internal static string NewDirectory()
		{
			string directory = Path.Combine(Path.GetTempPath(), "security-archives-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			return directory;
		}

		/// <summary>About 260 KB of words, enough for every code width, block and window size.</summary>
		internal static string Sample()
		{
			StringBuilder text = new StringBuilder();
			Random random = new Random(17);
			for (int i = 0; i < 30000; i++)
			{
				text.Append("word").Append(random.Next(5000)).Append(i % 13 == 0 ? "\n" : " ");
			}
			return text.ToString();
		}

		/// <summary>A new directory holding big.txt with the sample text and small.txt.</summary>
		internal static string BigAndSmallFiles(out string text)
		{
			string directory = NewDirectory();
			text = Sample();
			File.WriteAllText(Path.Combine(directory, "big.txt"), text);
			File.WriteAllText(Path.Combine(directory, "small.txt"), "small\n");
			return directory;
		}

		/// <summary>Runs the tool in the directory and returns its standard output; it must succeed.</summary>
		internal static string Run(string directory, string tool, params string[] arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo(tool) { WorkingDirectory = directory, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (string argument in arguments)
			{
				start.ArgumentList.Add(argument);
			}
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEndAsync().Result;
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, tool + " " + string.Join(" ", arguments) + ": " + output + error);
				return output;
			}
		}
	}
}
