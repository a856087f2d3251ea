using System;

namespace talvoria
{
	/// <summary>
	/// Root container node of an extended element interchange (EEI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class is the top-most node of the tree.  It has no tag name,
	//  no tag value and no grouping object, and matches only the name
	//  "root".
	//
    internal sealed class iCR : iCi
	{
        ////////////////////////////////////////////////////////////////////////
        //
        // Class variables
        //
        ////////////////////////////////////////////////////////////////////////
        private const string s_TAG = "root";


        ////////////////////////////////////////////////////////////////////////
        //
        // Methods specific to this class
        //
        ////////////////////////////////////////////////////////////////////////
		public override string Or()
		{
			return "";
		}


		public override string OO()
		{
			return "";
		}


    	public override int OE()
		{
			return 6;
		} // METHOD GetURTType()


		public override iCN OQ()
		{
			return null;
		} // METHOD GetGroupingObject()


		public override bool VC(string f)
		{
			return s_TAG.Equals(f);
		} // METHOD HasName()
	} // class iCR
} // namespace
