/*
 * Concrete ExchangeIdentity with forwarding constructors; TransferSession2 creates it for bucket
 * entries.
 */
namespace Ixvazo
{
	internal sealed class DefaultExchangeIdentity : ExchangeIdentity
	{

		public DefaultExchangeIdentity()
		{

		}

		public DefaultExchangeIdentity(string first, string second, string third, string fourth) : base(first, second, third, fourth)
		{

		}
	}
}
