using System;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The NTLM response itself is checked through KeyManager, whose core is NtlmAuthenticator
	/// (KeyManagerTests); here the rules before a challenge is answered.
	/// </summary>
	public class NtlmAuthenticatorTests
	{
		[Fact]
		public void AnswerNeedsAChallengeAndCredentials()
		{
			NtlmAuthenticator ntlm = new NtlmAuthenticator(null, new object());
			// ThrowPendingErrors answers the challenge token.
			PgpException error = Assert.Throws<PgpException>(() => ntlm.ThrowPendingErrors());
			Assert.Equal(NtlmAuthenticator.MissingChallengeError, error.GetErrorCode());
			ntlm.SetChallengeToken(Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.ASCII.GetBytes("NTLMSSP\0"))));
			error = Assert.Throws<PgpException>(() => ntlm.ThrowPendingErrors());
			Assert.Equal(NtlmAuthenticator.MissingCredentialsError, error.GetErrorCode());
		}
	}
}
