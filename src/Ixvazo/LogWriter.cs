/*
 * Writes log data to files whose directory and name come from patterns with %...% variables, and
 * passes writes to a listener on a channel named after the file suffix. CreateLogFile must run
 * before any file is written: it expands the patterns, reserves a unique base name under a static
 * lock and stores it. Until then AppendToFile does nothing, while the listener still gets data.
 * Each write opens the base path plus a suffix such as ".log" for appending.
 */
using System;
using System.Globalization;
using System.IO;
namespace Ixvazo
{
	internal sealed class LogWriter : IStreamBuffer
	{
		/// <summary>
		/// Static, so every instance in the process checks and creates names in turn.
		/// </summary>
		private static object FileLock = new object();
		private static readonly object TimestampLock = new object();
		private string path = "";
		private string directory = "";
		private string directoryPattern = "";
		private string fileNamePattern = "%Timestamp%";
		private bool enabled;
		private bool createOnOpen;
		private IAccessChecker listener;
		/// <summary>
		/// Used with timestampCounter by GetLogPath to keep temp names apart when they are made
		/// within one timestamp.
		/// </summary>
		private static string lastTimestamp = "";
		private static int timestampCounter = 0;
		private const string TimestampFormat = "yyyy-MM-dd-HH-mm-ss-fff";
		public static string GetTimestamp()
		{
			return SyndicationDate.FormatNow(TimestampFormat);
		}
		public static string ExpandEmpty()
		{
			return SyndicationDate.FormatNow("");
		}
		public static string ExpandOrDefault(string c)
		{
			if (c == null || c.Trim().Length == 0)
			{
				return ExpandEmpty();
			}
			return SyndicationDate.FormatNow(c);
		}
		public LogWriter(IAccessChecker c)
		{
			this.listener = c;
		}
		public void Reset()
		{
			this.path = "";
		}
		public bool HasPath()
		{
			return !this.path.Equals("");
		}
		public bool IsDirectoryEmpty()
		{
			return this.directoryPattern.Length == 0;
		}
		public string GetPath()
		{
			return this.path;
		}
		/// <summary>
		/// Returns the resolved directory once a base path exists, otherwise the raw pattern.
		/// </summary>
		public string GetDirectory()
		{
			if (this.HasPath())
			{
				return this.directory;
			}
			return this.directoryPattern;
		}
		public void SetResolvedDirectory(string c)
		{
			this.directory = c;
		}
		public string GetDirectoryPattern()
		{
			return this.directoryPattern;
		}
		public void SetDirectoryPattern(string c)
		{
			this.directoryPattern = c;
		}
		public string GetFileNamePattern()
		{
			return this.fileNamePattern;
		}
		public void SetFileNamePattern(string c)
		{
			this.fileNamePattern = c;
		}
		public bool GetCreateOnOpen()
		{
			return this.createOnOpen;
		}
		public void SetCreateOnOpen(bool c)
		{
			this.createOnOpen = c;
		}
		/// <summary>
		/// Null or empty text writes nothing; the text goes to the file unchanged but reaches the
		/// listener with CRLF trimming.
		/// </summary>
		public void WriteText(string c, string d)
		{
			if (d == null || d.Length == 0)
			{
				return;
			}
			byte[] bytes = StringHelper.GetBytes(d);
			this.AppendToFile(c, bytes, 0, bytes.Length);
			this.NotifyListener(c, bytes, 0, bytes.Length, true);
		}
		public void WriteBytes(string c, byte[] d)
		{
			this.WriteRange(c, d, 0, d.Length);
		}
		public void WriteRange(string c, byte[] d, int e, int f)
		{
			if (d == null || e >= d.Length || f <= 0)
			{
				return;
			}
			// Clips the count to the bytes after offset e, e.g. 10 bytes with e 8 and f 5 writes
			// 2.
			f = Math.Min(d.Length - e, f);
			if (f <= 0)
			{
				return;
			}
			this.AppendToFile(c, d, e, f);
			this.NotifyListener(c, d, e, f, false);
		}
		public void CreateLogFile()
		{
			// The pattern is expanded again on each call, so time variables take the current time.
			this.directory = this.ExpandVariables(this.listener, this.directoryPattern);
			string text = this.directory;
			try
			{
				// Made absolute with a trailing separator so the file name can be appended
				// directly; any failure becomes PgpException 701.
				text = new FilePath(text).GetAbsolutePath();
				if (!text.EndsWith(FilePath.DirSeparatorChar.ToString() ?? "", StringComparison.Ordinal))
				{
					text += FilePath.DirSeparatorChar.ToString();
				}
				FilePath directoryPath = new FilePath(text);
				directoryPath.CreateDirectories();
			}
			catch (Exception exception)
			{
				string message = "Cannot create log directory \"" + text + "\": " + PgpException.GetMessage(exception);
				throw new PgpException(701, message);
			}
			string fileName = this.fileNamePattern;
			if (fileName == null || fileName.Length <= 0)
			{
				fileName = "%Timestamp%";
			}
			fileName = text + this.ExpandVariables(this.listener, fileName);
			object lockObject = LogWriter.FileLock;
			lock (lockObject)
			{
				FilePath logFile = new FilePath(fileName + ".log");
				try
				{
					// If name.log is taken, tries name-2.log through name-2000.log; the chosen
					// suffix stays in the base, so every later suffix follows it, e.g. name-3.log.
					if (logFile.Exists() || !logFile.CreateNewFile())
					{
						int suffix = 2;
						bool created = false;
						while (suffix <= 2000)
						{
							logFile = new FilePath(fileName + "-" + suffix + ".log");
							if (!logFile.Exists() && logFile.CreateNewFile())
							{
								created = true;
								break;
							}
							suffix++;
						}
						if (!created)
						{
							string message2 = "Cannot create log file in directory \"" + text + "\": access denied or too many duplicate logs detected.";
							throw new PgpException(701, message2);
						}
						fileName = fileName + "-" + suffix;
					}
				}
				catch (IOException exception2)
				{
					string message3 = "Cannot create log file in directory \"" + text + "\": " + PgpException.GetMessage(exception2);
					throw new PgpException(701, message3);
				}
			}
			// Stored without ".log"; each write appends its own suffix.
			this.path = fileName;
			// The file just created is deleted again, so it only reserved the name; errors from
			// the delete are ignored.
			if (this.createOnOpen)
			{
				try
				{
					new FilePath(this.path + ".log").Delete();
				}
				catch (Exception)
				{
				}
			}
		}
		/// <summary>
		/// With a base path, only the suffix is added; otherwise a name is built in the system temp
		/// folder from the timestamp, with a counter on repeats, e.g. T, T1, T2 for three calls
		/// within one timestamp.
		/// </summary>
		public string GetLogPath(string c)
		{
			if (!this.path.Equals(""))
			{
				return this.path + c;
			}
			object lockObject = LogWriter.TimestampLock;
			lock (lockObject)
			{
				string text = LogWriter.GetTimestamp();
				string fileName = "";
				if (text.Equals(LogWriter.lastTimestamp))
				{
					LogWriter.timestampCounter++;
					fileName = text + LogWriter.timestampCounter;
				}
				else
				{
					LogWriter.lastTimestamp = text;
					LogWriter.timestampCounter = 0;
					fileName = text;
				}
				return System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName + c);
			}
		}
		/// <summary>
		/// Known variables are Timestamp, Date and date:&lt;format&gt;; other names go to the
		/// listener's WriteTransactionField. If it declines, "%name" is written and scanning stays
		/// inside a variable, so "%a%x.log" with an unknown a comes out unchanged.
		/// </summary>
		private string ExpandVariables(IAccessChecker c, string d)
		{
			if (d == null || d.Length <= 1)
			{
				return d;
			}
			TextBuffer2 builder = new TextBuffer2();
			TextBuffer2 variable = new TextBuffer2();
			bool inVariable = false;
			char[] chars = d.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				char ch = chars[i];
				if (inVariable)
				{
					if (ch == '%')
					{
						inVariable = false;
						string text = variable.ToText();
						variable.SetLength(0);
						if (StringHelper.EqualsIgnoreCase(text, "Timestamp"))
						{
							builder.AppendText(LogWriter.GetTimestamp());
						}
						else if (StringHelper.EqualsIgnoreCase(text, "Date"))
						{
							builder.AppendText(SyndicationDate.FormatNow("yyyy-MM-dd"));
						}
						else if (text.ToLower(CultureInfo.InvariantCulture).StartsWith("date:", StringComparison.Ordinal))
						{
							string format = StringHelper.Substring(text, 5);
							builder.AppendText(SyndicationDate.FormatNow(format));
						}
						else if (!c.WriteTransactionField(builder, text))
						{
							builder.AppendText("%" + text);
							inVariable = true;
						}
					}
					else
					{
						variable.AppendChar(ch);
					}
				}
				else if (ch == '%')
				{
					inVariable = true;
				}
				else
				{
					builder.AppendChar(ch);
				}
			}
			// An unclosed variable is restored as "%" plus its collected text.
			if (inVariable)
			{
				builder.AppendChar('%');
			}
			if (variable.Length > 0)
			{
				builder.AppendText(variable.ToText());
			}
			return builder.ToText();
		}
		/// <summary>
		/// Drops one leading dot and uppercases, e.g. ".log" becomes "LOG".
		/// </summary>
		private string ToChannelName(string c)
		{
			if (c[0] == '.')
			{
				return StringHelper.Substring(c, 1).ToUpper(CultureInfo.InvariantCulture);
			}
			return c.ToUpper(CultureInfo.InvariantCulture);
		}
		private void AppendToFile(string c, byte[] d, int e, int f)
		{
			// Nothing is written until CreateLogFile has set the path; the file is opened for
			// appending on each call. Any failure becomes PgpException 701, while exceptions from
			// the call in finally are ignored.
			if (this.path.Length == 0)
			{
				return;
			}
			FileOutputStream stream = null;
			try
			{
				stream = new FileOutputStream(this.path + c, true);
				stream.bJ(d, e, f);
			}
			catch (Exception exception)
			{
				string message = "Unable to write log file " + this.path + ": " + PgpException.GetMessage(exception);
				throw new PgpException(701, message);
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.ou();
					}
					catch (Exception)
					{
					}
				}
			}
		}
		private void NotifyListener(string c, byte[] d, int e, int f, bool g)
		{
			if (this.listener == null)
			{
				return;
			}
			if (g)
			{
				// Repeatedly strips the pair in SecurityProvider.CrLfBytes from the front, or else
				// from the back, e.g. with that pair P, P "ab" P P leaves "ab"; if nothing
				// remains, the listener is not called.
				while (f >= 2)
				{
					if (d[e] == SecurityProvider.CrLfBytes[0] && d[e + 1] == SecurityProvider.CrLfBytes[1])
					{
						e += 2;
						f -= 2;
					}
					else
					{
						if (d[e + f - 2] != SecurityProvider.CrLfBytes[0] || d[e + f - 1] != SecurityProvider.CrLfBytes[1])
						{
							break;
						}
						f -= 2;
					}
				}
				if (f <= 0)
				{
					return;
				}
			}
			// The whole array is passed as is; a partial range is copied out first.
			if (e == 0 && f == d.Length)
			{
				this.listener.OnData(this.ToChannelName(c), d);
				return;
			}
			byte[] segment = new byte[f];
			SystemUtils.CopyElements(d, e, segment, 0, f);
			this.listener.OnData(this.ToChannelName(c), segment);
		}
		/// <summary>
		/// Uses the suffix ".dat" plus c, so the channel name starts with "DAT".
		/// </summary>
		public void WriteDatFile(string c, byte[] d, int e, int f)
		{
			this.WriteRange(".dat" + c, d, e, f);
		}
		public void WriteRaw(string c, byte[] d, int e, int f)
		{
			this.WriteRange(c, d, e, f);
		}
		public bool GetEnabled()
		{
			return this.enabled;
		}
		public void SetEnabled(bool c)
		{
			this.enabled = c;
		}
		public int GetStatus()
		{
			return 0;
		}
		public void Report(int c, string d, string e)
		{
		}
	}
}
