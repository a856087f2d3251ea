namespace Ixvazo
{
	internal abstract partial class AuthenticatedCipherBase
	{
		private sealed partial class AuthenticatedTransform
		{
			private AuthenticatedCipherBase owner;
			private bool encrypting;
			private bool isSealed;
			private bool finalized;
			private byte[] excessBytes;
			private byte[] objectBuffer;
			private AuthenticatedCore.CoreState state;
		}

		private sealed partial class EncryptingTransform
		{
			private AuthenticatedTransform cryptoTransform;
		}

		private sealed partial class DecryptingTransform
		{
			private AuthenticatedTransform cryptoTransform;
		}
	}

	internal sealed partial class StreamingCipherTransform
	{
		private CngCipher cipher;
		private bool encrypting;
	}

	internal sealed partial class MultipartBodyStream
	{
		private SoapSecurityMessage message;
		private MimePart currentPart;
		private int partIndex;
		private int state;
		private int boundaryPosition;
		private string boundary;
	}
}
