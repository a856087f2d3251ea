/*
 * Describes one coder's method id, name and stream counts, defaulting to LZMA with one input and
 * one output. FromId takes the name from MethodIds, which is empty for unknown ids.
 */
namespace Ixvazo;


sealed class CoderInfo{
	internal string MethodName="LZMA";
	internal int NumInStreams=1;
	internal int NumOutStreams=1;
	internal long MethodId=196865;
	internal byte[] Properties=SecurityProvider.EmptyBytes;
	internal CoderInfo(){

	}
	internal bool IsSimple(){
		return (this.NumInStreams == 1 && this.NumOutStreams == 1);
	}
	public static CoderInfo FromId(long c){
		return new CoderInfo(){MethodId = c, MethodName = MethodIds.MethodName(c)};
	}
}
