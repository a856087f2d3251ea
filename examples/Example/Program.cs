using System;
using System.Text;
using Ixvazo;

// Encrypts a text with the RC4 wrapper CipherOptions (core LargeKeyCipher) and decrypts it again.
// The wrapper's names are crossed as written: SetSalt sets the key, Encrypt runs the core's encryption.
internal static class Program
{
	private static void Main(string[] args)
	{
		string key = args.Length > 0 ? args[0] : "Key";
		string text = args.Length > 1 ? args[1] : "Plaintext";
		using (CipherOptions rc4 = new CipherOptions())
		{
			rc4.SetSalt(Encoding.UTF8.GetBytes(key));
			byte[] cipherText = rc4.Encrypt(Encoding.UTF8.GetBytes(text));
			Console.WriteLine("RC4(" + key + ", " + text + ") = " + Convert.ToHexString(cipherText));
			Console.WriteLine("decrypted: " + Encoding.UTF8.GetString(rc4.Decrypt(cipherText)));
		}
	}
}
