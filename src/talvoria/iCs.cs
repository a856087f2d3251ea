using System;


namespace talvoria
{
	/// <summary>
	/// Node of an extended markup interchange (EMI).
	/// </summary>
	//
	//  CLASS OVERVIEW
	//  --------------
	//
	//  Purpose
	//
	//  This class is the base of all nodes in the tree built for an
	//  interchange.  It keeps the parent and sibling links and resolves
	//  XPath-like steps such as ".", "..", "name[n]", "name[@key=value]",
	//  "name[last()-n]" and "name[key=value]".
	//
	//  Usage
	//
	//  Node values are read through the iCN grouping object.  Nodes are
	//  created by the node factory iCx.
	//
	internal class iCs : RBk
	{
		/// <summary>
		/// Return the containing node for this node.
		/// </summary>
		/// <returns>Containing node for this node or null if this
		/// node is the top-most group or a singleton not yet
		/// assigned a group.</returns>
		//
		//  METHOD GetParentNode()
		//  -------------------------------
		public iCs U()
		{
			return m_Parent;
		} // METHOD GetParentNode()


		/// <summary>
		/// Set the containing node for this node.
		/// </summary>
		/// <param name="l">Containing node for this node or
		/// null to clear.</param>
		//
		//  METHOD SetParentNode()
		//  ----------------------
		public void h(iCs l)
		{
			m_Parent = l;
		} // METHOD SetParentNode()


		private iCs m_Parent = null;
	
		/// <summary>
		/// Return the number of children.
		/// </summary>
		/// <returns>Number of nodes that are children to this node.</returns>
		//
		//  METHOD GetChildCount()
		//  ----------------------
		public virtual int OA()
		{
			return 0;
		} // METHOD GetChildCount()


		/// <summary>
		/// Return the first child in the child list.
		/// </summary>
		/// <returns>First child node in this node or null if no children.</returns>
		//
		//  METHOD GetFirstChild()
		//  ----------------------
		public virtual iCs ON()
		{
			return null;
		} // METHOD GetFirstChild()


		/// <summary>
		/// Return the last child in the child list.
		/// </summary>
		/// <returns>Last child node in this node or null if no children.</returns>
		//
		//  METHOD GetLastChild()
		//  ---------------------
		public virtual iCs Oy()
		{
			return null;
		} // METHOD GetLastChild()


		/// <summary>
		/// Return a tag name for the node.
		/// </summary>
		/// <returns>
		/// Empty string (if optional).
		/// </returns>
		//
		//  METHOD GetTagName()
		//  -------------------
		public virtual string Or()
		{
			return "";
		} // METHOD GetTagName()
    

		/// <summary>
		/// Return a tag value for the node
		/// </summary>
		/// <returns>
		/// Empty string (if optional).
		/// </returns>
		//
		//  METHOD GetTagValue()
		//  -------------------
		public virtual string OO()
		{
			return "";
		} // METHOD GetTagValue()


		public virtual int OE()
		{
			return 0;
		} // METHOD GetURTType()


		/// <summary>
		/// Return the next sibling node of this item.
		/// </summary>
		/// <returns>Next sibling to this node or null if no next sibling
		/// node.</returns>
		//
		//  METHOD GetNextNode()
		//  --------------------
		public iCs T()
		{
			return m_Next;
		} // METHOD GetNextNode()


		/// <summary>
		/// Set the next sibling node of this item and link it back to
		/// this item.
		/// </summary>
		/// <param name="l">Next sibling to this node or null to clear next sibling node.</param>
		//
		//  METHOD SetNextNode()
		//  --------------------
		public void e(iCs l)
		{
			m_Next = l;
			if (l != null)
			{
				l.m_Prev = this;
			}
		} // METHOD SetNextNode()


		/// <summary>
		/// Return the previous sibling node of this item
		/// </summary>
		/// <returns>Previous sibling node of this item.</returns>
		//
		//  METHOD GetPrevNode()
		//  --------------------
		public iCs p()
		{
     		return this.m_Prev;
		} // METHOD GetPrevNode()


		/// <summary>
		/// Set the previous sibling node of this item and link it forward
		/// to this item.
		/// </summary>
		/// <param name="l">Prior sibling to this node or null to clear prior sibling node.</param>
		//
		//  METHOD SetPrevNode()
		//  --------------------
		public void v(iCs l)
		{
     		this.m_Prev = l;
			if (l != null)
			{
				l.m_Next = this;
			}
		} // METHOD SetPrevNode()


    	/// <summary>
    	/// Append the child node to the end of the child list of this node.
    	/// </summary>
    	/// <param name="l">Child node.</param>
    	//
    	//  METHOD AppendChildNode()
    	//  ------------------------
    	public virtual void Vl(iCs l)
		{}
		// METHOD AppendChildNode()
    
    
    	/// <summary>
    	/// Insert a child node into the child list.
    	/// </summary>
    	/// <param name="l">Child node.</param>
    	/// <param name="flags">1 to make the node the only child.</param>
    	//
    	//  METHOD InsertChildNode()
    	//  ------------------------
    	public virtual void Vt(iCs l, int flags)
		{}
		// METHOD InsertChildNode()


		/// <summary>
		/// Return the grouping object for this EMI node.
		/// </summary>
		/// <returns>Grouping object or null if the node has none.</returns>
		//
		//  METHOD GetGroupingObject()
		//  --------------------------
		public virtual iCN OQ()
		{
			return null;
		} // METHOD GetGroupingObject()


		public virtual iCN Ok()
		{
			return null;
		} // METHOD TPGetGroupingObject()
		

		public bool I(string f, string j)
		{
		    iCN n = this.Ok();
			if (n == null)
			{
			    return false;
			}
			iBQ fod = n.L(f);
			if (fod == null)
			{
			    return false;
			}
             return RHz.It(j, fod.h());
		}


		public bool w(string f, string j)
		{
		    iCN n = this.Ok();
			if (n == null)
			{
			    return false;
			}
			iBQ fod = n.L(f);
			if (fod == null)
			{
			    return false;
			}
			if (j == null)
			{
			    return true;
			}

             return RHz.It(j, fod.h());
		}


		public virtual bool VC(string f)
		{
			if (f == null || f.Length == 0 || f.Equals("*"))
			{
				return true;
			}
			if (RHz.It(f, Or()))
			{
				return true;
            }
			return RHz.It(f, this.OO());
		} // METHOD HasName()


        public iCs c(RBD f, bool j)
		{
			iCs n = null;
		    string kTagName = f.J();
			if (kTagName.Equals("."))
			{
				n = this;
			}
			else if (kTagName.Equals(".."))
			{
				n = this.m_Parent;
            }
	        else
	        {
				int kBI = 0;
				int kBR = 0;
				string kTo = "";
                if ((kBI = kTagName.IndexOf("[", StringComparison.Ordinal)) > -1)
                {
                    kBR = kTagName.IndexOf("]", kBI, StringComparison.Ordinal);
                    kTo = RHz.Nv(kTagName, kBI + 1, kBR).Trim();
                    kTagName = RHz.Nv(kTagName, 0, kBI).Trim();
                }
				if (kTagName.Length > 0 & j && !this.VC(kTagName))
				{
				    return null;
				}

				if (kTo.Length > 0 && this.ON() != null)
				{
					if (IsNumber(kTo))
					{
						kBI = ToNumber(kTo);
						if (kBI < 1 || kBI > this.OA())
						{
							return null;
						}
						if (!j)
						{
							n = this.ON();
							while (n != null)
							{
								if (n.VC(kTagName))
								{
									kBI--;
                                }
								if (kBI == 0)
								{
									break;
								}
								n = n.m_Next;
							}
						}
						else if (kBI != 1)
						{
							return null;
						}
					}
					else if (kTo.StartsWith("@", StringComparison.Ordinal))
					{
						string kFN = "";
						string kFV = "";
                        if ((kBI = kTo.IndexOf("=", 1, StringComparison.Ordinal)) > 1)
						{
                            kFN = RHz.Nv(kTo, 1, kBI).Trim();
					    	kBI++;

							kBR = kTo.Length - 1;
							char xc = kTo[kBR];
							if (xc == '"' || xc == '\'')
							{
								while (kTo[kBI] == xc)
								{
									kBI++;
								}
							}
							xc = kTo[kBR];
							if (xc == '"' || xc == '\'')
							{
								while (kTo[kBR] == xc)
								{
									kBR--;
								}
							}
                            kFV = RHz.Nv(kTo, kBI, kBR + 1).Trim();
						}
						else
						{
							kFN = RHz.IM(kTo, 1).Trim();
						}
						if (!j)
						{
							n = this.ON();
							while (n != null)
							{
								if (n.VC(kTagName) && n.I(kFN, kFV))
								{
									break;
								}
								n = n.m_Next;
							}
						}
						else if (!I(kFN, kFV))
						{
							return null;
						}
					}
					else if (kTo.StartsWith("last()", StringComparison.Ordinal))
					{
						kBR = 0;
						kBI = kTo.IndexOf("-", StringComparison.Ordinal);
						if (kBI > -1)
						{
							string kBC = RHz.IM(kTo, kBI + 1).Trim();
							if (IsNumber(kBC))
							{
								kBR = ToNumber(kBC);
							}
							else
							{
								return null;
							}
						}
						n = Oy();
						while (n != null)
						{
							if (n.VC(kTagName))
							{
								if (kBR == 0)
								{
									break;
								}
								kBR--;
							}
							n = n.m_Prev;
						}
					}
					else
					{
						string kFN = "";
						string kFV = "";
						kBI = kTo.IndexOf("=", StringComparison.Ordinal);
						if (kBI > 0)
						{
							kFN = RHz.Nv(kTo, 0, kBI).Trim();
							++kBI;

							kBR = kTo.Length - 1;
							char xc = kTo[kBR];
							if (xc == '"' || xc == '\'')
							{
								while (kTo[kBI] == xc)
								{
									kBI++;
								}
							}
							xc = kTo[kBR];
							if (xc == '"' || xc == '\'')
							{
								while (kTo[kBR] == xc)
								{
									kBR--;
								}
							}
                            kFV = RHz.Nv(kTo, kBI, kBR + 1).Trim();
						}
						else
						{
							kFN = kTo.Trim();
							kFV = null;
						}
						if (!j)
						{
							n = this.ON();
							while (n != null)
							{
								if (n.VC(kTagName) && n.w(kFN, kFV))
								{
									break;
								}
								n = n.m_Next;
							}
						}
						else if (!this.w(kFN, kFV))
						{
							return null;
						}
					}
				}
				else if (!j)
				{
					n = this.ON();
					while (n != null)
					{
						if (n.VC(kTagName))
						{
							break;
						}
						n = n.m_Next;
					}
				}
			}
			if (j)
			{
				n = this;
			}
			if (f.n() && n != null)
			{
			    return n.c(f, false);
			}
			return n;
		}


        public virtual string v()
		{
			if (this.m_Parent != null)
			{
				return this.m_Parent.D(this);
			}
			return "";
		} // METHOD GetXPath()
    
    
		internal protected string D(iCs f)
        {
            string kXPath = v();
			int n = 0;
			string kTagName = f.Or();
			for (iCs xln = this.ON(); xln != null; xln = xln.m_Next)
			{
				if (RHz.It(kTagName, xln.Or()))
				{
					n++;
				}
				if (xln == f)
				{
					return kXPath + "/" + kTagName + "[" + n.ToString() + "]";
				}
            }
			return kXPath;
        }
    

		private static bool IsNumber(string kT)
        {
			int n = kT.Length;
			for (int i = 0; i < n; i++)
            {
				if (!char.IsDigit(kT[i]))
				{
				    return false;
                }
            }
			return true;
        } // static METHOD IsNumber()


		private static int ToNumber(string kT)
		{
			int r = 0;
			int n = kT.Length;
			for (int i = 0; i < n; i++)
            {
				r = r * 10 + (kT[i] - '0');
			}
			return r;
        } // static METHOD ToNumber()
    
    
		////////////////////////////////////////////////////////////////////////
		//
		// Constructors
		//
		////////////////////////////////////////////////////////////////////////
        
    
		/// <summary>
		/// Constructor.  Nodes are normally created by the node factory.
		/// </summary>
		//
		//  CONSTRUCTOR el iCs()
		//  --------------------
		public iCs()
		{
		} // CONSTRUCTOR el iCs()
		
		////////////////////////////////////////////////////////////////////////
		//
		// Class Variables
		//
		////////////////////////////////////////////////////////////////////////
		
		private iCs m_Next = null;
		private iCs m_Prev = null;
	} // class iCs
} // namespace
