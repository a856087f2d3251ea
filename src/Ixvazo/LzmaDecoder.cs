/*
 * Decodes LZMA from input 0 to output 0 with LzmaDecodeEngine. Setting a stream also caches its
 * byte-stream view. Execute passes those views to the engine with the input length and the
 * output's length, which is the unpack size FolderCodec set. CodeStreams does the same with
 * streams and sizes given by the caller.
 */
namespace Ixvazo;

using System.IO;
/*
 * Class for lzma coder.
 */
sealed class LzmaDecoder:CoderBase{
	private ByteStream2 inStream;
	private ByteStream2 outStream;
	private byte[] properties;
	public LzmaDecoder():base(196865){

	}
	public override void Execute(){
		long c=GetInStream(0).GetReadLength();
	    long d=GetOutStream(0).GetReadLength();
		try{
			LzmaDecodeEngine e=new LzmaDecodeEngine();
			// Missing or empty properties leave the engine's own settings in place.
			if (this.properties != null && this.properties.Length != 0){
				e.SetProperties(this.properties);
			}
			e.Decode(inStream, outStream, c, d, null);
		}catch(IOException f){
			throw new PgpException(f);
		}
	}
	public override void SetProperties(byte[] c){
		this.properties=c;
	}
	public override void SetInStream(int c, IReadableStream d){
		base.SetInStream(c, d);
		this.inStream=d.OpenReadStream();
	}
	public override void SetOutStream(int c, IWritableStream d){
		base.SetOutStream(c, d);
		this.outStream=d.OpenWriteStream();
	}
	/// <summary>
	/// Replaces only the cached view, not the base stream slot, for use with CodeStreams.
	/// </summary>
	public void SetInputStream(ByteStream2 c){
		this.inStream=c;
	}
	public void SetOutputStream(ByteStream2 c){
		this.outStream=c;
	}
	public void CodeStreams(long c, long d){
		try{
			LzmaDecodeEngine e=new LzmaDecodeEngine();
			if(this.properties != null && this.properties.Length != 0){
				e.SetProperties(this.properties);
			}
			e.Decode(inStream, outStream, c, d, null);
		}catch(IOException f){
			throw new PgpException(f);
		}
	}
}
