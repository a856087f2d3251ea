/*
 * An AlgorithmIdentifier preset to OID 1.2.840.113549.1.1.8 whose Parameters slot holds its own
 * HashAlgorithm, preset to 1.3.14.3.2.26, so writing it writes the hash identifier as its
 * parameters.
 */
namespace talvoria
{
    internal sealed class MaskGenAlgorithm : AlgorithmIdentifier
    {
        internal static char[] Chars;
        internal DigestAlgorithmIdentifier HashAlgorithm = new DigestAlgorithmIdentifier();

        public MaskGenAlgorithm()
        {
            base.Algorithm.L = "1.2.840.113549.1.1.8";
            // Parameters and HashAlgorithm are the same object, so later changes to
            // HashAlgorithm.Algorithm.L appear in what kF writes. Reading keeps this link, since
            // this OID matches none of the types AlgorithmIdentifier.GC swaps in.
            base.Parameters = this.HashAlgorithm;
            this.HashAlgorithm.Parameters.B(false);
            this.HashAlgorithm.Algorithm.L = "1.3.14.3.2.26";
        }
    }
}
