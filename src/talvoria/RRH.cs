/*
 * Holds what RRB loads: the release and document type, the transaction sets set by f and read back
 * by index, and the segment table set by w and queried by tag through e.
 */
using System.Collections;

namespace talvoria
{
	internal sealed class RRH : RBk
	{
		public string c()
		{
			return documentType;
		}

		public void s(string value)
		{
			documentType = value;
		}

		public string X()
		{
			return release;
		}

		public void R(string value)
		{
			release = value;
		}

		public RGi T(int index)
		{
			return (RGi)transactionSets.s(index);
		}

		public int h()
		{
			return transactionSets.T();
		}

		public void f(RCi value)
		{
			transactionSets = value;
		}

		public void w(Hashtable value)
		{
			segments = value;
		}

		public RGs e(string tag)
		{
			return (RGs)RBR.K(segments, tag);
		}

		private string documentType = "";

		private string release = "";

		private RCi transactionSets = new RCi();

		private Hashtable segments;
	}
}
