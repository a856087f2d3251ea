/*
 * Numeric method ids used in folder coder lists, with their display names; MethodName returns an
 * empty string for any id not listed. CoderBase.Create builds coders for only some of them, and
 * Bcj2, Ppmd and the other CPU filters get null there.
 */
namespace Ixvazo;


sealed class MethodIds{
	public const long Delta=3;
	public const long Lzma=196865;
	public const long BcjX86=50528515;
	public const long Bcj2=50528539;
	public const long PowerPc=50528773;
	public const long Alpha=50529025;
	public const long Ia64=50529281;
	public const long Arm=50529537;
	public const long M68=50529797;
	public const long ArmThumb=50530049;
	public const long Sparc=50530309;
	public const long Ppmd=197633;
	public const long Experimental=229121;
	public const long BZip2=262658;
	public const long Copy=0;
	public const long Deflate=262408;
	public const long Aes256=116459265;
	public const long Lzma2=33;
	public static string MethodName(long a){
		if (a == Delta) {
			return "Delta";
		}
		if (a == Lzma) {
			return "Lzma";
		}
		if (a == BcjX86) {
			return "BCJ";
		}
		if (a == Bcj2) {
			return "BCJ2";
		}
		if (a == PowerPc) {
			return "PPC";
		}
		if (a == Alpha) {
			return "Alpha";
		}
		if (a == Ia64) {
			return "IA64";
		}
		if (a == Arm) {
			return "ARM";
		}
		if (a == M68) {
			return "M68";
		}
		if (a == ArmThumb) {
			return "ARMT";
		}
		if (a == Sparc) {
			return "Sparc";
		}
		if (a == Ppmd) {
			return "PPMD";
		}
		if (a == Experimental) {
			return "Experimental";
		}
		if (a == BZip2) {
			return "BZip2";
		}
		if (a == Copy) {
			return "Copy";
		}
		if (a == Deflate) {
			return "Deflate";
		}
		if (a == Aes256) {
			return "AES256";
		}
		if (a == Lzma2) {
			return "Lzma2";
		}
		return "";
	}
}
