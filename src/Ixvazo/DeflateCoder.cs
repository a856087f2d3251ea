/*
 * Deflate counterpart of the BZip2 coder. The constructor flag picks compression or decompression
 * of input 0 into output 0, and any IOException is rethrown as a PgpException.
 */
namespace Ixvazo;

using System.IO;

/*
 * Class for Deflate coder.
 */
sealed class DeflateCoder:CoderBase{
	private const int BufferSize=4096;
	private bool compress=true;
	public DeflateCoder(bool c):base(262408){
		this.compress=c;
	}
	public override void Execute() {
		IReadableStream localFjr=GetInStream(0);
		IWritableStream localFjt=GetOutStream(0);
		try {
			if (this.compress) {
				Compress(localFjr, localFjt);
			}else{
				Decompress(localFjr, localFjt);
			}
		}catch(IOException localIOException) {
			throw new PgpException(localIOException);
		}
	}
	private void Compress(IReadableStream c, IWritableStream d){
		// Closing in finally ends the compressed stream even if a read fails.
		DeflateOutputStream localFCN=new DeflateOutputStream(d.OpenWriteStream());
		try{
			byte[] arrayOfByte=new byte[BufferSize];
			int i;
			while ((i=c.Read(arrayOfByte, 0, BufferSize)) > 0) {
				localFCN.Write(arrayOfByte, 0, i);
			}
		}finally{
			localFCN.Close();
		}
	}
	private void Decompress(IReadableStream c, IWritableStream d){
		DecodingStream2 localFkw=new DecodingStream2(c.OpenReadStream());
		try{
			byte[] arrayOfByte=new byte[BufferSize];
			int i;
			// Decompressed bytes go straight to the output stream until Read returns zero or less.
			while ((i=localFkw.Read(arrayOfByte, 0, arrayOfByte.Length)) > 0) {
				d.Write(arrayOfByte, 0, i);
			}
		}finally{
			localFkw.ou();
		}
	}
}
