using System;
using System.Text;

namespace talvoria
{
	/// <summary>
	/// Concrete specification for how an STX/END delimited transmission is separated.
	/// </summary>
	internal sealed class RTx : RiR
	{
		/// <summary>
		/// The tokenizer and the four definitions are built once and reused for every parse.
		/// </summary>
		private RTV mTokenizer = new RTV(); private RTk mStxDefn = new RTk(); private RTk mBatDefn = new RTk(); private RTk mEobDefn = new RTk(); private RTk mEndDefn = new RTk();

		/// <summary>
		/// Create a new specification.
		/// </summary>
		public RTx() : base()
		{
			mTokenizer.v(null);

			// Control segment tags in their fixed positions. MHD and MTR have no definition in VV.
			base.G = new string[]{"STX", "BAT", "MHD", "MTR", "EOB", "END"};
			
			//STX
			this.SetupSegment("STX", mStxDefn);

			//BAT
			this.SetupSegment("BAT", mBatDefn);

			//EOB
			this.SetupSegment("EOB", mEobDefn);

			//END
			this.SetupSegment("END", mEndDefn);
		}

		/// <summary>
		/// Context is required.
		/// </summary>
		public override void Oi()
		{
			base.Oi();
			mTokenizer.v(null);
		}

		/// <summary>
		/// Supports sub elements.
		/// </summary>
		/// <returns>3.</returns>
		public override int OG()
		{
			return 3;
		}

		/// <summary>
		/// Reset.
		/// </summary>
		public override void OV()
		{
			base.OV();
			mTokenizer.M();
		}

		/// <summary>
		/// Setup what characters are used to tokenize things.
		/// </summary>
		/// <param name="pSeparators">Separator object.</param>
		public override void Vk(Rsj pSeparators)
		{
			// Separator characters for this format. B receives '\0'.
			pSeparators.c('+');
			pSeparators.X('\'');
			pSeparators.o(':');
			pSeparators.B('\0');
			pSeparators.f('?');
			pSeparators.a('=');
		}

		/// <summary>
		/// Always no prefix.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		/// <returns>Empty.</returns>
		public override string VP(iCN pSegment)
		{
			return "";
		}

		/// <summary>
		/// Always no suffix.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		/// <returns>Empty.</returns>
		public override string Vd(iCN pSegment)
		{
			return "";
		}

		/// <summary>
		/// Grab the tag.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		/// <returns>Seg tag.</returns>
		public override string VS(iCN pSegment)
		{
			return pSegment.z(0);
		}

		/// <summary>
		/// Grab the tag.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		/// <returns>Seg tag.</returns>
		public override string Vm(iCN pSegment)
		{
			// Returns the first component when the second element is composite, otherwise its
			// plain value.
			iBQ tmp = pSegment.s(1);

			if(tmp.q() > 0)
			{
				return tmp.U(0).s();
			}

			return tmp.B();
		}

		/// <summary>
		/// A segment has been received and its seg sep type is available.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		public override void VG(iCN pSegment)
		{
			string tmpTag = pSegment.D();
			if("MHD".Equals(tmpTag))
			{
				//we need the message tag type
				iBQ msgHdr = pSegment.s(1);

				// The message type is taken only when the header's second element has at least two
				// components.
				if(msgHdr.q() >= 2)
				{
					this.Vj(msgHdr.U(1).s());
				}
			}
		}

		/// <summary>
		/// Always no wrapper.
		/// </summary>
		/// <returns>Empty.</returns>
		public override string Ox()
		{
			return "";
		}

		/// <summary>
		/// Start parsing a source string.
		/// </summary>
		/// <param name="pReader">Reader.</param>
		/// <param name="pText">Source string.</param>
		/// <returns>Generated segment.</returns>
		public override iCN VA(RiG pReader, string pText)
		{
			return Tokenize(pReader, pText);
		}

		/// <summary>
		/// Returns the definitions for a given Segment.
		/// </summary>
		/// <param name="pSegTag">Seg tag in question.</param>
		/// <returns>Segment definition.</returns>
		public override RTk VV(string pSegTag)
		{
			if("STX".Equals(pSegTag)) return mStxDefn;

			if("BAT".Equals(pSegTag)) return mBatDefn;

			if("EOB".Equals(pSegTag)) return mEobDefn;

			if("END".Equals(pSegTag)) return mEndDefn;

			return null;
		}

		/// <summary>
		/// Always no tag for this.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		/// <returns>Empty.</returns>
		public override string VZ(iCN pSegment)
		{
			return "";
		}

		/// <summary>
		/// Always false. You need a type to differentiate.
		/// </summary>
		public override bool OH()
		{
			return false;
		}

		/// <summary>
		/// Convenience for setting up a segment.
		/// </summary>
		public override void Vu(iCN pSegment)
		{
			pSegment.J(VV("STX"));
		}

		/// <summary>
		/// Convenience for setting up a segment.
		/// </summary>
		public override void Vx(iCN pSegment)
		{
			pSegment.J(VV("BAT"));
		}

		/// <summary>
		/// Convenience for setting up a segment.
		/// </summary>
		public override void Ql(RTf pMsgDefn, string pTag, iCN pSegment)
		{
			if(pMsgDefn != null)
			{
				pSegment.J(pMsgDefn.B(0));
			}
			else
			{
				pSegment.n("MHD");
			}
		}

		/// <summary>
		/// Convenience for setting up a segment.
		/// </summary>
		public override void Vi(iCN pSegment)
		{
		}

		/// <summary>
		/// Starts parsing out the tokens in parts.
		/// </summary>
		private iCN Tokenize(RiG pReader, string pText)
		{
			// The check is ordinal and case-sensitive, so text must begin exactly with "STX". Any
			// leading whitespace or byte-order mark fails.
			if(!pText.StartsWith("STX", System.StringComparison.Ordinal))
			{
				throw new RBi(1099, "Could not locate STX segment. Make sure the Encoding set matches the document encoding.");
			}

			Rsj tmpSD = this.h();
			
			// The tokenizer is cleared before new separators are set, so no partial buffer or
			// segment carries over from an earlier call.
			mTokenizer.c();
			mTokenizer.B(tmpSD);
			
			mTokenizer.uC(this.VV("STX"));
			mTokenizer.h(pReader, pText);

			// Flushes a trailing segment that had no terminator.
			mTokenizer.EW();

			// This is the last segment emitted, or null if none was produced.
			return mTokenizer.w();
		}

		/// <summary>
		/// Assumes fully defined IDs.
		/// </summary>
		/// <param name="pTag">Tag ID of the segment.</param>
		/// <param name="pDefn">Segment definition to fill.</param>
		private void SetupSegment(string pTag, RTk pDefn)
		{
			pDefn.U(pTag);
			pDefn.B(pTag);

			if("STX".Equals(pTag))
			{
				// Parts are indexed in the order they are added, so T(0) to T(3) refer to STX1 to
				// STX4.
				pDefn.D("STX1", false);
				iBk tmp1 = pDefn.T(0);
				tmp1.M(1, 0, -1, false);
				tmp1.M(3, 1, 1, false);

				pDefn.D("STX2", false);
				iBk tmp2 = pDefn.T(1);
				tmp2.M(3, 0, -1, true);
				tmp2.M(3, 0, -1, true);
				

				pDefn.D("STX3", false);
				iBk tmp3 = pDefn.T(2);
				tmp3.M(3, 0, -1, false);
				tmp3.M(3, 0, -1, true);
				

				pDefn.D("STX4", false);
				iBk tmp4 = pDefn.T(3);
				tmp4.M(5, 6, 6, false);
				tmp4.M(6, 6, 6, true);

				pDefn.f("STX5", 3, 0, -1, false);
				pDefn.f("STX6", 3, 0, -1, true);
				pDefn.f("STX7", 3, 0, -1, true);
				pDefn.f("STX8", 3, 1, 1, true);

				return;
			}
			
			// Only the END tag passes this test, so BAT and EOB keep an empty part list.
			if(!Rim.U(pTag, "BAT") && !Rim.U(pTag, "EOB") && Rim.U(pTag, "END"))
			{
				pDefn.a("END1", 4, 1, 5);
			}
		}
	}
}
