using System;

namespace talvoria
{
	/// <summary>
	/// Interchange group node of an extended element interchange (EEI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class represents an interchange in the tree.  Its tag name
	//  is "IX" and its tag value comes from its grouping object.
	//
    internal sealed class iCG : iCi
	{
		/// <summary>
		/// Construct a node with a grouping node.
		/// </summary>
		//
		//  CONSTRUCTOR canonical iCG(iCN)
		//  ------------------------------
		public iCG(iCN n)
		{
			this.m_D = n;
		} // CONSTRUCTOR canonical iCG()


		/// <summary>
		/// Change the grouping node.
		/// </summary>
		/// <param name="n">Grouping node.</param>
		//
		//  METHOD SetGroupingObject()
		//  --------------------------
		public void L(iCN n)
		{
			m_D = n;
		} // METHOD SetGroupingObject()


		/// <summary>
		/// Get a tag name for the grouping node which is "IX".
		/// </summary>
		/// <returns>Grouping node tag name.</returns>
		// METHOD GetTagName()
		//  -------------------------
		public override string Or()
		{
			return "IX";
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

		/// <summary>
		/// Return the node type of this node.
		/// </summary>
		//
		//  METHOD GetORDType()
		//  -------------------
		public override int OE()
		{
			return 3;
		} // METHOD GetORDType()


		/// <summary>
		/// Return the original object.
		/// </summary>
		//
		//  METHOD GetGroupingObject()
		//  --------------------------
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
	} // class iCG
} // namespace
