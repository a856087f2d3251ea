namespace talvoria
{
	/// <summary>
	/// Node factory for extended markup interchanges (EMIs).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class creates the concrete nodes of the interchange tree
	//  from a node type number:
	//
	//    0  container
	//    1  field
	//    2  value
	//    3  interchange group
	//    4  functional group
	//    5  transaction set
	//    6  root
	//
    internal sealed class iCx : RBk
	{
		public iCs a(int f)
		{
			return a(f, (iCN)null, "");
		}


		public iCs a(int f, string j)
		{
			return a(f, (iCN)null, j);
		}


		/// <summary>
		/// Construct an EEI node.
		/// </summary>
		/// <param name="f">Node type.</param>
		/// <param name="j">Grouping object.</param>
		/// <returns>Initial EEI node.</returns>
		//
		//  METHOD Create()
		//  ---------------
		public iCs I(int f, iCN j)
		{
			return a(f, j, "");
		}


		/// <summary>
		/// Construct an EEI node.
		/// </summary>
		/// <param name="f">Node type.</param>
		/// <param name="j">Grouping object.</param>
		/// <param name="r">Tag name for value nodes.</param>
		/// <returns>Initial EEI node.</returns>
		//
		//  METHOD Create()
		//  ---------------
		public iCs a(int f, iCN j, string r)
		{
		    if (f == 0) // container
		    {
		        return new iCi();
		    }
		    if (f == 1) // field
		    {
		        return new iCk(j);
		    }
		    if (f == 6) // root
		    {
		        return new iCR();
		    }
		    if (f == 3) // interchange group
		    {
		        return new iCG(j);
		    }
		    if (f == 4) // functional group
		    {
		        return new iCT(j);
		    }
		    if (f == 5) // transaction set
		    {
		        return new iCm(j);
		    }
		    if (f == 2) // value
		    {
		        return new iCV(r);
		    }
			throw new RBi(1099, "Invalid EDINode type.");
		} // METHOD Create()
	} // class iCx
} // namespace
