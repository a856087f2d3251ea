/*
 * Moves data between a source and an archive, with each side either a caller-supplied RCD stream
 * or a file opened by path. Setters pick the source (path, byte array or stream) and the archive
 * (Target path or stream) and refuse to run while busy. Compress and Decompress then fire event 0
 * with a cancel flag, pass both streams and the input's tS() size to RDe.h or RDe.e, raise event 0
 * and call jClear(0). Status is reset to Ready and the streams are closed in a finally block,
 * whichever way the call ends.
 */
using br;
using System;
using System.IO;

namespace talvoria {
	internal sealed class Compressor:CompressBase,IEngineDispatch
	{
		private RCD sourceStream;

		private string fileComment="";

		private string sourceFile="";

		private byte[] sourceByteArray=RHH.kzw;

		public Compressor(object IOEngineObject, object eventDelegate):base(eventDelegate)
		{
			if (IOEngineObject is RAH)
			{
				FileTransfer = (RAH) IOEngineObject;
			}
		}

		/// <summary>
		/// Forwards the buffer and length to WriteData, aimed at the current Target and writeSink.
		/// </summary>
		public void Qd(byte[] buffer, int offset, int length)
		{
			WriteData(buffer, length, Target, writeSink);
		}

		public string GetSourceFile()
		{
			return sourceFile;
		}

		public void SetSourceFile(string src)
		{
			if (status == ActiveState.Busy)
				throwError(125, "Component is busy.");

			sourceFile = MakeFullPath(src);
		}

		public void SetArchive(byte[] src)
		{
			if (IsBusy())
				throwError(125, "Component is busy.");

			// Resetting first keeps an earlier source or comment from leaking into the new run;
			// Target is then emptied so the bytes act as the archive instead of a file path.
			ResetState();
			sourceBytes(src);
			Target = "";
		}

		public void SetSource(byte[] data)
		{
			if (IsBusy())
				throwError(125, "Component is busy.");

			ResetState();
			RCD newStream = new ByteStream(data);
			sourceByteArray = data;
			// The array is kept as well as the stream, so GetSource can hand back the same bytes
			// later.
			LoadSource(newStream);
		}

		public byte[] GetSource()
		{
			if (sourceByteArray == null)
				return RHH.kzw;

			return sourceByteArray;
		}

		/// <summary>
		/// Exposed properties
		/// </summary>
		protected internal override string IExecDispatch(RHB properties)
		{
			// For each named property, T() picks a read: the value is returned. Otherwise U() or
			// e() supplies the new value and "" is returned. Names that match neither branch go to
			// the base class.
			if (properties.w("writetoprogressevent"))
			{
				if (properties.T())
					return GetProgressEvent().ToString() ?? "";
                
				SetProgressEvent(properties.U());
				return "";
			}
			
			if (properties.w("FileComment"))
			{
				if (properties.T())
					return fileComment;

				fileComment = properties.e();
				return "";
			}

			return base.IExecDispatch(properties);
		}


    	protected internal bool IsDirectoryPath(string filename)
		{
			if (filename.Length == 0)
				return false;
			
			// For example, "logs/" gives true and "logs" gives false.
			char lastChar = filename[filename.Length - 1];
			return (lastChar == '/' || lastChar == '\\');
		}

		public void LoadSource(RCD source)
		{
			sourceStream = source;
		}

		public void LoadArchiveStream(RCD archive)
		{
			archiveSource = archive;
		}

		public void LoadDestStreamTo(RCD dest)
		{
			archiveStream = dest;
		}

		public void Compress()
		{
			RCD outStream = null;
			RCD inStream = null;

			if (IsBusy())
				throwError(125, "Component is busy.");

			bool[] breaking = new bool[1];
			// A handler can set breaking[0] to cancel; this happens before any file is opened, so
			// a cancel leaves nothing to close.
			DispatchEvent(0, breaking);
			if (breaking[0])
				return;

			if (archiveStream == null)
			{
				try {
					outStream = new RCB(Target);
				} catch (IOException) {
					throw new RBi(112, "Unable to write to specified archive file.");
				}
			}
			else
				outStream = archiveStream;
			
			if (sourceStream == null)
			{
				try {
					inStream = new RCH(sourceFile);
				} catch (IOException) {
					throw new RBi(111, "File "+sourceFile+" not found.");
				}
			}
			else
				inStream = sourceStream;

			try {
				status = ActiveState.Busy;
	    		size = inStream.tS();
				RDe.h(inStream, outStream, FileTransfer,size);
				throwEvent(0);
				jClear(0);
			} catch (IOException e) {
				throw new RBi(150, e.Message);
			} finally {
				status = ActiveState.Ready;
				try {
					// A supplied archive stream stays open for the caller unless
					// break_archive_stream is set; an RCB opened here is always closed.
					if (break_archive_stream || archiveStream == null)
					{
						if (outStream != null)
							outStream.tG();
					}
					if (inStream != null)
						inStream.tG();
				} catch (IOException) {}
			}
		}

		public void Decompress()
		{
			breaking=false;
			if (IsBusy())
				throwError(125, "Component is busy.");

			if (archiveSource == null && Target.Equals(""))
				throwError(119, "A valid archive stream or filename must be specified.");
			
			if (create_uncompressed_temp && sourceFile.Length == 0)
			{
				string defaultOutFileName = getTargetName(Target);
				// If the name from getTargetName is "backup", the output becomes
				// "backup.uncompressed"; names ending in ".Z" are passed to RHz.Nv with the index
				// of the last ".Z".
				defaultOutFileName = defaultOutFileName.EndsWith(".Z", StringComparison.Ordinal) ? RHz.Nv(defaultOutFileName, 0, defaultOutFileName.LastIndexOf(".Z", StringComparison.Ordinal)) : defaultOutFileName + ".uncompressed";
				sourceFile = sourceFile.Length == 0 ? defaultOutFileName : sourceFile;
			}

			RCD inStream = archiveSource;
			RCD outStream = null;

			try {
				if (inStream == null)
					inStream = new RCH(Target);
				// Without create_uncompressed_temp, outStream stays null when it is passed to
				// RDe.e.
				if (create_uncompressed_temp)
				{
					Dir(sourceFile);
					outStream = new RCB(sourceFile);
				}
			} catch (IOException ex) {
				throw new RBi(ex);
			}

			try {
				// Busy is set before the cancel check here, so a cancelled run still goes through
				// the finally block, which restores Ready and closes both streams.
				status = ActiveState.Busy;
				bool[] cancelled = new bool[1];
				DispatchEvent(0, cancelled);
				if (cancelled[0])
					return;

				size = inStream.tS();
                RDe.e(inStream, outStream, FileTransfer, size);
                throwEvent(0);
                jClear(0);
			} catch (IOException e) {
				throw new RBi(e);
			} finally {
				status = ActiveState.Ready;
				try {
					if (inStream != null)
						inStream.tG();
					if (outStream != null)
						outStream.tG();
				} catch (IOException) {}
			}
		}

		public void Reset()
		{
			// Only the source side and these settings are cleared here; archiveSource and
			// archiveStream are not touched.
			SetTarget("");
			set_compressed_secure_for_password(false);
			SetProgressEvent(false);
			SetOutputName("");
			breaking = false;
			sourceStream = null;
			sourceByteArray = RHH.kzw;
			sourceFile = "";
			fileComment = "";
		}

		protected internal override void Cleanup()
		{
		}
	}
}
