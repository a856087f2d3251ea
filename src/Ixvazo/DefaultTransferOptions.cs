/*
 * Concrete TransferOptions whose constructors forward to the base; the one-argument form sets only
 * the second label, passing empty text and a zero limit for the rest.
 */
namespace Ixvazo
{
	internal sealed class DefaultTransferOptions : TransferOptions
	{

		public DefaultTransferOptions()
		{

		}

		public DefaultTransferOptions(string second) : this(second, "", 0L, "", "", "", "", "")
		{

		}

		public DefaultTransferOptions(string second, string first, long limit, string fifth, string key, string fourth, string third, string sixth) : base(second, first, limit, fifth, key, fourth, third, sixth)
		{

		}
	}
}
