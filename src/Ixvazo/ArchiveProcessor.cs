/*
 * Compresses one input through Bzip2DeflateStream and extracts data read through BZip2InputStream,
 * using the base class for overwrite checks, progress and errors. CompressFiles and IsWriteToFile
 * read inputStream or the file at archivePath and write to outputStream or archiveFileName. For
 * extraction, EnsureReader creates the reader from archiveStream or archiveFileName. GetDelay
 * reads one stream header per entry, GetBytesProcessed extracts one entry, and StartTimeoutClock
 * repeats this while IsReady reports more data. Each entry is written to the name from
 * BuildOutputName through CopyEntryData, and entryIndex numbers the entries for naming and
 * merging.
 */
using System;

namespace Ixvazo
{
	internal sealed class ArchiveProcessor : ArchiveComponentBase, IChunkSink
	{
		/// <summary>
		/// Set to 0 when a new reader is created and raised by one after each extraction; it
		/// numbers output names and decides when merging appends.
		/// </summary>
		private int entryIndex;

		/// <summary>
		/// Set once the header of the current entry has been read. RunExtraction clears it so the
		/// next GetDelay reads the next header.
		/// </summary>
		private bool opened;
		private bool mergeExtractedData;
		private ByteStream2 inputStream;
		private BZip2InputStream reader;

		/// <summary>
		/// Block size handed to Bzip2DeflateStream; Reset restores this default of 9.
		/// </summary>
		private int blockSize = 9;
		private string archivePath = "";
		private string namePrefix = "";
		private byte[] archiveData = SecurityProvider.EmptyBytes;


		/// <summary>
		/// eventHandler is set only when f is a ProgressBase; n goes to the base class.
		/// </summary>
		public ArchiveProcessor(object f, object n) : base(n)
		{
			if (f is ProgressBase)
			{
				eventHandler = (ProgressBase)f;
			}
		}

		protected internal override string ApplyConfigProperty(ConfigProperty f)
		{
			if (f.IsNamed("writetoprogressevent"))
			{
				if (f.IsValueless())
				{
					return IsStreamEnabled().ToString();
				}
				SetStreamEnabled(f.GetBooleanValue());
				return "";
			}
			else if (f.IsNamed("BlockSize"))
			{
				if (f.IsValueless())
				{
					return blockSize.ToString();
				}
				blockSize = f.GetIntValue();
				return "";
			}
			else if (f.IsNamed("MergeExtractedData"))
			{
				if (f.IsValueless())
				{
					return mergeExtractedData.ToString();
				}
				mergeExtractedData = f.GetBooleanValue();
				return "";
			}
			return base.ApplyConfigProperty(f);
		}

		public string GetArchivePath()
		{
			return archivePath;
		}

		public void SetArchivePath(string f)
		{
			if (operationState == 2)
			{
				ThrowError(125, "Component is busy.");
			}
			// Blocked only while compressing, not while extracting; the path is stored with native
			// separators.
			archivePath = ToNativeSeparators(f);
		}

		public void SetInputStream(ByteStream2 f)
		{
			inputStream = f;
		}

		/// <summary>
		/// Closing drops the current reader so the next read opens the new file.
		/// </summary>
		public override void SetArchiveFile(string f)
		{
			base.SetArchiveFile(f);
			CloseArchive();
		}

		public void SetArchiveData(byte[] f)
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			base.GetCharsetModeValue();
			LoadArchiveBytes(f);
			archiveFileName = "";
		}

		/// <summary>
		/// The bytes become the compression input and are kept in archiveData for GetRecordFile.
		/// </summary>
		public void OpenFromBytes(byte[] f)
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			base.GetCharsetModeValue();
			ByteStream2 lF = new ByteArrayDataSource(f);
			archiveData = f;
			SetInputStream(lF);
		}

		public byte[] GetRecordFile()
		{
			if (archiveData == null)
			{
				return SecurityProvider.EmptyBytes;
			}
			return archiveData;
		}

		public void SetArchiveStream(ByteStream2 f)
		{
			archiveStream = f;
			CloseArchive();
		}

		public void SetOutputStream(ByteStream2 f)
		{
			outputStream = f;
		}

		public string AttachCurrentThread()
		{
			return namePrefix;
		}

		/// <summary>
		/// Adds a trailing separator: "out" becomes "out" plus PathSeparator, while "" stays empty.
		/// </summary>
		public void SetNamePrefix(string f)
		{
			namePrefix = ToNativeSeparators(f);
			if (!f.Equals("") && !EndsWithSeparator(f))
			{
				namePrefix += PathSeparator;
			}
		}

		public void CompressFiles()
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			abortRequested = false;
			RunCompression(false);
		}

		/// <summary>
		/// Same as CompressFiles but passes true, which skips the overwrite confirmation in
		/// CheckTarget and is handed to the FileOutputStream constructor.
		/// </summary>
		public void IsWriteToFile()
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			abortRequested = false;
			RunCompression(true);
		}

		/// <summary>
		/// Extracts every remaining entry, then closes the reader and ignores close errors.
		/// </summary>
		public void StartTimeoutClock()
		{
			ThrowPendingErrors();
			EnsureReader();
			ThrowPendingErrors();
			abortRequested = false;
			while (IsReady())
			{
				GetDelay();
				GetBytesProcessed();
			}
			try
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Extracts one entry. Afterwards the state is idle when more data remains, or finished
		/// with the reader closed.
		/// </summary>
		public void GetBytesProcessed()
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			abortRequested = false;
			GetDelay();
			RunExtraction();
			if (IsReady())
			{
				operationState = 0;
				return;
			}

			operationState = 1;
			if (reader != null)
			{
				reader.Close();
			}
		}

		public void Reset()
		{
			SetArchiveFile("");
			SetOverwriteAll(false);
			SetStreamEnabled(false);
			SetNamePrefix("");
			ParseLong("");
			abortRequested = false;
			opened = false;
			entryIndex = 0;
			inputStream = null;
			archivePath = "";
			blockSize = 9;
			archiveData = SecurityProvider.EmptyBytes;
		}

		/// <summary>
		/// reader is set to null even when Close throws, so a failed close is not attempted again;
		/// the error is wrapped in a PgpException.
		/// </summary>
		protected internal override void CloseArchive()
		{
			if (reader != null)
			{
				try
				{
					reader.Close();
					return;
				}
				catch (Exception f)
				{
					throw new PgpException(f);
				}
				finally
				{
					reader = null;
				}
			}
		}

		/// <summary>
		/// Errors from creating the reader are swallowed here, so a missing or unreadable source
		/// simply gives false.
		/// </summary>
		public bool IsReady()
		{
			try
			{
				EnsureReader();
			}
			catch (PgpException)
			{
			}
			if (reader == null)
			{
				return false;
			}
			return reader.HasMoreData();
		}

		/// <summary>
		/// The header is read only once per entry, as guarded by opened. On failure the reader is
		/// closed only when it was made from a file (no archiveStream), then dropped so the next
		/// call starts again.
		/// </summary>
		public void GetDelay()
		{
			if (GetConfiguration())
			{
				ThrowError(125, "Component is busy.");
			}
			if (archiveStream == null && archiveFileName.Equals(""))
			{
				ThrowError(119, "A valid archive filename must be specified.");
			}
			if (!opened)
			{
				try
				{
					EnsureReader();
					if (IsReady())
					{
						reader.ReadStreamHeader();
					}
					opened = true;
				}
				catch (PgpException f)
				{
					if (reader != null)
					{
						if (archiveStream == null)
						{
							reader.Close();
						}
						reader = null;
					}
					throw f;
				}
			}
		}

		/// <summary>
		/// IChunkSink callback from the deflate stream while streaming. The offset n is not used,
		/// and progress carries the current bytesProcessed.
		/// </summary>
		public void WriteChunk(byte[] f, int n, int t)
		{
			ReportProgress(f, t, archiveFileName, bytesProcessed);
		}

		/// <summary>
		/// The handler can cancel before anything opens. Input comes from inputStream or the file
		/// at archivePath, and output goes to outputStream or archiveFileName. The finally block
		/// always leaves the state finished.
		/// </summary>
		private void RunCompression(bool f)
		{
			bytesProcessed = 0L;
			ByteStream2 lF = inputStream;
			ByteStream2 lF2 = outputStream;
			Bzip2DeflateStream lF3 = null;

			try
			{
				bool[] arrayOfBoolean;
				RaiseOperationStarting(0, arrayOfBoolean = new bool[1]);
				if (arrayOfBoolean[0])
				{
					return; // Cancelled by the event handler
				}
				CheckTarget(f);
				if (lF == null)
				{
					lF = new FileInputStream(archivePath);
				}
				totalSize = lF.op();
				operationState = 2;
				if (lF2 == null)
				{
					lF2 = archiveFileName.Equals("") ? null : new FileOutputStream(archiveFileName, f);
				}
				// This component is passed as the sink only when streaming, so compressed chunks
				// reach progress events through WriteChunk. Otherwise progress is raised per input
				// chunk with no data.
				lF3 = new Bzip2DeflateStream(lF2, blockSize, streamEnabled ? this : null);
				byte[] arrayOfByte = new byte[BufferSize2];
				int bytesRead;
				while ((bytesRead = lF.Read(arrayOfByte, 0, BufferSize2)) > 0 && !abortRequested)
				{
					bytesProcessed += bytesRead;
					if (!streamEnabled)
					{
						ReportProgress(null, 0, archiveFileName, bytesProcessed);
					}
					lF3.Write(arrayOfByte, 0, bytesRead);
					WaitForTimeout(0);
				}
				lF.ou();
				lF3.Close();
				// An output stream opened here is always closed; a caller-supplied one is closed
				// only when closeStreamAfterCompress is set.
				if (outputStream == null || closeStreamAfterCompress)
				{
					if (lF2 != null)
					{
						lF2.ou();
					}
				}
				if (abortRequested && deleteOnAbort)
				{
					(new FilePath(archiveFileName)).Delete();
					abortRequested = false;
				}
				RaiseOperationEnded(0);
				WaitForTimeout(0);
			}
			catch (Exception ex)
			{
				try
				{
					if (lF != null)
					{
						lF.ou();
					}
					if (lF2 != null)
					{
						lF2.ou();
					}
					if (lF3 != null)
					{
						lF3.Close();
					}
				}
				catch (Exception)
				{
				}
				HandleException(ex);
			}
			finally
			{
				operationState = 1;
			}
		}

		/// <summary>
		/// While the OperationStarting handler runs, archivePath holds the output name, so the
		/// handler can read or replace it. A case-insensitive change makes the name be rebuilt, and
		/// the finally block restores the original.
		/// </summary>
		private void RunExtraction()
		{
			if (archiveStream == null && archiveFileName.Equals(""))
			{
				ThrowError(119, "A valid archive stream or filename must be specified.");
			}
			string text = archivePath;
			string outputName = BuildOutputName();
			archivePath = outputName;
			try
			{
				bytesProcessed = 0L;
				EnsureReader();
				totalSize = reader.GetTotalLength();
				if (IsReady())
				{
					reader.BeginStream(false);
				}
				operationState = 3;
				bool[] arrayOfBoolean;
				string pathBeforeEvent = archivePath;
				RaiseOperationStarting(entryIndex, arrayOfBoolean = new bool[1]);
				if (!StringHelper.EqualsIgnoreCase(archivePath, pathBeforeEvent))
				{
					outputName = BuildOutputName();
				}
				bool skipEntry = arrayOfBoolean[0];
				// A skipped entry or a refused write still drains the reader so it moves past that
				// entry.
				if (skipEntry)
				{
					DrainReader();
				}
				else
				{
					long startTime = TimeConverter.ToUnixMillis(DateTime.Now.Ticks);
					// Appends only for the second and later entries when mergeExtractedData is
					// set; the written file's time is the current time.
					if (!CopyEntryData(outputName, outputName, reader, startTime, 0, entryIndex != 0 && mergeExtractedData))
					{
						DrainReader();
					}
				}
				if (!abortRequested && !skipEntry)
				{
					RaiseOperationEnded(entryIndex);
					WaitForTimeout(0);
				}
				entryIndex++;
			}
			catch (Exception f)
			{
				try
				{
					if (reader != null)
					{
						reader.Close();
					}
					reader = null;
				}
				catch (Exception)
				{
				}
				HandleException(f);
			}
			finally
			{
				archivePath = text;
				operationState = 1;
				opened = false;
			}
		}

		private bool EndsWithSeparator(string f)
		{
			if (f.Length == 0)
			{
				return false;
			}
			char c = f[f.Length - 1];
			return c == '/' || c == '\\';
		}

		/// <summary>
		/// Comparing absolute paths stops compressing a file into itself. With inputStream set,
		/// sourcePath is "" and never matches.
		/// </summary>
		private void CheckTarget(bool f)
		{
			if (!archiveFileName.Equals(""))
			{
				if (!f)
				{
					string[] names = new string[]{archiveFileName};
					ConfirmOverwrite(names, 0, false);
					archiveFileName = names[0];
				}
				string text = (new FilePath(archiveFileName)).GetAbsolutePath();
				string sourcePath = (inputStream == null) ? (new FilePath(archivePath)).GetAbsolutePath() : "";
				if (text.Equals(sourcePath))
				{
					ThrowError(112, "File cannot be compressed to itself.");
				}
			}
		}

		private void DrainReader()
		{
			if (reader != null)
			{
				// Reads and discards single bytes until ou-style end, where ReadByte returns -1.
				while (reader.ReadByte() != -1)
				{
				}
			}
		}

		/// <summary>
		/// A supplied archiveStream takes precedence over the file name. With neither present,
		/// reader stays null. entryIndex and opened are reset only when a new reader is actually
		/// created.
		/// </summary>
		private void EnsureReader()
		{
			if (reader == null)
			{
				try
				{
					if (archiveStream != null)
					{
						reader = new BZip2InputStream(archiveStream);
						reader.SetCloseSource(closeStreamAfterExtract);
					}
					else if (!archiveFileName.Length.Equals(0))
					{
						FilePath lF = new FilePath(archiveFileName);
						reader = new BZip2InputStream(new FileInputStream(archiveFileName), lF.SizeInBytes);
					}
				}
				catch (System.IO.IOException f)
				{
					try
					{
						if (reader != null)
						{
							reader.Close();
						}
					}
					catch (Exception)
					{
					}
					throw new PgpException(f);
				}
				entryIndex = 0;
				opened = false;
			}
		}

		/// <summary>
		/// Examples: prefix "" and archivePath "x.txt" give "x.txt". Prefix "out/", archivePath ""
		/// and archive "data.BZ2" give "out/data" for entry 0 and "out/2_data" for entry 2 unless
		/// merging. A bare archivePath with a prefix gives "out/x.txt" without numbering. An empty
		/// result becomes "noname".
		/// </summary>
		private string BuildOutputName()
		{
			if (namePrefix.Length == 0 && archivePath.Length == 0)
			{
				return "";
			}
			string text = "";
			if (namePrefix.Length > 0)
			{
				EnsureDirectory(namePrefix);
				text = namePrefix;
			}
			string directoryName = GetDirectoryName(archivePath);
			if (namePrefix.Length == 0 && archivePath.Length > 0)
			{
				text += archivePath;
			}
			else
			{
				bool isBareFileName = directoryName.Length == 0 && archivePath.Length > 0;
				string fileName = GetFileNameOnly(isBareFileName ? archivePath : archiveFileName);
				if (fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".bz2", StringComparison.Ordinal))
				{
					fileName = StringHelper.Substring(fileName, 0, fileName.Length - 4);
				}
				if (entryIndex > 0 && !isBareFileName && !mergeExtractedData)
				{
					text = text + Convert.ToString(entryIndex) + "_";
				}
				text += fileName;
			}
			if (text.Length == 0)
			{
				text = "noname";
			}
			return text;
		}
	}
}
