/*
 * Abstract IPingSender base whose OnStatus does nothing unless overridden, plus one static byte
 * buffer shared by all instances.
 */
namespace Ixvazo
{
	#region using ...

	using System;
	using System.Security;

	#endregion

	abstract class CryptoEventHandlerBase : IPingSender
	{
		#region Fields ...

		internal static byte[] SharedBuffer;

		#endregion

		#region Methods ...

		public virtual void OnStatus(int code, String message)
		{ }

		#endregion
	}
}
