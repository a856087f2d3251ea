using System;

namespace talvoria
{
	internal sealed class RTf : RGV
	{
		private string mVersion = ""; private string mSpec = ""; private string mRevision = "";
		
		/// <summary>
		/// Create default message definition.
		/// </summary>
		public RTf() : base()
		{
			// Kind code 0. J and g accept only definitions reporting 1 or 2 from L().
			I(0);
		}
		
		/// <summary>
		/// Clears this definition
		/// </summary>
		public void o()
		{
			I(0);
			mVersion = "";
			mSpec = "";
			mRevision = "";
		}

		/// <summary>
		/// Returns the specification combined with the revision number.  
		/// </summary>
		public string B()
		{
			return mSpec + "-" + mRevision;
		}

		/// <summary>
		/// Creates string text representation of the revision number
		/// </summary>
		/// <returns> Retuns the revision number</returns>
		public string p()
		{
			return mRevision;
		}

		/// <summary>
		/// Sets the Revision Number
		/// </summary>
		public void I(string pRevNum)
		{
			mRevision = pRevNum;
		}


		/// <summary>
		/// Callers store the specification name (X12, EFACT, JSON) here with w, and OS exports it
		/// as specName.
		/// </summary>
		/// <returns> Returns the specification name</returns>
		public string q()
		{
			return mVersion;
		}

		/// <summary>
		/// Sets the specification name
		/// </summary>
		public void w(string pVersion)
		{
			mVersion = pVersion;
		}

		/// <summary>
		/// Callers store the version here with c, and OS exports it as version.
		/// </summary>
		/// <returns> Returns the version</returns>
		public string T()
		{
			return mSpec;
		}

		/// <summary>
		/// Sets the version
		/// </summary>
		public void c(string pSpec)
		{
			mSpec = pSpec;
		}

		/// <summary>
		/// Message definition convenience method. Recursive search.
		/// </summary>
		/// <param name="pPath">Path name. Allows for repeats if "/" path is specified</param>
		/// <returns> Returns the RTk object for xpath</returns>
		public RTk J(string pPath)
		{
			RGV temp = D(this, pPath);

			if(temp == null) return null;

			// A match of the wrong kind returns null rather than throwing.
			if(temp.L() != 1) return null;

			return (RTk)temp;
		}

		/// <summary>
		/// Transaction set definition convenience method. Recursive search.
		/// </summary>
		/// <param name="pPath">Path name. Allows for repeats if "/" path is specified.</param>
		/// <returns> Returns the SK object for xpath</returns>
		public RGT g(string pPath)
		{
			RGV temp = D(this, pPath);

			if(temp == null) return null;

			if(temp.L() != 2) return null;

			return (RGT)temp;
		}

		/// <summary>
		/// The json tree associated with this def.
		/// </summary>
		public iNz h()
		{
			iNz tmp = new iNz(null, new object());
			tmp.fn(true);
			tmp.I(OS());

			return tmp;
		}

		/// <summary>
		///  Convenience method for testing.
		/// </summary>
		/// <returns> Returns the json tree associated with this delfinition</returns>
		public override iNB OS()
		{
			RCi properties = new RCi();
			properties.Add(iHf.L("name", base.q()));
			properties.Add(iHf.L("docType", this.p()));
			properties.Add(iHf.L("specName", this.q()));
			properties.Add(iHf.L("version", T()));

			iNB o = iHf.a("ts", properties, "");
			
			this.IV(o);

			return o;
		}

		/// <summary>
		/// Removes leading "/" character from a string.
		/// </summary>
		/// <param name="pPath">String with leading "/"</param>
		/// <returns>String without leading "/"</returns>
		private static string v(string pPath)
		{
			// Only one leading slash is removed.
			if(pPath.StartsWith("/", System.StringComparison.Ordinal))
			{
				return RHz.IM(pPath, 1);
			}

			return pPath;
		}

		/// <summary>
		/// Recursive definition finder.
		/// </summary>
		/// <param name="pDefn">Root definition.</param>
		/// <param name="pPath">Path takes priority over id.</param>
		/// <returns> Returns the RGV object for the document</returns>
		private static RGV D(RGV pDefn, string pPath)
		{
			string tmpToken; //tracks current id/path

			pPath = v(pPath);
			tmpToken = pPath;

			int tmpPathPos = pPath.IndexOf('/');

			// For example, "A/B/C" gives token "A" and remaining path "B/C". A slash at index 0,
			// as in "//x", is not treated as a split.
			if(tmpPathPos > 0)
			{
				tmpToken = RHz.Nv(tmpToken, 0, tmpPathPos);
				pPath = RHz.IM(pPath, tmpPathPos + 1); //buffer slack
			}
			else
			{
				// A null path marks the last step of the lookup.
				pPath = null; //at the end
			}

			RGV tmpEDIDefn = null;

			//id/tag look-up
			for(int i = 0; i < pDefn.X(); i++)
			{
				tmpEDIDefn = pDefn.c(i);

				if(tmpToken.Equals(tmpEDIDefn.q()))
				{
					break;
				}
				tmpEDIDefn = null;
			}

			if(tmpEDIDefn == null)
			{
				for(int i = 0; i < pDefn.X(); i++)
				{
					tmpEDIDefn = pDefn.c(i);

					if(tmpToken.Equals(tmpEDIDefn.Od()))
					{
						break;
					}
					tmpEDIDefn = null;
				}
			}

			if(tmpEDIDefn == null) return null;

			//it's the last one
			if(pPath == null) return tmpEDIDefn;

			//otherwise keep going
			return D(tmpEDIDefn, pPath);
		}
	}

}
