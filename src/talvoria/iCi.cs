namespace talvoria
{
	/// <summary>
	/// Container node of an extended element interchange (EEI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class holds the child list common to all container nodes:
	//  interchange, functional group, transaction set, value and root
	//  nodes.
	//
	//  Usage
	//
	//  Children are added with Vl() and Vt().  Nodes are created by the
	//  node factory iCx.
	//
	internal class iCi : iCs
	{
		/// <summary>
		/// Return the number of children.
		/// </summary>
		/// <returns>Number of nodes that are children to this node.</returns>
		//
		//  METHOD GetChildCount()
		//  ----------------------
		public override int OA()
		{
			return this.m_ChildCount;
		} // METHOD GetChildCount()


		/// <summary>
		/// Return the first child in the child list.
		/// </summary>
		/// <returns>First child node in this node or null if no children.</returns>
		//
		//  METHOD GetFirstChild()
		//  ----------------------
		public override iCs ON()
		{
			return m_FirstNext;
		} // METHOD GetFirstChild()


		/// <summary>
		/// Return the last child in the child list.
		/// </summary>
		/// <returns>Last child node in this node or null if no children.</returns>
		//
		//  METHOD GetLastChild()
		//  ---------------------
		public override iCs Oy()
		{
			return this.m_LastChild;
		} // METHOD GetLastChild()


    	public override int OE()
		{
			return 0;
		} // METHOD GetURTType()
    
 
		/// <summary>
		/// Append the child node to the end of the child list of this node.
		/// </summary>
		/// <param name="l">Child node.</param>
		//
		//  METHOD AppendChildNode()
		//  ------------------------
		public override void Vl(iCs l)
		{
			l.h(this);
			CommonInsertChildNode(this.m_LastChild, l);
    	} // METHOD AppendChildNode()
    
    
		/// <summary>
		/// Insert a child node into the child list.
		/// </summary>
		/// <param name="l">Child node.</param>
		/// <param name="flags">1 to make the node the only child, else the
		/// node is appended.</param>
		//
		//  METHOD InsertChildNode()
		//  ------------------------
		public override void Vt(iCs l, int flags)
		{
			l.h(this);
			if (flags == 1)
			{
				m_FirstNext = this.m_LastChild = l;
				this.m_ChildCount = 1;
				return;
			}
			this.Vl(l);
		} // METHOD InsertChildNode()


    	////////////////////////////////////////////////////////////////////////
    	//
    	// Private methods
    	//
    	////////////////////////////////////////////////////////////////////////
    
    	
    	//
    	//  METHOD CommonInsertChildNode()
    	//  ----------------------------
		private void CommonInsertChildNode(iCs n, iCs l)
		{
			this.m_ChildCount++;
			if (m_FirstNext == null || this.m_LastChild == null || n == null)
			{
				AppendNode(l);
				return;
			}
			iCs t = n.T();
			n.e(l);
			l.e(t);
			if (t == null)
			{
				this.m_LastChild = l;
			}
		} // METHOD CommonInsertChildNode()
		
		///<summary>
		/// Puts the node at the front of the child list, or makes it the
		/// only child if the list is empty.
		/// </summary>
		//
		//  PRIVATEMETHOD AppendNode(iCs)
		//  --------------------------------
		private void AppendNode(iCs l)
		{
			iCs t = m_FirstNext;
			if (t == null)
			{
				m_FirstNext = this.m_LastChild = l;
				l.v((iCs)null);
				l.e(null);
				return;
			}
			l.e(t);
			l.v((iCs)null);
			t.v(l);
			m_FirstNext = l;
		} // METHOD AppendNode()
    
    
    	////////////////////////////////////////////////////////////////////////
    	//
    	// Constructors
    	//
    	////////////////////////////////////////////////////////////////////////
    
    	
    	/// <summary>
    	/// Constructor.  Nodes are normally created by the node factory.
    	/// </summary>
    	//
    	//  CONSTRUCTOR el iCi()
    	//  --------------------
    	public iCi()
    	{
    	} // CONSTRUCTOR el iCi()
    
    	
    	////////////////////////////////////////////////////////////////////////
    	//
    	// Class variables
    	//
    	////////////////////////////////////////////////////////////////////////
    	
    	private iCs m_FirstNext = null;
    	private iCs m_LastChild = null;
   		private int m_ChildCount = 0;
	} // class iCi
} // namespace
