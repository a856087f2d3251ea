/*
 * Shared base for the archive components: it holds the option flags, the operation state, the
 * progress counters and the event sink, plus the path and file helpers that subclasses call while
 * compressing or extracting. GetConfiguration is true while operationState is 2 or 3, and setters
 * that change the archive, the streaming mode or the output throw error 125 at that time.
 * Extraction passes through CopyEntryData. It confirms the target through ConfirmOverwrite, copies
 * the source in BufferSize2 chunks while raising progress, then closes the streams and deletes the
 * file on abort or sets its modified time. File problems go out through RaiseFileIssue, and they
 * become a PgpException unless the one-element flag array comes back true.
 */
using System;

namespace Ixvazo
{
	internal abstract class ArchiveComponentBase : ExpectSession
	{
		public ArchiveComponentBase(object f):base(f)
		{
			SetTimeoutSeconds(0);
		}

		public bool UpdateDelayClock()
		{
			return preserveModifiedTime;
		}

		public bool GetRecordFile()
		{
			return abortRequested;
		}

		/// <summary>
		/// Values taken by operationState; GetCharsetModeValue returns it to StateIdle, and
		/// subclasses set the others around each run.
		/// </summary>
		protected internal const int StateIdle = 0;
		protected internal const int StateFinished = 1;
		protected internal const int StateCompressing = 2;
		protected internal const int StateExtracting = 3;
		protected internal long totalBytes;
		protected internal int operationState;
		protected internal bool abortRequested;
		protected internal ByteStream2 outputStream;
		protected internal ByteStream2 archiveStream;
		protected internal bool verifySize;
		protected internal bool checkFileLocks;
		internal ISpanReader eventHandler;

		protected internal const char ForwardSlash = '/';
		protected internal bool overwriteAll;
		protected internal bool overwriteReadOnly;
		protected internal bool streamEnabled;
		protected internal long bytesProcessed;
		protected internal long totalSize;

		/// <summary>
		/// Busy guard used by the setters and entry points: true only in StateCompressing (2) or
		/// StateExtracting (3), so a finished or idle component can be reconfigured.
		/// </summary>
		protected internal bool GetConfiguration()
		{
			return (operationState == 2) || (operationState == 3);
		}

		protected internal abstract void CloseArchive();

		protected internal string textEncoding = "";
		protected internal bool deleteOnAbort = true;
		protected internal bool closeStreamAfterCompress = true;
		protected internal bool closeStreamAfterExtract = true;
		protected internal bool writeToFile = true;
		protected internal bool preserveModifiedTime = true;
		protected internal string hashAlgorithm = "";
		protected internal bool promptOnExists = true;
		/// <summary>
		/// Default level; SetCompressionLevel keeps it within 0 to 6.
		/// </summary>
		protected internal int compressionLevel = 4;
		protected internal string archiveFileName = "";

		protected internal int GetAttributesFor(FilePath f, bool n)
		{
			return BuildAttributes(f, n, true);
		}

		protected internal int GetFileAttributes(FilePath f)
		{
			return BuildAttributes(f, false, false);
		}

		/// <summary>
		/// When t is false the directory bit comes from the file itself, and when t is true the
		/// caller's n is used as given. The bits are 16 for a directory, 2 for hidden, 1 for
		/// read-only, 32 for archive and 4 for system, the same values as System.IO.FileAttributes.
		/// For example, a hidden read-only file gives 2 | 1 = 3.
		/// </summary>
		protected internal int BuildAttributes(FilePath f, bool n, bool t)
		{
			int attributeBits = 0;
			if (!t)
			{
				n = f.IsDirectory();
			}
			if (n)
			{
				attributeBits |= 16;
			}
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(f.GetAbsolutePath());
			System.IO.FileAttributes attributes = fileInfo.Attributes;
			if ((attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
			{
				attributeBits |= 2;
			}
			if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
			{
				attributeBits |= 1;
			}
			if ((attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive)
			{
				attributeBits |= 32;
			}
			if ((attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
			{
				attributeBits |= 4;
			}
			return attributeBits;
		}

		protected internal void SetFileAttributes(FilePath f, int n)
		{
			// Only the DOS attribute byte is applied; archives made on Unix keep the file mode in
			// the high bits, which are no FileAttributes.
			f.SetAttributes((System.IO.FileAttributes)(n & 0xFF));
		}

		public bool IsWriteToFile()
		{
			return writeToFile;
		}

		public void SetFlagBit(bool f)
		{
			writeToFile = f;
		}

		public string IsPlatformSecurityEnabled()
		{
			return hashAlgorithm;
		}

		public void SetHashAlgorithm(string f)
		{
			hashAlgorithm = f;
		}

		/// <summary>
		/// Never returns: OnBeforeThrow runs, then a PgpException with the given code and message
		/// is thrown, so the code that follows a call is not reached.
		/// </summary>
		protected internal void ThrowError(int f, string n)
		{
			OnBeforeThrow();
			throw new PgpException(f, n);
		}

		protected internal void ThrowUnspecifiedError()
		{
			OnBeforeThrow();
			throw new PgpException(0, "Unspecified error.");
		}

		/// <summary>
		/// A PgpException is rethrown as it is, and any other exception is wrapped, so callers see
		/// only PgpException.
		/// </summary>
		protected internal void HandleException(System.Exception f)
		{
			OnBeforeThrow();
			if (((object) f) is PgpException)
			{
				throw (PgpException) f;
			}
			throw new PgpException(f);
		}

		/// <summary>
		/// Passes handled as false, so the issue is forgiven only when overwriteAll is set or the
		/// handler sets the flag.
		/// </summary>
		protected internal void ReportFileIssue(string message, int code, int fileIndex, string fileName)
		{
			NotifyFileIssue(message, code, fileIndex, fileName, false);
		}

		/// <summary>
		/// The one-element array lets the event handler answer by reference. It starts as
		/// overwriteAll | handled, so with no handler attached that starting value alone decides
		/// whether code is thrown.
		/// </summary>
		protected internal void NotifyFileIssue(string message, int code, int fileIndex, string fileName, bool handled)
		{
			bool[] ac = new bool[1];
			ac[0] = overwriteAll | handled;
			RaiseFileIssue(message, code, fileIndex, fileName, ac);
			if (!ac[0])
			{
				throw new PgpException(code, message);
			}
		}

		private void OnBeforeThrow()
		{
		}

		/// <summary>
		/// Closes any open archive and returns to idle before wrapping the bytes as archiveStream.
		/// It clears the file name so that readers take the stream.
		/// </summary>
		protected internal void LoadArchiveBytes(byte[] f)
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			GetCharsetModeValue();
			archiveStream = new ByteArrayDataSource(f);
			archiveFileName = "";
		}

		/// <summary>
		/// Any IOException from CloseArchive is ignored, so the state always ends at StateIdle even
		/// when closing fails.
		/// </summary>
		protected internal void GetCharsetModeValue()
		{
			if (operationState != 0)
			{
				try
				{
					CloseArchive();
				}
				catch (System.IO.IOException)
				{
				}
			}
			operationState = 0;
		}

		/// <summary>
		/// Closes the archive only on the first managed disposal and swallows any error from it, so
		/// disposal goes on to the base class.
		/// </summary>
		public override void DisposeManaged(bool f)
		{
			if (f && (!IsDisposed))
			{
				try
				{
					CloseArchive();
				}
				catch (Exception)
				{
				}
			}
			base.DisposeManaged(f);
		}

		public long GetBytesProcessed()
		{
			return bytesProcessed;
		}

		public void SetBytesProcessed(long f)
		{
			bytesProcessed = f;
		}

		public long IsLegacyPlatformSecurity()
		{
			return totalSize;
		}

		public void SetTotalSize(long f)
		{
			totalSize = f;
		}

		protected internal static int BufferSize2 = 4096;
		protected internal static char PathSeparator = FilePath.DirSeparatorChar;
		/// <summary>
		/// True on platforms where FilePath.DirSeparatorChar is '/'.
		/// </summary>
		protected internal static bool IsForwardSlashSeparator = '/' == PathSeparator;

		public int IsReady()
		{
			return compressionLevel;
		}

		/// <summary>
		/// Out-of-range input is clamped rather than rejected: 9 becomes 6 and -1 becomes 0.
		/// </summary>
		public virtual void SetCompressionLevel(int f)
		{
			compressionLevel = f;
			if (compressionLevel < 0)
			{
				compressionLevel = 0;
			}
			if (compressionLevel > 6)
			{
				compressionLevel = 6;
			}
		}

		public bool GetOverwriteAll()
		{
			return overwriteAll;
		}

		public void SetOverwriteAll(bool f)
		{
			overwriteAll = f;
		}

		public void SetStreamEnabled(bool f)
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			streamEnabled = f;
		}

		public bool IsStreamEnabled()
		{
			return streamEnabled;
		}

		protected internal void ParseLong(string f)
		{
			textEncoding = f;
		}

		public virtual void SetArchiveFile(string f)
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			archiveFileName = f;
		}

		public string GetArchiveFile()
		{
			return archiveFileName;
		}

		public virtual void RequestAbort()
		{
			abortRequested = true;
		}

		/// <summary>
		/// f is a one-element holder, because the overwrite handler may put a different path into
		/// f[0]. A missing file may always be written. For an existing file the handler gets
		/// promptOnExists as the default answer, and a handler that changes the path counts as
		/// permission. The possibly renamed path is then checked again for read-only.
		/// </summary>
		internal bool ConfirmOverwrite(string[] f, int n, bool t)
		{
			bool canWrite = false;
			string text = f[0];
			FilePath lF = new FilePath(f[0]);
			if (!lF.Exists())
			{
				canWrite = true;
			}
			else
			{
				bool[] arrayOfBoolean = new bool[1];
				arrayOfBoolean[0] = promptOnExists;
				RaiseOverwritePrompt(f, arrayOfBoolean);
				// Example: with the handler leaving the path unchanged and setting the flag to
				// false, canWrite is false; with any new path, canWrite is true whatever the flag
				// says.
				canWrite = (!text.Equals(f[0]) || arrayOfBoolean[0]);
			}
			lF = new FilePath(f[0]);
			if ((lF.Exists() & canWrite) && ((lF.GetAttributes() & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly))
			{
				// With overwriteReadOnly the attribute is cleared and the file deleted so the
				// later write can create it. Otherwise the refusal goes out as issue 112.
				if (overwriteReadOnly)
				{
					lF.SetAttributes(lF.GetAttributes() & ~System.IO.FileAttributes.ReadOnly);
					lF.Delete();
				}
				else
				{
					canWrite = false;
					ReportFileIssue("File " + f[0] + " exists and is readonly.", 112, n, f[0]);
				}
			}
			// When t is false, the directory is created and a FileOutputStream is opened on the
			// path as a write check. An IOException is reported as issue 112 and the method
			// returns false.
			if (canWrite && !t)
			{
				try
				{
					EnsureDirectory(f[0]);
					new FileOutputStream(f[0]).ou();
				}
				catch (System.IO.IOException f2)
				{
					ReportFileIssue("Unable to write file: " + PgpException.GetMessage(f2), 112, n, f[0]);
					return false;
				}
			}
			return canWrite;
		}

		/// <summary>
		/// Resets the counters and the abort flag for a new run. Without an archive name, either an
		/// outputStream or streaming must be present or error 119 is thrown. With a name, the
		/// overwrite handler may rename it before its directory is created.
		/// </summary>
		protected internal virtual bool PrepareOutput()
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			bytesProcessed = 0;
			abortRequested = false;
			if (archiveFileName.Equals(""))
			{
				if (outputStream == null && !streamEnabled)
				{
					ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
				}
				return true;
			}
			try
			{
				string[] fileNameHolder = new string[]{archiveFileName};
				bool result = ConfirmOverwrite(fileNameHolder, 0, false);
				archiveFileName = fileNameHolder[0];
				if (result)
				{
					EnsureDirectory(archiveFileName);
				}
				return result;
			}
			catch (System.IO.IOException f)
			{
				HandleException(f);
				return false;
			}
		}

		/// <summary>
		/// Example: "out/a.txt" creates "out" if it is missing, while "a.txt" has no directory part
		/// and does nothing. Failure throws error 113.
		/// </summary>
		protected internal void EnsureDirectory(string f)
		{
			string text = GetDirectoryName(f);
			if ((text == null) || (text.Length == 0))
			{
				return; // Nothing to do.
			}
			FilePath lF = new FilePath(text);
			if (!lF.Exists() && !TryCreateDirectory(text))
			{
				ThrowError(113, "Failed to create necessary directories.");
			}
		}

		private bool TryCreateDirectory(string f)
		{
			try
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath((new FilePath(f)).GetAbsolutePath()));
			}
			catch (Exception)
			{
				// Just return false.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when there is nowhere to write (an empty path without streaming) or the
		/// overwrite was refused, and true otherwise. The target may not be the archive file
		/// itself. append is passed to ConfirmOverwrite as t, so appending skips its directory and
		/// open check.
		/// </summary>
		internal bool CopyEntryData(string filePath, string entryName, ByteStream2 source, long modifiedTime, int fileIndex, bool append)
		{
			if (filePath.Equals("") && !streamEnabled)
			{
				return false;
			}
			ByteStream2 lF = null;
			if (!filePath.Equals("") && writeToFile)
			{
				if (!archiveFileName.Equals("") && (new FilePath(filePath).GetAbsolutePath()).Equals((new FilePath(archiveFileName).GetAbsolutePath())))
				{
					throw new System.IO.IOException("Archive may not be overwritten when decompressing.");
				}
				string[] pathHolder = new string[]{filePath};
				if (!ConfirmOverwrite(pathHolder, fileIndex, append))
				{
					return false;
				}
				filePath = pathHolder[0];
				lF = (ByteStream2) (System.IO.Stream) (new BufferedStream(new FileOutputStream(filePath, append)));
			}
			try
			{
				byte[] chunk = new byte[BufferSize2];
				int bytesRead;
				int totalRead = 0;
				int expectedSize = 0;
				if (verifySize)
				{
					expectedSize = source.op();
				}
				int chunkSize = BufferSize2;
				// After an abort the loop still reads the source to its end but ignores the data,
				// so the source is fully consumed.
				while ((bytesRead = source.Read(chunk, 0, chunkSize)) > 0)
				{
					if (!abortRequested)
					{
						// Sources that implement ICounter report their own running count unless a
						// subclass's UsesStreamPosition returns true; other sources add bytesRead.
						if (source is ICounter && !UsesStreamPosition())
						{
							bytesProcessed = ((ICounter) source).NextCount();
						}
						else
						{
							bytesProcessed += bytesRead;
						}
						// With streaming on, the chunk itself goes to the progress event;
						// otherwise only the count is reported.
						if (streamEnabled)
						{
							ReportProgress(chunk, bytesRead, entryName, bytesProcessed);
						}
						else
						{
							ReportProgress(null, 0, entryName, bytesProcessed);
						}
						totalRead += bytesRead;
						if (lF != null)
						{
							lF.bJ(chunk, 0, bytesRead);
						}
						WaitForTimeout(0);
					}
				}
				// A totalSize of zero leaves every percentage at 0, so one closing event with 100
				// percent is raised.
				if (totalSize == 0)
				{
					RaiseProgress(SecurityProvider.EmptyBytes, entryName, 0, 100);
				}
				// The size check applies only when verifySize is set and no abort was requested;
				// the handler may accept the mismatch (issue 156) by setting the flag.
				if (verifySize && totalRead != expectedSize && !abortRequested)
				{
					bool[] arrayOfBoolean;
					string extlib = "Unexpected EOF in archive.";
					RaiseFileIssue(extlib, 156, fileIndex, filePath, arrayOfBoolean = new bool[1]);
					if (!arrayOfBoolean[0])
					{
						ThrowError(156, extlib);
					}
				}
			}
			catch (Exception ex)
			{
				// The output is finished with ou, and errors from that call are ignored, before
				// the first exception is rethrown through HandleException.
				try
				{
					if (lF != null)
					{
						lF.ou();
					}
				}
				catch (Exception)
				{
				}
				HandleException(ex);
			}
			try
			{
				// Sources of type GZipDecodingStream or ArchiveReader are left open here. A
				// PgpException with code 127 from this step is reported as a CRC issue unless
				// aborted, and any other code propagates.
				if (source != null && !(source is GZipDecodingStream) && !(source is ArchiveReader))
				{
					source.ou();
				}
			}
			catch (PgpException closeError)
			{
				try
				{
					if (lF != null)
					{
						lF.ou();
					}
				}
				catch (Exception)
				{
				}
				if (closeError.GetErrorCode() == 127)
				{ // Bad CRC
					if (!abortRequested)
					{
						ReportFileIssue("The CRC checksum is incorrect.", 127, fileIndex, filePath);
					}
				}
				else
				{
					throw closeError;
				}
			}
			// A written file is deleted after an abort when deleteOnAbort is set; otherwise, with
			// preserveModifiedTime, its date is set to modifiedTime, and a failure is reported as
			// issue 128.
			if (!filePath.Equals("") && writeToFile)
			{
				lF.ou();
				if (abortRequested && deleteOnAbort)
				{
					try
					{
						(new FilePath(filePath)).Delete();
					}
					catch (Exception)
					{
					}
				}
				else if (preserveModifiedTime)
				{
					try
					{
						if (!(new FilePath(filePath)).SetLastModified(modifiedTime))
						{
							ReportFileIssue("Unable to set file date.", 128, fileIndex, filePath);
						}
					}
					catch (Exception)
					{
						ReportFileIssue("Unable to set file date.", 128, fileIndex, filePath);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Each known name is a getter when the property has no value, returning the setting as
		/// text. With a value it is a setter and returns "". Names not matched here go to the base
		/// class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty f)
		{
			if (f.IsNamed("encoding"))
			{
				if (f.IsValueless())
				{
					return textEncoding;
				}
				ParseLong(f.GetRawValue());
				return "";
			}
			else if (f.IsNamed("overwritereadonlyfiles"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(overwriteReadOnly);
				}
				overwriteReadOnly = f.GetBooleanValue();
				return "";
			}
			else if (f.IsNamed("DeleteOnAbort"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(deleteOnAbort);
				}
				deleteOnAbort = f.GetBooleanValue();
				return "";
			}
			else if (f.IsNamed("CloseStreamAfterCompress"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(closeStreamAfterCompress);
				}
				closeStreamAfterCompress = f.GetBooleanValue();
				return "";
			}
			else if (f.IsNamed("CloseStreamAfterExtract"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(closeStreamAfterExtract);
				}
				closeStreamAfterExtract = f.GetBooleanValue();
				return "";
			}
			else if (f.IsNamed("WriteToFile"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(writeToFile);
				}
				writeToFile = f.GetBooleanValue();
				return "";
			}
			else if (f.IsNamed("PreserveModifiedTime"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(preserveModifiedTime);
				}
				preserveModifiedTime = f.GetBooleanValue();
				return "";
			}
			else if (f.IsNamed("fileHashAlgorithm"))
			{
				if (f.IsValueless())
				{
					return hashAlgorithm ?? "";
				}
				hashAlgorithm = f.GetRawValue();
				return "";
			}
			else if (f.IsNamed("CheckForFileLocks"))
			{
				if (f.IsValueless())
				{
					return Convert.ToString(checkFileLocks);
				}
				checkFileLocks = f.GetBooleanValue();
				return "";
			}
			return base.ApplyConfigProperty(f);
		}

		/// <summary>
		/// percent = 100 * processedBytes / totalSize, for example 2048 of 8192 gives 25, and it
		/// stays 0 when totalSize is 0. When count is below the buffer length, a trimmed copy is
		/// sent so handlers see only the bytes that were read.
		/// </summary>
		public void ReportProgress(byte[] data, int count, string entryName, long processedBytes)
		{
			long percent = 0;
			if (totalSize != 0)
			{
				percent = (100*processedBytes)/totalSize;
			}
			if (count != 0 && count < data.Length)
			{
				byte[] trimmed = new byte[count];
				SystemUtils.CopyElements(data, 0, trimmed, 0, count);
				RaiseProgress(trimmed, entryName, processedBytes, (int)percent);
			}
			else
			{
				RaiseProgress(data, entryName, processedBytes, (int)percent);
			}
		}

		/// <summary>
		/// Each Raise method does nothing without an eventHandler, so by-reference flags keep the
		/// values they started with.
		/// </summary>
		protected internal virtual void RaiseProgress(byte[] data, string entryName, long processedBytes, int percent)
		{
			if (eventHandler != null)
			{
				eventHandler.ReadSpanBlock(data, entryName, processedBytes, percent);
			}
		}

		public void RaiseOverwritePrompt(string[] f, bool[] n)
		{
			if (eventHandler != null)
			{
				eventHandler.ReadSpanList(f, n);
			}
		}

		public void RaiseFileIssue(string message, int code, int fileIndex, string fileName, bool[] handled)
		{
			if (eventHandler != null)
			{
				eventHandler.ReadSpanEntry(message, code, fileIndex, fileName, handled);
			}
		}

		public void RaiseOperationStarting(int f, bool[] n)
		{
			if (eventHandler != null)
			{
				eventHandler.ReadSpanFlags(f, n);
			}
		}

		public void RaiseOperationEnded(int f)
		{
			if (eventHandler != null)
			{
				eventHandler.ReadSpanCode(f);
			}
		}

		protected internal string ToNativeSeparators(string f)
		{
			return f.Replace(ForwardSlash, PathSeparator);
		}

		/// <summary>
		/// Drops everything up to the last colon, then turns native separators into '/'. Example
		/// with '\\' as the separator: "C:\\dir\\a.txt" becomes "\\dir\\a.txt", then "/dir/a.txt".
		/// </summary>
		protected internal string ToArchiveSeparators(string f)
		{
			int colonIndex = f.LastIndexOf(':');
			if (colonIndex != -1)
			{
				f = StringHelper.Substring(f, colonIndex + 1);
			}
			return f.Replace(PathSeparator, ForwardSlash);
		}

		/// <summary>
		/// Examples: "/a" gives "/", "a.txt" gives "", "C:\\a.txt" keeps the separator after the
		/// drive and gives "C:\\", and "dir/a.txt" gives "dir".
		/// </summary>
		protected internal string GetDirectoryName(string f)
		{
			int separatorIndex = LastSeparatorIndex(f);
			if (separatorIndex == 0)
			{
				return StringHelper.Substring(f, 0, 1);
			}
			if (separatorIndex == -1)
			{
				return "";
			}
			if (separatorIndex > 1 && f[separatorIndex - 1] == ':')
			{
				return StringHelper.Substring(f, 0, separatorIndex + 1);
			}
			return StringHelper.Substring(f, 0, separatorIndex);
		}

		protected internal string UnescapeBrackets(string f)
		{
			return f.Replace("\\[", "[").Replace("\\]", "]");
		}

		/// <summary>
		/// Example: "dir\\sub/a.txt" gives "a.txt"; a name without separators is returned as it is.
		/// </summary>
		protected internal string GetFileNameOnly(string f)
		{
			int separatorIndex = LastSeparatorIndex(f);
			if (separatorIndex == -1)
			{
				return f;
			}
			return StringHelper.Substring(f, separatorIndex + 1);
		}

		/// <summary>
		/// Both '\\' and '/' count on every platform; the result is -1 when neither occurs.
		/// </summary>
		protected internal int LastSeparatorIndex(string f)
		{
			int backslashIndex = f.LastIndexOf('\\');
			int slashIndex = f.LastIndexOf('/');
			if (backslashIndex > slashIndex)
			{
				slashIndex = backslashIndex;
			}
			return slashIndex;
		}

		/// <summary>
		/// A subclass returns true to make CopyEntryData add up bytes read instead of asking an
		/// ICounter source.
		/// </summary>
		protected internal virtual bool UsesStreamPosition()
		{
			return false;
		}
	}
}
