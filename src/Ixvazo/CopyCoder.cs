/*
 * Copies input stream 0 to output stream 0 unchanged, in 4096-byte chunks, until Read returns zero
 * or less.
 */
namespace Ixvazo;
/*
 * Class for Copy coder. 
 */
sealed class CopyCoder:CoderBase{
	private const int BufferSize=4096;
	public CopyCoder():base(0){

	}
	public override void Execute(){
		IReadableStream localFjr=GetInStream(0);
		IWritableStream localFjt=GetOutStream(0);
		byte[] arrayOfByte=new byte[BufferSize];
		int i;
		while((i=localFjr.Read(arrayOfByte, 0, BufferSize)) > 0){
			localFjt.Write(arrayOfByte, 0, i);
		}
	}
}
