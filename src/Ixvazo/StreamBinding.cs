/*
 * Links output OutIndex of coder OutCoder to input InIndex of coder InCoder. Both coder numbers
 * are positions in FolderCodec's coder list.
 */
namespace Ixvazo;

sealed class StreamBinding{
	public int OutCoder=0;
	public int OutIndex=0;
	public int InCoder=0;
	public int InIndex=0;
	public StreamBinding(int b, int c, int d, int e){
		this.OutCoder=b;
		this.OutIndex=c;
		this.InCoder=d;
		this.InIndex=e;
	}
}
