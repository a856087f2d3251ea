/*
 * Keeps a response body and a header table, and recomputes hasData whenever either is set: it is
 * true only when the body is non-empty and the table holds at least one name. Headers enter
 * through p from a list of iks pairs and leave through f as a fresh list, while the
 * request-context members throw RBi 4002.
 */
namespace talvoria
{
	internal sealed class RsU
	{
		private izQ headerTable = new izQ();
		private string statusText = "";
		private object requestContext;
		private byte[] content;
		private bool hasData;
		public RsU()
		{
		}
		public void I(bool value)
		{
			throw new RBi(4002, "Cannot obtain HTTP request context");
		}
		private void Reset()
		{
			this.requestContext = null;
			this.content = null;
			this.headerTable.v();
			this.hasData = false;
			this.statusText = "";
		}
		public bool K()
		{
			return this.hasData;
		}
		public RCD I()
		{
			throw new RBi(4002, "Cannot obtain HTTP request context");
		}
		private void ClearHeaders()
		{
			this.headerTable.v();
		}
		private void LoadContent()
		{
			throw new RBi(4002, "Cannot obtain HTTP request context");
		}
		public string n()
		{
			return this.statusText;
		}
		/// <summary>
		/// Returns RHH.kzw instead of null when there is neither a body nor a request context.
		/// </summary>
		public byte[] J()
		{
			if (this.content == null)
			{
				if (this.requestContext == null)
				{
					return RHH.kzw;
				}
				this.LoadContent();
			}
			return this.content;
		}
		public izQ o()
		{
			return this.headerTable;
		}
		public void g(byte[] data)
		{
			if (this.requestContext != null)
			{
				this.Reset();
			}
			// Empty arrays are stored as null, so hasData and J treat them as absent.
			if (data == null || data.Length == 0)
			{
				this.content = null;
			}
			else
			{
				this.content = data;
			}
			this.hasData = (this.content != null && this.content.Length != 0 && this.headerTable.M().T() > 0);
		}
		public void p(RCi headers)
		{
			if (this.requestContext != null)
			{
				this.Reset();
			}
			// Old entries are cleared first, so p replaces the headers rather than merging them.
			this.headerTable.v();
			if (headers != null)
			{
				for (int index = 0; index < headers.T(); index++)
				{
					iks header = (iks)headers.s(index);
					this.headerTable.n(header.U(), header.T());
				}
			}
			this.hasData = (this.content != null && this.content.Length != 0 && this.headerTable.M().T() > 0);
		}
		public RCi f()
		{
			RCi result = new RCi();
			RCi names = this.headerTable.M();
			for (int i = 0; i < names.T(); i++)
			{
				string text = (string)names.s(i);
				result.Add(new iks(text, this.headerTable.p(text)));
			}
			return result;
		}
	}
}
