/*
 * RDl adds only constructors to RDP, and each one passes its arguments to the matching base
 * constructor.
 */
namespace talvoria
{
	internal sealed class RDl : RDP
	{
		public RDl()
		{
		}
		
		public RDl(string value):base(value)
		{
		}
		
		public RDl(string value, string encoding):base(value, encoding)
		{
		}

		public RDl(string value, RCD input):base(value, input)
		{
		}
	}
}
