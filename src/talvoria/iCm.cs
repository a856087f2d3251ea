using System;


namespace talvoria
{
	/// <summary>
	/// Transaction set node of an extended element interchange (EEI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class represents a transaction set in the tree.  Its tag
	//  name is "TX" and its tag value comes from its grouping object.
	//
    internal sealed class iCm : iCi
	{
		/// <summary>
		/// Construct a node with a grouping node.
		/// </summary>
		//
		//  CONSTRUCTOR canonical iCm(iCN)
		//  ------------------------------
		public iCm(iCN n)
		{
			m_D = n;
		} // CONSTRUCTOR canonical iCm()


		/// <summary>
		/// Change the grouping node.
		/// </summary>
		/// <param name="n">Grouping node.</param>
		//
		//  METHOD SetGroupingObject()
		//  --------------------------
		public void v(iCN n)
		{
			m_D = n;
		} // METHOD SetGroupingObject()


		/// <summary>
		/// Get a tag name for the grouping node which is "TX".
		/// </summary>
		/// <returns>Grouping node tag name.</returns>
		// METHOD GetTagName()
		//  -------------------------
		public override string Or()
		{
			return "TX";
		} // METHOD GetTagName()


		/// <summary>
		/// Get a tag value from the grouping object.
		/// </summary>
		/// <returns>Grouping node tag value.</returns>
		// METHOD GetTagValue()
		//  -------------------------
		public override string OO()
		{
			return m_D.D();
		} // METHOD GetTagValue()


		////////////////////////////////////////////////////////////////////////
		//
		// Methods specific to this class
		//
		////////////////////////////////////////////////////////////////////////

		public override int OE()
		{
			return 5;
		} // METHOD GetURTType()


		public override iCN OQ()
		{
			return m_D;
		} // METHOD GetGroupingObject()


		public override iCN Ok()
		{
			return m_D;
		} // METHOD TPUGetGroupingObject()

		
		////////////////////////////////////////////////////////////////////////
		//
		// Class Variables
		//
		////////////////////////////////////////////////////////////////////////
		
		// Grouping Object
		// ---------------
	    private iCN m_D;
	} // class iCm
} // namespace
