/*
 * Encodes input 0 to output 0 with an LzmaEncodeEngine configured from a level, then captures the
 * engine's coder properties. GetProperties returns an empty array until Execute has run.
 */
namespace Ixvazo;

using System.IO;

/*
 * Class for Encoder of Lzma coder. 
 */
sealed class LzmaEncoder:CoderBase{
	private ByteStream2 inStream;
	private ByteStream2 outStream;
	private byte[] properties;
	private int level=1;
	public LzmaEncoder():base(196865){

	}
	public override byte[] GetProperties(){
	    if(properties != null){
	    	return properties;
	    }
	    return new byte[0];
	}
	public void SetLevel(int b){
		this.level=b;
	}
	public override void SetInStream(int b, IReadableStream c){
		base.SetInStream(b, c);
	    this.inStream=c.OpenReadStream();
	}
	public override void SetOutStream(int b, IWritableStream c){
		base.SetOutStream(b, c);
	    this.outStream=c.OpenWriteStream();
	}
	public override void Execute(){
		long b=GetInStream(0).GetReadLength();
		long c=GetOutStream(0).GetReadLength();
		// An output length of 0 is passed to the engine as -1.
		if(c == 0){
			c=-1;
		}
		try{
			LzmaEncodeEngine d=new LzmaEncodeEngine();
			ConfigureEngine(d);
			d.Encode(inStream, outStream, b, c, null);
			try{
				MemoryOutputStream e=new MemoryOutputStream();
				d.WriteCoderProperties(e);
				this.properties=e.ToArray();
			}catch(IOException f){
				throw new PgpException(f);
			}
		}catch(IOException g){
			throw new PgpException(g);
		}
	}
	/// <summary>
	/// The level maps to two settings. Level 1 or less gives 262144 and 32; 2 gives 1048576 and 32;
	/// 3 gives 16777216 and 32; 4 gives 33554432 and 64; 5 and above give 67108864 and 64.
	/// </summary>
	private void ConfigureEngine(LzmaEncodeEngine b){
		int c=131072;
		int d=32;
		if(this.level <= 1){
			c=262144;
		}else if (this.level == 2){
			c=1048576;
		}else if (this.level == 3){
			c=16777216;
		}else if (this.level == 4){
			c=33554432;
			d=64;
		}else{
			c=67108864;
			d=64;
		}
		b.SetCoderProperties(new ItemKind[]{ItemKind.Name, ItemKind.Usage}, new object[]{c, d});
	}
}
