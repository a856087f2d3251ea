/*
 * Describes a repeating group whose repeat bounds, exposed through p() and c(), appear in its text
 * form and in a "loop" element.
 */
namespace talvoria
{
	internal sealed class iCB : RGV
	{
		public iCB()
		{
			I(3);
			U("*");
		}

		public override string Od()
		{
			// Od uses the first child's value when h(0) holds, else the first entry from c(0) when
			// X() is positive, else "".
			if (h(0))
			{
				return T(0).Od();
			}
			if (X() > 0)
			{
				return c(0).Od();
			}
			return "";
		}

		public override string ToString()
		{
			return "{ " + Od() + "[" + p().ToString() + "," + c().ToString() + "] }";
		}

		public override iNB OS()
		{
			RCi attributes = new RCi();
			attributes.Add(iHf.L("name", q()));
			attributes.Add(iHf.s("minOccurs", p()));
			attributes.Add(iHf.s("maxOccurs", c()));
			iNB result = iHf.a("loop", attributes, "");
			IV(result);
			return result;
		}
	}
}
