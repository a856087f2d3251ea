/*
 * The exception RCm.Pd() raises when it is asked for an element past the end.
 */
namespace talvoria {
	internal sealed class RCT : System.Exception {
		internal RCT() : base("No more elements.") {
		}
	}
}
