/*
 * Models a choice point in an SBDH structure as a node with tag 2 that owns an ordered list of
 * child RsQ nodes and a list of BusinessMessageCheck rules. Children arrive either ready-made
 * through addChild or built by addElement, which wraps the arguments in a new BusinessMessageRef
 * named after this node. The other methods walk the two lists: getLength sums the children,
 * validateContent runs every check, equals compares child by child, toXML writes children then
 * checks, and assignFrom copies both lists.
 */
using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	/// <summary>  Class to handle any refernce identified in an SBDH following a choice
	/// node.
	/// </summary>
	internal sealed class ChoiceNode:RsQ
	{
		private RCi barList = new RCi();
		private RCi checkList = new RCi();

		override public int getTag()
		{
			return 2;
		}

		/// <summary>
		/// The length is the sum of the children's lengths, so an empty choice reports 0.
		/// </summary>
		override public int getLength()
		{
			int total = 0;
			
			for (int i = 0; i < barList.size(); i++)
			{
				RsQ cur = (RsQ) barList.elementAt(i);
				total += cur.getLength();
			}
			
			return total;
		}

		public int totalChild()
		{
			return barList.size();
		}

		public RsQ getChild(int i)
		{
			// Only indexes at or past the end return null; the lower bound is not tested here.
			if (i >= barList.size())
				return null;
			return (RsQ)barList.elementAt(i);
		}
		
		public void  addChild(RsQ child)
		{
			barList.Add(child);
		}

		public void  addElement(int elemType, int min, int max, bool cde)
		{
			this.addElement(elemType, min, max, cde, "");
		}
		/// <summary>
		/// The child's name is this node's name plus its 1-based position, so under a node named
		/// "X" that already has two children the new element is named "X.3".
		/// </summary>
		public void  addElement(int elemType, int min, int max, bool cde, System.String element)
		{
			// Create new BusinessMessageRef Object
			BusinessMessageRef theBusinessMessageRef = new BusinessMessageRef();
			((RsQ) theBusinessMessageRef).setName(getName() + "." + ((int) (totalChild() + 1)).ToString());
			theBusinessMessageRef.setType(elemType);
			theBusinessMessageRef.setMinOccur(min);
			theBusinessMessageRef.setMaxOccur(max);
			theBusinessMessageRef.setElement(element);
			
			// Only when cde is true is the CDE indicator set to 0; otherwise it stays at whatever
			// BusinessMessageRef starts with.
			if (cde == true)
			{
				// we need to denote that this is the CDE section
				theBusinessMessageRef.setCdeIndicator(0);
			}
			
			// Now add the operator object to this choice element
			this.addChild(theBusinessMessageRef);
		}
		
		public void  addCheckList(BusinessMessageCheck bmc)
		{
			checkList.Add(bmc);
		}

		/// <summary>
		/// Keeps the caller's list object itself, so later changes the caller makes to that list
		/// also change this node's checks.
		/// </summary>
		public void  setCheckList(RCi list)
		{
			checkList = list;
		}

		/// <summary>
		/// Every check receives the same arguments and the same ret object, in list order.
		/// </summary>
		public void  validateContent(iBj sbdh, int major, System.String minor, int status, int check, int error, RRl ret)
		{
			for (int i = 0; i < checkList.size(); ++i)
				((BusinessMessageCheck) checkList.elementAt(i)).validateContent(sbdh, major, minor, status, check, error, ret);
		}

		public override bool equals(RsQ aRsQ)
		{
			// Testing the tag first is what makes the cast to ChoiceNode below valid.
			if (aRsQ.getTag() != 2)
			{
				return false;
			}
			//use smart comparison from base class
			if (!base.equals(aRsQ))
			{
				return false;
			}
			//test specific class
			ChoiceNode a = (ChoiceNode) aRsQ;
			//get child entries
			RCi aList = barList;
			RCi bList = a.barList;
			
			// A missing list is treated as empty, so a null list and an empty list compare as
			// equal.
			if (aList == null)
				aList = new RCi();
			if (bList == null)
				bList = new RCi();
			
			// check for same number of child entries
			if (aList.size() != bList.size())
			{
				return false;
			}

			//intelligent equality check
			for (int i = 0; i < aList.size(); i++)
			{
				RsQ aEntry = (RsQ) aList.elementAt(i);
				RsQ bEntry = (RsQ) bList.elementAt(i);
				// Tags are compared before equals is called, so two children are never compared
				// across node types.
				if ((aEntry.getTag() != bEntry.getTag()) || !aEntry.equals(bEntry))
				{
					return false;
				}
			}

			return true;
		}

		public override iNB toXML()
		{
			RCi alist = new RCi();
			alist.Add(iHf.makeTriad("name", getName()));
			alist.Add(iHf.makeTriad("minOccurs", getMinOccur()));
			alist.Add(iHf.makeTriad("maxOccurs", getMaxOccur()));
			
			// The element is named "cde" and carries name, minOccurs and maxOccurs; child elements
			// come first and check elements after them.
			iNB returnE = iHf.makeE("cde", alist, "");
			
			for (int i = 0; i < this.totalChild(); i++)
			{
				RsQ cur = this.getChild(i);
				returnE.add(cur.toXML());
			}
			
			for (int i = 0; i < checkList.size(); i++)
			{
				BusinessMessageCheck aBusinessMessageCheck = (BusinessMessageCheck) checkList.elementAt(i);
				returnE.add(aBusinessMessageCheck.toXML());
			}
			
			return returnE;
		}

		/// <summary>
		/// Only the list entries are copied, so both nodes end up sharing the same child and check
		/// objects.
		/// </summary>
		public void  assignFrom(ChoiceNode aOb)
		{
			base.assignFrom(aOb);
			barList.Clear();
			checkList.Clear();
			for (int i = 0; i < aOb.barList.size(); i++)
			{
				barList.Add(aOb.barList.elementAt(i));
			}
			for (int i = 0; i < aOb.checkList.size(); i++)
			{
				checkList.Add(aOb.checkList.elementAt(i));
			}
			return ;
		}
	}
}
