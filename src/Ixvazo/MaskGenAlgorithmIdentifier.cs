/*
 * Presets an algorithm identifier with a fixed object identifier whose parameters are a nested
 * identifier holding a default hash identifier without parameters.
 */
namespace Ixvazo
{
	internal sealed class MaskGenAlgorithmIdentifier : AlgorithmIdentifier2
	{
		internal AlgorithmIdentifier MaskHashAlgorithm = new AlgorithmIdentifier();

		public MaskGenAlgorithmIdentifier()
		{
			Oid.objectId = "1.2.840.113549.1.1.8";
			Parameters = MaskHashAlgorithm;
			MaskHashAlgorithm.Parameters.SetIncludeHeader(false);
			MaskHashAlgorithm.Oid.objectId = "1.3.14.3.2.26";
		}
	}
}
