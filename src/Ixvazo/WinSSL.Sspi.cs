using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// Security context calls; each returns the SECURITY_STATUS code, negative on failure.
	/// </summary>
	internal static unsafe partial class WinSSL
	{
		internal delegate int EncryptMessageHandler(SecHandle phContext, uint fQOP, SecBufferDesc* pMessage, uint messageSeqNo);

		internal delegate int DecryptMessageHandler(SecHandle phContext, void* pMessage, uint messageSeqNo, uint* pfQOP);

		[DllImport("secur32.dll")]
		internal static extern int ApplyControlToken(SecHandle phContext, ref SecBufferDesc pInput);

		[DllImport("secur32.dll", EntryPoint = "EncryptMessage")]
		private static extern int EncryptMessageNative(SecHandle phContext, uint fQOP, SecBufferDesc* pMessage, uint messageSeqNo);

		[DllImport("secur32.dll", EntryPoint = "DecryptMessage")]
		private static extern int DecryptMessageNative(SecHandle phContext, void* pMessage, uint messageSeqNo, uint* pfQOP);

		internal static readonly EncryptMessageHandler EncryptMessage = EncryptMessageNative;

		internal static readonly DecryptMessageHandler DecryptMessage = DecryptMessageNative;
	}
}
