using System;
using System.Text;
using Ixvazo;
using Xunit;

public class ChaCha20CoreTests
{
	private const string Text = "Ladies and Gentlemen of the class of '99: If I could offer you only one tip for the future, sunscreen would be it.";

	private const string Expected = "6E2E359A2568F98041BA0728DD0D6981E97E7AEC1D4360C20A27AFCCFD9FAE0BF91B65C5524733AB8F593DABCD62B3571639D624E65152AB8F530C359F0861D807CA0DBF500D6A6156A38E088A22B65E52BC514D16CCF806818CE91AB77937365AF90BBF74A35BE6B40B8EEDF2785E42874D";

	private static ChaCha20Core Create()
	{
		byte[] key = new byte[32];
		for (int i = 0; i < 32; i++)
		{
			key[i] = (byte)i;
		}
		ChaCha20Core core = new ChaCha20Core();
		core.Initialize(key, Convert.FromHexString("000000000000004A00000000"), 1);
		return core;
	}

	[Fact]
	public void TwelveByteNonceMatchesTheRfcVector()
	{
		byte[] data = Encoding.ASCII.GetBytes(Text);
		Create().ProcessBytes(data);
		Assert.Equal(Expected, Convert.ToHexString(data));
	}

	[Fact]
	public void SplitCallsResumeInsideTheCurrentBlock()
	{
		byte[] data = Encoding.ASCII.GetBytes(Text);
		byte[] head = data[..10], tail = data[10..];
		ChaCha20Core core = Create();
		core.ProcessBytes(head);
		core.ProcessBytes(tail);
		Assert.Equal(Expected, Convert.ToHexString(head) + Convert.ToHexString(tail));
	}

	[Fact]
	public void InitializeStartsAFreshBlock()
	{
		byte[] key = new byte[32];
		for (int i = 0; i < 32; i++)
		{
			key[i] = (byte)i;
		}
		ChaCha20Core core = Create();
		// A segment that ends inside a block, then the same key and nonce again.
		core.ProcessBytes(new byte[10]);
		core.Initialize(key, Convert.FromHexString("000000000000004A00000000"), 1);
		byte[] data = Encoding.ASCII.GetBytes(Text);
		core.ProcessBytes(data);
		Assert.Equal(Expected, Convert.ToHexString(data));
	}

	[Fact]
	public void AeadRefusesASecondEncryptionUnderTheSameNonce()
	{
		byte[] key = new byte[32];
		for (int i = 0; i < 32; i++)
		{
			key[i] = (byte)(0x80 + i);
		}
		byte[] plain = Encoding.ASCII.GetBytes(Text);
		ChaCha20Poly1305 aead = new ChaCha20Poly1305();
		aead.Initialize(key, Convert.FromHexString("070000004041424344454647"), Convert.FromHexString("50515253C0C1C2C3C4C5C6C7"), null, 128, 0, true);
		byte[] first = aead.ProcessSegment(plain, 0, plain.Length);
		Assert.Equal("D31A8D34648E60DB7B86AFBC53EF7EC2", Convert.ToHexString(first, 0, 16));
		Assert.Equal("1AE10B594F09E26A7E902ECBD0600691", Convert.ToHexString(aead.GetTag()));
		// A second segment under the same key and nonce would XOR with the same keystream.
		Assert.Throws<CryptoException2>(() => aead.ProcessSegment(new byte[plain.Length], 0, plain.Length));
	}
}
