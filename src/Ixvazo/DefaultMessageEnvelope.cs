/*
 * Concrete MessageEnvelope whose constructors forward to the base; TransferSession2's NewPartEntry
 * returns a new, empty one.
 */
namespace Ixvazo
{
	internal sealed class DefaultMessageEnvelope : MessageEnvelope
	{

		public DefaultMessageEnvelope()
		{

		}

		public DefaultMessageEnvelope(int versionValue, string receiver, string control, long sequenceValue, string sender, string type, string date) : base(versionValue, receiver, control, sequenceValue, sender, type, date)
		{

		}
	}
}
