using System;


namespace talvoria
{
	/// <summary>
	/// Field node of an extended element interchange (EEI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class represents a data field in the tree.  Its tag name
	//  and tag value come from its field object.  It has no children.
	//
    internal sealed class iCk : iCs
	{
        ////////////////////////////////////////////////////////////////////////
        //
        // Constructors
        //
        ////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Construct a node with a field object.
        /// </summary>
        //
        //  CONSTRUCTOR canonical iCk(iCN)
        //  ------------------------------
        public iCk(iCN n)
        {
            m_D = n;
        } // CONSTRUCTOR canonical iCk()
        
        
        //
        //  METHOD SetFieldObj()
        //  --------------------
        public void p(iCN n)
		{
            m_D = n;
		} // METHOD SetFieldObj()


		/// <summary>
		/// Get a tag name from the field object.
		/// </summary>
		/// <returns>Field node tag name.</returns>
		// METHOD GetTagName()
		//  -------------------------
		public override string Or()
		{
			return m_D.f();
		} // METHOD GetTagName()


		/// <summary>
		/// Get a tag value from the field object.
		/// </summary>
		/// <returns>Field node tag value.</returns>
		// METHOD GetTagValue()
		//  -------------------------
		public override string OO()
		{
			return m_D.D();
		} // METHOD GetTagValue()


		public override int OE()
		{
			return 1;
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

		// Field Object
		// ------------
	    private iCN m_D;
	} // class iCk
} // namespace
