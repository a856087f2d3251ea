namespace talvoria
{
	/// <summary>
	/// Value node of an extended element interchange (EEI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class is a named container whose grouping object is taken
	//  from its first child, which is a field node.
	//
    internal sealed class iCV : iCi
	{
	    ////////////////////////////////////////////////////////////////////////
	    //
	    // Constructors
	    //
	    ////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Construct a node with a tag name.
		/// </summary>
		//
		//  CONSTRUCTOR canonical iCV(string)
		//  ---------------------------------
		public iCV(string t)
		{
			f = t;
		} // CONSTRUCTOR canonical iCV()


		/// <summary>
		/// Change the tag name.
		/// </summary>
		/// <param name="t">Tag name.</param>
		//
		//  METHOD SetTagName()
		//  -------------------
		public void Y(string t)
		{
		        f = t;
		} // METHOD SetTagName()


		/// <summary>
		/// Get the tag name of this node.
		/// </summary>
		/// <returns>Tag name.</returns>
		// METHOD GetTagName()
		//  -------------------------
		public override string Or()
		{
			return f;
		} // METHOD GetTagName()
    
    
		/// <summary>
		/// Get a tag value, which is always empty.
		/// </summary>
		/// <returns>Empty string.</returns>
		// METHOD GetTagValue()
		//  -------------------------
		public override string OO()
		{
			return "";
		} // METHOD GetTagValue()


		////////////////////////////////////////////////////////////////////////
		//
		// Methods specific to this class
		//
		////////////////////////////////////////////////////////////////////////

		public override int OE()
		{
			return 2;
		} // METHOD GetURTType()
    
    
		public override iCN Ok()
		{
			iCk xff = (iCk)this.ON();
			if (xff == null)
			{
				return null;
			}
			return xff.OQ();
		} // METHOD TPUGetGroupingObject()
		

		////////////////////////////////////////////////////////////////////////
		//
		// Class Variables
		//
		////////////////////////////////////////////////////////////////////////

		public string f = "";
	} // class iCV
} // namespace
