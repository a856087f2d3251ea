/*
 * Carries ElGamal key numbers as byte arrays for ElGamalCipher export and import.
 */
namespace Ixvazo {
internal sealed class ElGamalParameters {
	public byte[] Modulus;

	public byte[] Generator;

	public byte[] PublicValue;

	public byte[] PrivateValue;
	
	public ElGamalParameters()
		{
		}
	}
}
