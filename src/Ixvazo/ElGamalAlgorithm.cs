/*
 * Defines the abstract ElGamal contract over AsymmetricAlgorithm: encryption returns a pair of
 * byte arrays and decryption takes that pair, keys move through ElGamalParameters, and Create
 * returns ElGamalCipher only for the exact, case-sensitive name "ElGamal".
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {
internal abstract class ElGamalAlgorithm : AsymmetricAlgorithm {

	public static AsymmetricAlgorithm CreateDefault()
		{
		return Create("ElGamal");
		}

	public new static AsymmetricAlgorithm Create(string a)
        {
		if (a.Equals("ElGamal")) {
			return new ElGamalCipher();
			}
		throw new CryptoException2("ElGamal implementation " + a + " is not supported.");
		}

	public override void FromXmlString(string xmlString) {}

	public override string ToXmlString(bool x) {
		return "";
	}

	public abstract byte[] Decrypt(byte[][] c);

	public abstract byte[][] Encrypt(byte[] s);

	public abstract ElGamalParameters ExportParameters(bool includePrivateParameters);

	public abstract void ImportParameters(ElGamalParameters k);

	}
}
