/*
 * Passes an error code, a message and an optional inner exception straight to RBi.
 */
namespace talvoria
{
	internal sealed class RPx : RBi
	{
		internal RPx(int code, string message)
			: base(code, message)
		{
		}

		internal RPx(System.Exception inner, int code, string message)
			: base(inner, code, message)
		{
		}
	}
}
