/*
 * A buffer, in memory or in a temporary file depending on whether a temp path is given, that one
 * coder writes and another then reads. Writes append and keep a running CRC-32 and byte count, and
 * reads start from the beginning and advance readPosition. GetReadPosition returns bytes written,
 * and GetReadLength returns the declared length when it is positive. Close releases the file and
 * memory and rewinds.
 */
namespace Ixvazo;

using System;
using System.IO;
/*
 * It is a input/output stream.
 */
sealed partial class TempBackedStream:IReadableStream, IWritableStream{
	private long written;
	private long readPosition;
	private long declaredLength;
	private Crc32Calculator crc= new Crc32Calculator();
	private ByteBuffer2 memory;
	private FileAccessor file;
	private FilePath tempFile;
	private FilePath tempDirectory;
	private bool useTempFile;
	private ReaderStream readStream;
	private WriterStream writeStream;
	/// <summary>
	/// A null or empty path keeps all data in memory. Otherwise a temp file is created in that
	/// directory on first access.
	/// </summary>
	public TempBackedStream(string b){
		if (b != null && b.Length > 0){
			this.tempDirectory=new FilePath(b);
			this.useTempFile=true;
		}else{
			this.memory=new ByteBuffer2();
			this.useTempFile=false;
		}
	}
	public FileAccessor GetTempFile(){
		if (this.useTempFile && this.file == null) {
			this.file=CreateTempFile(this.tempDirectory);
		}
		return this.file;
	}
	private FileAccessor CreateTempFile(FilePath b){
		try{
			this.tempFile=FilePath.CreateTempFile("sevenzTemp", "tmpfile", b);
			return new FileAccessor(this.tempFile, "rw");
		}catch(IOException d){
			throw new PgpException(d);
		}
	}
	/// <summary>
	/// Returns 0, never -1, when no data is left. A read at readPosition 0 first seeks the file to
	/// the start, so reading after writing begins at byte 0; later reads continue from the file
	/// pointer.
	/// </summary>
	public int Read(byte[] b, int c, int d){
		long e=-1;
		if (this.useTempFile){
			try{
				if(this.readPosition <= 0){
					GetTempFile().SeekTo(0);
				}
				e=GetTempFile().ReadInto(b, c, d);
			}catch(IOException o){
				throw new PgpException(o);
			}
		}else{
			long f=memory.GetLength()-this.readPosition;
			if(f > 0){
				e=Math.Min(f, (long)d);
				if(e > 0){
					// Slice is given start and end offsets, not a length.
					byte[] i=this.memory.Slice((int)this.readPosition, (int)(this.readPosition+e));
					for(int n=0;n<e;n++){
						b[c+n] = i[n];
					}
				}
			}
		}
		if(e > 0){
			this.readPosition=this.readPosition+e;
		}
		if(e < 0){
			return 0;
		}
		return (int)e;
	}
	public void Write(byte[] b, int c, int d){
		if (this.useTempFile) {
			try{
				GetTempFile().WriteRange(b, c, d);
			}catch(IOException e){
				throw new PgpException(e);
			}
		}else{
			try{
				// Append receives start and end offsets. Any failure while appending is reported
				// as error 153, asking for a temp path.
				memory.Append(b, c, c+d);
			}catch(Exception){
				throw new PgpException(153,"Out of memory, please set TempPath config.");
			}
		}
		this.written=(written+d);
		this.crc.Update(b, (uint)c, (uint)d);
	}
	internal int ReadByte(){
		int b=-1;
		if(this.useTempFile){
			try{
				if(this.readPosition <= 0){
					GetTempFile().SeekTo(0);
				}
				b=GetTempFile().ReadSingleByte();
			}catch(IOException c){
				throw new PgpException(c);
			}
		}else if (this.readPosition >= 0 && this.readPosition < this.memory.GetLength()) {
			b=memory.GetByte((int)readPosition) & 255;
		}else{
			b=-1;
		}
		if(b > -1){
			this.readPosition++;
		}
		if(b<0){
			return -1;
		}
		return b;
	}
	internal void WriteByte(int b){
		if (this.useTempFile) {
			try{
				GetTempFile().WriteSingleByte(b);
			}catch(IOException c){
				throw new PgpException(c);
			}
		}else{
			this.memory.Append((byte)b);
		}
		this.written=(written+1);
		this.crc.Update((byte)b);
	}
	/// <summary>
	/// Returns the bytes written, not the read offset; GetReadPosition2 gives the read offset.
	/// </summary>
	public long GetReadPosition() {
		return this.written;
	}
	public int ReadWriteCode() {
		return (int)this.crc.GetValue();
	}
	public void Close(){
		if (this.file != null){
			try{
				this.file.Close();
				this.file=null;
				this.tempFile.Delete();
				this.tempFile=null;
			}catch(IOException b){
				throw new PgpException(b);
			}
		}
		if (memory != null){
			memory.Clear();
		}
		this.readPosition=0;
	}
	/// <summary>
	/// A zero or negative declared length falls back to the written count.
	/// </summary>
	public long GetReadLength() {
		if (declaredLength > 0){
			return declaredLength;
		}
		return written;
	}
	public void SetWriteLength(long b){
		this.declaredLength=b;
	}
	/// <summary>
	/// Works only in memory mode.
	/// </summary>
	public byte[] GetBuffer() {
		if (this.useTempFile){
			throw new PgpException("Not to support get buffer when it uses temp file.");
		}
		return this.memory.ToByteArray();
	}
	public byte[] GetMemoryBytes() {
		if (this.memory != null){
			return this.memory.GetBuffer();
		}
		return null;
	}
	/// <summary>
	/// The wrapper is created once and the same object is returned on later calls.
	/// </summary>
	public ByteStream2 OpenReadStream(){
		if (this.readStream == null){
			this.readStream=new ReaderStream(this);
		}
		return (ByteStream2)(Stream)this.readStream;
	}
	public ByteStream2 OpenWriteStream(){
		if (this.writeStream == null) {
			this.writeStream=new WriterStream(this);
		}
		return (ByteStream2)(Stream)this.writeStream;
	}
	public long GetReadPosition2(){
		return this.readPosition;
	}
	public void Flush(){

	}
}
