/*
 * Supplies per-entry settings and data from a ZipArchive to the archive writer. Method number,
 * level and password string come from the entry when set and from archive-wide values otherwise.
 * Written chunks and progress are forwarded to the archive. A byte-array store keyed by string
 * lets entries with the same password share bytes.
 */
namespace Ixvazo;


sealed class UpdateCallback:IStreamSource, IByteStore{
	private ZipArchive archive;
	private BinaryDictionary binaries= new BinaryDictionary();
	public UpdateCallback(ZipArchive a){
		this.archive=a;
	}
	/// <summary>
	/// An out-of-range index, or an entry value of -1, falls back to the archive-wide
	/// GetCompressionLevel() value.
	/// </summary>
	public int GetItemIndex(int a){
		if(a >= 0 && a < this.archive.Entries().GetCount()){
			int b=((ArchiveEntry2)this.archive.Entries().Get(a)).GetEntryIndex();
			if(b != -1){
				return b;
			}
		}
		return this.archive.GetCompressionLevel();
	}
	/// <summary>
	/// Entry group ids 1 to 5 are used as the level. Anything else, such as 0 or 9, falls back to
	/// the archive's IsReady value.
	/// </summary>
	public int GetCompressionLevel(int a){
		if(a >= 0 && a < this.archive.Entries().GetCount()){
			ArchiveEntry2 b=(ArchiveEntry2)this.archive.Entries().Get(a);
			if(b != null){
				int c=b.GetGroupId();
				if(c>0 && c<=5){
					return c;
				}
			}
		}
		return ((ArchiveComponentBase)this.archive).IsReady();
	}
	public bool IsCreatingArchive(){
		return this.archive.GetFlatten();
	}
	public bool IsAborted(){
		return this.archive.GetPreserveTimes();
	}
	public bool IsNewArchive(){
		return this.archive.GetEncryptFlag();
	}
	/// <summary>
	/// Data is passed on only in stream mode; otherwise the archive gets an empty notification. A
	/// true GetRecordFile after the wait aborts with EntryAbortException.
	/// </summary>
	public void WriteChunk(byte[] a, int b, int c){
		if(this.archive != null){
			if(((ArchiveComponentBase)this.archive).IsStreamEnabled()){
				this.archive.WriteChunk(a, b, c);
			}else{
				this.archive.WriteChunk(null, 0, 0);
			}
			this.archive.WaitForTimeout(0);
			if(((ArchiveComponentBase)this.archive).GetRecordFile()){
				throw new EntryAbortException("User aborted.");
			}
		}
	}
	/// <summary>
	/// The abort check comes before counting, so an aborted chunk is not added to progress.
	/// </summary>
	public void ReportProgress(byte[] a, int b, int c){
		if(this.archive != null){
			if(((ArchiveComponentBase)this.archive).GetRecordFile()){
				throw new EntryAbortException("User aborted.");
			}
			this.archive.SetBytesProcessed(this.archive.GetBytesProcessed()+c);
		}
	}
	public ByteStream2 GetStream(int a){
		if(this.archive != null){
			return this.archive.OpenEntryStream(a);
		}
		return null;
	}
	public bool HasName(int a){
		string b=GetItemPath(a);
		return b != null && b.Length>0;
	}
	/// <summary>
	/// Returns the entry's group name when it is non-empty, else the archive comment. CoderFactory
	/// uses this string as the AES password.
	/// </summary>
	public string GetItemPath(int a){
		if(a >= 0 && a < this.archive.Entries().GetCount()){
			ArchiveEntry2 b=(ArchiveEntry2)this.archive.Entries().Get(a);
			if(b != null){
				string c=b.GetGroupName();
				if(c != null && c.Length > 0){
					return c;
				}
			}
		}
		return this.archive.GetComment();
	}
	public void SetBinary(string a, byte[] b){
		binaries.Add(a, b);
	}
	public byte[] GetBinary(string a){
		return binaries.Get(a);
	}
}
