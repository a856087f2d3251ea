/*
 * The exception RCx raises when a host string is empty or is not a literal IP address.
 */
namespace talvoria {
	internal sealed class RCV : System.Exception {
		internal RCV() : base("Host unknown.") {
		}
	}
}
