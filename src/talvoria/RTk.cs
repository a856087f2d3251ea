using System;

namespace talvoria
{
	/// <summary>
	/// Definition of an EDI message
	/// </summary>
	internal sealed class RTk : RGV
	{
		private string mTag = ""; private RCi mParts = new RCi(); private RCi mClassPaths = new RCi();

		/// <summary>
		/// Create empty.
		/// </summary>
		public RTk() : base()
		{
			// Uses kind code 1, the value RTf.J requires from L() before casting a found
			// definition to RTk.
			I(1);
		}

		/// <summary>
		/// Clears this definition
		/// </summary>
		public void v()
		{
			I(1);
			mTag = "";
			this.mParts.Clear();
			mClassPaths.Clear();
		}

		/// <summary>
		/// Override the default. Returns the tag which is the identifier.
		/// </summary>
		public override string Od()
		{
			// Falls back to the name from q() when no tag has been set.
			if(mTag.Length > 0) return mTag;

			return q();
		}

		/// <summary>
		/// Sets the tag.
		/// </summary>
		/// <param name="s">Tag.</param>
		public void B(string s)
		{
			mTag = s;
		}

		/// <summary>
		/// Returns the size of the itempart count
		/// </summary>
		/// <returns> Total of the size</returns>
		public int B()
		{
			return this.mParts.T();
		}

		/// <summary>
		/// Returns the itempart
		/// </summary>
		/// <param name="pIndex">position in the list to return</param>
		/// <returns> Returns the itempart</returns>
		public RsQ J(int pIndex)
		{
			// An index at or past the count returns null. A negative index is not checked here.
			if(pIndex < this.mParts.T()) return (RsQ)this.mParts.s(pIndex);

			return null;
		}

		/// <summary>
		/// Returns the AnItemPart object extracted from the list
		/// </summary>
		/// <param name="pEDIDefnIndex">position of the item to retrieve</param>
		public RGN h(int pEDIDefnIndex)
		{
			// The cast throws InvalidCastException if the part at that index is not an RGN; an
			// out-of-range index yields null.
			return (RGN)J(pEDIDefnIndex);
		}

		/// <summary>
		/// Returns SubSegEDIDefn obj from the list
		/// </summary>
		/// <param name="pEDIDefnIndex">position of the item to retrieve</param>
		public iBk T(int pEDIDefnIndex)
		{
			return (iBk)J(pEDIDefnIndex);
		}

		/// <summary>
		/// Tests if itempart is a string
		/// </summary>
		/// <param name="pEDIDefnIndex">item index</param>
		public bool X(int pEDIDefnIndex)
		{
			RsQ iPart = J(pEDIDefnIndex);

			if(iPart == null) return false;

			return iPart.w();
		}

		/// <summary>
		/// Adds a seg part to the list.
		/// </summary>
		/// <param name="p">Seg part</param>
		public void K(RsQ p)
		{
			this.mParts.Add(p);
		}

		/// <summary>
		/// Convenience method for creating an AnItemPart.
		/// </summary>
		/// <param name="p1">Name</param>
		/// <param name="p2">Type</param>
		/// <param name="p3">Minimum Length</param>
		/// <param name="p4">Maximum Length.</param>
		public void a(string p1, int p2, int p3, int p4)
		{
			f(p1, p2, p3, p4, false);
		}

		/// <summary>
		/// Convenience method for creating an AnItemPart.
		/// </summary>
		/// <param name="p1">Name</param>
		/// <param name="p2">Type</param>
		/// <param name="p3">Minimum Length</param>
		/// <param name="p4">Maximum Length.</param>
		/// <param name="p5">Required.</param>
		public void f(string p1, int p2, int p3, int p4, bool p5)
		{
			Y(p1, p2, p3, p4, p5, "");
		}

		/// <summary>
		/// Convenience method for creating an AnItemPart.
		/// </summary>
		/// <param name="p1">Name</param>
		/// <param name="p2">Type</param>
		/// <param name="p3">Minimum Length</param>
		/// <param name="p4">Maximum Length.</param>
		/// <param name="p5">Required.</param>
		/// <param name="p6">Description.</param>
		public void Y(string p1, int p2, int p3, int p4, bool p5, string p6)
		{
			RGN ip = new RGN();

			((RsQ)ip).U(p1);
			ip.I(p2);
			ip.h(p3);
			ip.X(p4);
			ip.L(p6);

			// M(0) is applied only when the part is required; otherwise the part keeps whatever
			// default RGN has.
			if(p5) ip.M(0);

			K(ip);
		}

		/// <summary>
		/// Convenience method for creating a SubSEGEDIDefn.
		/// </summary>
		/// <param name="p1">Tag.</param>
		/// <param name="p2">Required.</param>
		public void D(string p1, bool p2)
		{
			f(p1, p2, "");
		}

		/// <summary>
		/// Convenience method for creating a SubSEGEDIDefn.
		/// </summary>
		/// <param name="p1">Tag.</param>
		/// <param name="p2">Required.</param>
		/// <param name="p3">Description.</param>
		public void f(string p1, bool p2, string p3)
		{
			iBk temp = new iBk();

			temp.U(p1);
			temp.L(p3);

			if(p2) temp.M(0);

			K(temp);
		}

		/// <summary>
		/// Returns the size in bytes of all of the elements in this segment
		/// </summary>
		public int p()
		{
			// Sums rj() over all parts in order. For example, parts of 3, 2 and 5 give 10.
			int tmp = 0;

			for(int i = 0; i < this.mParts.T(); i++)
			{
				RsQ s = (RsQ)this.mParts.s(i);
				tmp = tmp + s.rj();
			}

			return tmp;
		}

		/// <summary>
		/// Adds a class path to the list
		/// </summary>
		/// <param name="pClsPath">Class path to add</param>
		public void q(RGm pClsPath)
		{
			mClassPaths.Add(pClsPath);
		}

		/// <summary>
		/// Sets the class path list
		/// </summary>
		/// <param name="pClsPaths">List to set</param>
		public void s(RCi pClsPaths)
		{
			// Keeps the caller's list by reference, so later additions through q(RGm) go into that
			// same list.
			mClassPaths = pClsPaths;
		}

		/// <summary>
		/// Invokes each of the class path writes
		/// </summary>
		/// <param name="s">An RTT with some context.</param>
		/// <param name="pSegLevel">Segment level.</param>
		/// <param name="pSegTag">Segment tag.</param>
		/// <param name="pSegPosition">Segment position.</param>
		/// <param name="pSegTotal">Segment total.</param>
		/// <param name="pSegCounter">Segment counter.</param>
		/// <param name="pCallback">Callback.</param>
		public void c(iBj s, int pSegLevel, string pSegTag, int pSegPosition, int pSegTotal, int pSegCounter, RRl pCallback)
		{
			// Class paths run in the order they were added.
			for(int i = 0;i < mClassPaths.T();i++)
			{
				((RGm)mClassPaths.s(i)).X(s, pSegLevel, pSegTag, pSegPosition, pSegTotal, pSegCounter, pCallback);
			}
		}

		/// <summary>
		/// Gets the json tree associated with the message(s).
		/// </summary>
		public override iNB OS()
		{
			RCi properties = new RCi();
			properties.Add(iHf.L("tag", Od()));
			properties.Add(iHf.L("name", q()));
			properties.Add(iHf.s("minOccurs", base.p()));
			properties.Add(iHf.s("maxOccurs", c()));

			iNB o = iHf.a("seg", properties, "");

			// Parts are exported before class paths, so the child order in the tree is parts
			// first, then paths.
			for(int i = 0; i < B(); i++)
			{
				RsQ tmpPart = J(i);
				o.U(tmpPart.rZ());
			}

			for(int i = 0; i < mClassPaths.T(); i++)
			{
				RGm x = (RGm)mClassPaths.s(i);
				o.U(x.T());
			}

			return o;
		}
	}
}
