/*
 * Base for every coder in a folder pipeline. It holds the coder's CoderInfo, numbered input and
 * output stream slots sized from that info, and an optional password. FolderCodec fills the slots,
 * calls Execute and then ValidateOutputs. Create maps a method id and a direction to a concrete
 * coder and applies the stored properties to it.
 */
namespace Ixvazo;


abstract class CoderBase{
	CoderInfo info;
	protected internal DecoderList InStreams=new DecoderList();
	protected internal OutStreamList OutStreams=new OutStreamList();
	protected internal string Password;
	protected internal CoderBase(CoderInfo b){
		this.SetInfo(b);
	}
	protected internal CoderBase(long c){
		CoderInfo b=CoderInfo.FromId(c);
		if(b == null){
			throw new PgpException("Not supported coder id:"+c.ToString());
		}
		this.SetInfo(b);
	}
	/// <summary>
	/// Sets the slot counts from the info, so every constructor runs it before any stream is
	/// attached.
	/// </summary>
	public void SetInfo(CoderInfo b) {
		this.info = b;
		this.OutStreams.SetCount(b.NumOutStreams);
		this.InStreams.SetCount(b.NumInStreams);
	}
	public CoderInfo GetInfo() {
		return this.info;
	}
	public virtual void SetInStream(int b, IReadableStream c) {
		this.InStreams.Set(b, c);
	}
	public virtual void SetOutStream(int b, IWritableStream c) {
		this.OutStreams.Set(b, c);
	}
	public IWritableStream GetOutStream(int b) {
		return this.OutStreams.GetOutStream(b);
	}
	public IReadableStream GetInStream(int b) {
		return this.InStreams.GetDecoder(b);
	}
	public abstract void Execute();
	/// <summary>
	/// Throws when an output has a positive length that the coder did not reach. For a
	/// TempBackedStream, GetReadLength is the declared unpack size (or the bytes written when none
	/// is declared) and GetReadPosition is the bytes written. A declared 500 with 480 written
	/// therefore fails.
	/// </summary>
	public void ValidateOutputs() {
		for (int i = 0; i < this.OutStreams.GetCount(); i++) {
			IWritableStream localFjt = this.OutStreams.GetOutStream(i);
			long l1 = localFjt.GetReadLength();
			if ((l1 > 0L) && (localFjt.GetReadPosition() < l1)) {
				throw new PgpException("Code error");
			}
		}
	}
	public virtual byte[] GetProperties() {
		return new byte[0];
	}
	public virtual void SetProperties(byte[] b){

	}
	public virtual bool NeedsPassword(){
		return false;
	}
	public virtual void SetPassword(string b){
		this.Password=b;
	}
	/// <summary>
	/// A null list counts as one stream.
	/// </summary>
	public int OutStreamCount(){
		if (this.OutStreams == null) {
			return 1;
		}
		return this.OutStreams.GetCount();
	}
	int InStreamCount(){
		if (this.InStreams == null) {
			return 1;
		}
		return this.InStreams.GetCount();
	}
	/// <summary>
	/// When c is true an encoder is chosen. Ids are compared against the MethodIds values. Ppmd
	/// (197633) and unmatched ids return null. FilterCoder, BZip2Coder, DeflateCoder and AesCoder
	/// take the direction flag themselves.
	/// </summary>
	public static CoderBase Create(CoderInfo b, bool c){
		CoderBase localObject = null;
		if (196865L == b.MethodId) {
		    if(c){
		    	localObject=new LzmaEncoder();
		    }else{
		    	localObject=new LzmaDecoder();
		    }
		}else if (33L == b.MethodId) {
		    if(c){
		    	localObject=new Lzma2Encoder();
		    }else{
		    	localObject=new Lzma2Decoder();
		    }
		}else if (197633L != b.MethodId) {
		    if (50528515L == b.MethodId) {
		    	localObject = new FilterCoder(c, b);
		    } else if (3L == b.MethodId) {
		    	localObject = new FilterCoder(c, b);
		    } else if (262658L == b.MethodId) {
		    	localObject = new BZip2Coder(c);
		    } else if (b.MethodId == 0L) {
		    	localObject = new CopyCoder();
		    } else if (262408L == b.MethodId){
		    	localObject = new DeflateCoder(c);
		    }else if (116459265L == b.MethodId) {
		    	localObject = new AesCoder(c);
		    }else{
		    	return null;
		    }
		}
		// The info's stored properties reach the coder before it executes.
		if (localObject != null) {
			localObject.SetProperties(b.Properties);
		}
		return localObject;
	}
}
