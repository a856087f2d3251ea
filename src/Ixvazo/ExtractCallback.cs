/*
 * Drives extraction of a ZipArchive. It keeps a selection flag per entry and decides for each
 * entry whether data goes to a file, to the archive's stream events, or nowhere. It finishes each
 * entry by checking its CRC and applying time and attributes, and keeps progress totals on the
 * archive. The extractor calls GetStream, then WriteData per chunk, then SetOperationResult;
 * entryStream and targetFile carry the current entry between those calls.
 */
namespace Ixvazo;

using System;
using System.IO;

sealed class ExtractCallback:IStreamSink, IByteStore{
	private ZipArchive archive;
	private BinaryDictionary binaries= new BinaryDictionary();
	private BoolList selection= new BoolList();
	/// <summary>
	/// Every entry starts unselected. The list length matches the entry count at construction.
	/// </summary>
	public ExtractCallback(ZipArchive b){
		this.archive=b;
		for(int c=0;c<b.Entries().GetCount();c++){
			selection.Add(false);
		}
	}
	public void SelectAll(){
		for(int b=0;b<this.archive.Entries().GetCount();b++){
			selection.Set(b,true);
		}
	}
	public void SetSelected(int b, bool c){
		selection.Set(b,c);
	}
	public bool IsSelected(int b){
		return selection.Get(b);
	}
	public void ReportTotals(){
		this.archive.SetTotalSize(0);
		this.archive.SetBytesProcessed(0);
		for(int b=0;b<this.archive.Entries().GetCount();b++){
			ArchiveEntry2 c=(ArchiveEntry2)this.archive.Entries().Get(b);
			if(selection.Get(b)){
				this.archive.SetTotalSize(((ArchiveComponentBase)this.archive).IsLegacyPlatformSecurity()+c.GetSize());
			}
		}
	}
	/// <summary>
	/// f[0] starts as "skip" for unselected entries, and the starting event may flip it. A selected
	/// entry the event skips has its size counted as processed. An unselected entry the event
	/// un-skips is counted and then extracted. When c is true only its directories are created and
	/// null is returned. Otherwise a FileOutputStream is returned, unless stream mode routes data
	/// through WriteData.
	/// </summary>
	public ByteStream2 GetStream(int b, bool c){
		ArchiveEntry2 d=(ArchiveEntry2)this.archive.Entries().Get(b);
		bool e=!selection.Get(b);
		bool[] f=new bool[]{e};
		this.archive.RaiseOperationStarting(b, f);
		if(f[0]){
			if(!e){
				this.archive.SetBytesProcessed(this.archive.GetBytesProcessed()+d.GetSize());
			}
			return null;
		}
		if(e){
			this.archive.SetBytesProcessed(this.archive.GetBytesProcessed()+d.GetSize());
		}
		// Legacy mode drops the folder part, keeping only the file name.
		if(this.archive.IsLegacyPlatformSecurity()){
			d.SetFilePath(this.archive.GetFileNameOnly(d.GetFilePath()));
		}
		if(c){
			if(d.GetFilePath().Length>0 && ((ArchiveComponentBase)this.archive).IsWriteToFile()){
				string g=((ArchiveBase)this.archive).GetBaseDirectory()+d.GetFilePath();
				// Checked before any directory is created. A path that resolves outside the base
				// throws.
				EnsureWithinBase(((ArchiveBase)this.archive).GetBaseDirectory(), g);
				if(!new FilePath(g).Exists() && !new FilePath(g).CreateDirectories()){
					this.archive.ThrowError(113, "Failed to create necessary directories.");
				}
			}
		}else{
			if(((ArchiveComponentBase)this.archive).IsStreamEnabled()){
				return null;
			}
			targetFile=PrepareTargetFile(b);
			if(targetFile != null){
				try{
					entryStream=new FileOutputStream(targetFile);
					this.archive.WriteEntry(b, null, 0, 0);
					return entryStream;
				}catch(FileNotFoundException k){
					throw new PgpException(k);
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Returns null when overwrite is declined. ConfirmOverwrite may replace d[0], so the final
	/// path is read back from the array.
	/// </summary>
	private FilePath PrepareTargetFile(int b){
		string c=((ArchiveEntry2)this.archive.Entries().Get(b)).GetFilePath();
		if(!c.Equals("") && (((ArchiveComponentBase)this.archive).IsWriteToFile())){
			string e=((ArchiveBase)this.archive).GetBaseDirectory();
			c=e+c;
			EnsureWithinBase(e, c);
		}
		this.archive.EnsureDirectory(c);
		string[] d=new string[1];
		d[0]=c;
		try{
			if(!this.archive.ConfirmOverwrite(d, b, false)){
				return null;
			}
		}catch(IOException f){
			throw new PgpException(f);
		}
		c=d[0];
		return new FilePath(c);
	}
	/// <summary>
	/// Both paths are made absolute and stripped of trailing separators, and an empty base means
	/// the current directory. The target must equal the base or start with the base plus a
	/// separator. With base "/out", "/out/a" passes, while "/out/../etc" and "/outer" throw. The
	/// comparison is ordinal and so case-sensitive.
	/// </summary>
	private static void EnsureWithinBase(string b, string c){
		string d=System.IO.Path.GetFullPath((b == null || b.Length == 0) ? "." : b).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
		string e=System.IO.Path.GetFullPath(c).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
		if(!e.Equals(d, StringComparison.Ordinal) && !e.StartsWith(d+System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal)){
			throw new PgpException("Entry path is outside the extraction folder.");
		}
	}
	private ByteStream2 entryStream;
	private FilePath targetFile;
	/// <summary>
	/// e bytes of entry b are counted when a file is open or stream mode is on. After the chunk is
	/// handed on, a true GetRecordFile aborts: the entry stream is released, the partial target
	/// file is deleted and EntryAbortException is thrown.
	/// </summary>
	public void WriteData(int b, byte[] c, int d, int e){
		if(this.archive != null){
			if(entryStream != null || ((ArchiveComponentBase)this.archive).IsStreamEnabled()){
				this.archive.SetBytesProcessed(this.archive.GetBytesProcessed()+e);
			}
			if(selection.Get(b)){
				if(((ArchiveComponentBase)this.archive).IsStreamEnabled()){
					this.archive.WriteEntry(b, c, d, e);
				}else{
					this.archive.WriteEntry(b, null, 0, 0);
				}
			}
			this.archive.WaitForTimeout(0);
			if(((ArchiveComponentBase)this.archive).GetRecordFile()){
				if(entryStream != null){
					try{
						entryStream.hA();
						entryStream.ou();
					}catch(IOException f){
						throw new PgpException(f);
					}
				}
				if(targetFile != null){
					targetFile.Delete();
				}
				throw new EntryAbortException("User aborted.");
			}
		}
	}
	public void SetOperationResult(int b, int c){
		if(entryStream != null){
			try{
				entryStream.hA();
				entryStream.ou();
				entryStream=null;
			}catch(IOException g){
				throw new PgpException(g);
			}
		}
		ArchiveEntry2 d=(ArchiveEntry2)this.archive.Entries().Get(b);
		// Runs only for entries written to a file and not aborted.
		if(targetFile != null && !((ArchiveComponentBase)this.archive).GetRecordFile()){
			// The expected CRC is the low 32 bits of GetStartPosition, and zero skips the check.
			// For 4294967297 the expected value is 1, and any other c throws.
			int e=(int)(d.GetStartPosition()&4294967295);
			if(e != 0 && e != c){
				throw new PgpException("The CRC check is incorrect.");
			}
			if(this.archive.UpdateDelayClock()){
				try{
					long f=d.GetLastModifiedTime();
					// A zero time leaves the file date unchanged. A failure is reported as issue
					// 128 rather than thrown.
					if(f != 0){
						f=TimeConverter.ToUnixMillis(f);
						if(!targetFile.SetLastModified(f)){
							this.archive.ReportFileIssue("Unable to set file date.", 128, b, d.GetFilePath());
						}
					}
				}catch(Exception){
					this.archive.ReportFileIssue("Unable to set file date.", 128, b, d.GetFilePath());
				}
			}
			try{
				this.archive.SetFileAttributes(targetFile, d.GetUserId());
			}catch(IOException k){
				throw new PgpException(k);
			}
			targetFile=null;
		}
		this.archive.RaiseOperationEnded(b);
	}
	/// <summary>
	/// Returns the archive comment for every index.
	/// </summary>
	public string GetItemPath(int b){
		return this.archive.GetComment();
	}
	/// <summary>
	/// Byte arrays are stored per string key, which is how entries share them through IByteStore.
	/// </summary>
	public void SetBinary(string b, byte[] c){
		binaries.Add(b,c);
	}
	public byte[] GetBinary(string b){
		return binaries.Get(b);
	}
}
