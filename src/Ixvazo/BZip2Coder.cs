/*
 * Compresses or decompresses input stream 0 into output stream 0 with BZip2, choosing the
 * direction from the constructor flag. Execute wraps any IOException in a PgpException.
 */
namespace Ixvazo;

using System.IO;
/*
 * Class for BZip2 coder.
 */
sealed class BZip2Coder:CoderBase{
	private const int BufferSize=4096;
	private int blockSize=9;
	private bool compress=true;
	/// <summary>
	/// Passes the BZip2 id from MethodIds, so the base class sets up one input slot and one output
	/// slot.
	/// </summary>
	public BZip2Coder(bool b):base(262658){
		this.compress=b;
	}
	public override void Execute(){
		IReadableStream localFjr=GetInStream(0);
		IWritableStream localFjt=GetOutStream(0);
		try{
			if (this.compress) {
				Compress(localFjr, localFjt);
			}else{
				Decompress(localFjr, localFjt);
			}
		}catch(IOException localIOException) {
			throw new PgpException(localIOException);
		}
	}

	private void Compress(IReadableStream b, IWritableStream c){
		// Block size 9 is fixed. Closing in finally finishes the compressed stream even when a
		// read fails part way.
		Bzip2DeflateStream localFDD=new Bzip2DeflateStream(c.OpenWriteStream(), this.blockSize, (IChunkSink)null);
		try{
			byte[] arrayOfByte=new byte[BufferSize];
			int i;
			while ((i=b.Read(arrayOfByte, 0, BufferSize)) > 0) {
				localFDD.Write(arrayOfByte, 0, i);
			}
		}finally{
			localFDD.Close();
		}
	}
	private void Decompress(IReadableStream b, IWritableStream c) {
		BZip2InputStream localFDA=new BZip2InputStream(b.OpenReadStream());
		try {
			// StartWithHeader runs before the read loop, which stops at the first Read that
			// returns zero or less.
			localFDA.StartWithHeader();
			byte[] arrayOfByte=new byte[BufferSize];
			int i;
			while ((i=localFDA.Read(arrayOfByte, 0, arrayOfByte.Length)) > 0) {
				c.Write(arrayOfByte, 0, i);
			}
		}finally{
			localFDA.Close();
		}
	}
}
