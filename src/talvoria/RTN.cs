using System;
using System.Text;

namespace talvoria
{
	/// <summary>
	/// Concrete specification for how a fixed-width transmission is separated.
	/// </summary>
	internal sealed class RTN : RiR
	{
		private const string TxsTag = "TXS"; private const string TxeTag = "TXE"; private const string IxeTag = "IXE";

		private RTk mIxsDefn = new RTk(); private RTk mTxsDefn = new RTk(); private RTk mTxeDefn = new RTk(); private RTk mIxeDefn = new RTk();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public RTN() : base()
		{
			SetupStandard();
			SetupDefinitions();
		}

		/// <summary>
		/// Context is required.
		/// </summary>
		public override void Oi()
		{
			base.Oi();
		}

		/// <summary>
		/// Sub element count.
		/// </summary>
		/// <returns>4.</returns>
		public override int OG()
		{
			return 4;
		}

		/// <summary>
		/// Setup what characters are used to tokenize things.
		/// </summary>
		/// <param name="pSeparators">Separator object.</param>
		public override void Vk(Rsj pSeparators)
		{
			//no delimiters or suffix/pre-crap
			pSeparators.c('\0');
			// Every separator is '\0', so ordinary text never splits; records are cut by field
			// widths in VG instead.
			pSeparators.X('\0');
			pSeparators.o('\0');
			pSeparators.B('\0');
			pSeparators.f('\0');
		}

		/// <summary>
		/// Always no prefix.
		/// </summary>
		/// <param name="pSegment">N/A.</param>
		/// <returns>Empty.</returns>
		public override string VP(iCN pSegment)
		{
			return "";
		}

		/// <summary>
		/// Always no suffix.
		/// </summary>
		/// <param name="pSegment">N/A.</param>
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
			// The tag for this format is read from element index 2.
			return pSegment.z(2);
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
		/// Grab the tag.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		/// <returns>Seg tag.</returns>
		public override string Vm(iCN pSegment)
		{
			return pSegment.s(0).B();
		}

		/// <summary>
		/// A segment has been received and its seg sep type is available.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		public override void VG(iCN pSegment)
		{
			if(TxsTag.Equals(pSegment.D()))
			{
				//skim off the attrs
				this.Vj(pSegment.s(1).B());
				return;
			}

			if(Rim.U(pSegment.D(), TxeTag))
			{
				//skim off the attrs
				this.Vj("");
				return;
			}

			// TXE has already returned above, so only IXS ends here.
			if("IXS".Equals(pSegment.D()) || TxeTag.Equals(pSegment.D()))
			{
				//IXS doesn't count for anything (special case)
				return;
			}

			RTk tmpSegMatch = pSegment.p();

			// Slicing applies only when the whole record arrived as a single element.
			if(tmpSegMatch != null && pSegment.M() == 1)
			{
				//strict fixed width match
				if(tmpSegMatch.B() > 1)
				{
					//minimum 2 items for a segment (fixed width or other)

					String tmpVarSegField = pSegment.s(0).h();

					for(int i = 0; i < tmpSegMatch.B(); i++)
					{
						RGN tmpIPer = (RGN)tmpSegMatch.J(i);
						// Slots are added on demand, one per definition part, as the index reaches
						// the current element count.
						if(pSegment.M() == i)
						{
							//this is the next segment
							pSegment.An(new iBQ());
						}

						iBQ pf = pSegment.s(i);
						String tmpSegFieldCpy = tmpVarSegField;
						// The text is cut by each part's rj() width. For example, widths 3, 2 and
						// 5 over "ABC01XYZ" give "ABC", "01" and "XYZ" padded with spaces to width
						// 5. Any part after that gets all spaces.
						if(tmpSegFieldCpy.Length > tmpIPer.rj())
						{
							tmpSegFieldCpy = RHz.Nv(tmpSegFieldCpy, 0, tmpIPer.rj());
							tmpVarSegField = RHz.IM(tmpVarSegField, tmpIPer.rj());
						}
						else
						{
							//not sure we even have an element right now (ie. one item)
							StringBuilder tmpTestSF = new StringBuilder(tmpSegFieldCpy);
							RiR.Y(tmpIPer.rj() - tmpSegFieldCpy.Length, ' ', tmpTestSF);
							tmpSegFieldCpy = tmpTestSF.ToString();
							tmpVarSegField = "";
						}

						pf.J(tmpSegFieldCpy);
					}
				}
			}
		}

		/// <summary>
		/// Control handled differently.
		/// </summary>
		public override bool Ou()
		{
			return false;
		}

		/// <summary>
		/// No value wrapper.
		/// </summary>
		public override bool OZ()
		{
			return false;
		}

		/// <summary>
		/// No method overload.
		/// </summary>
		public override bool El()
		{
			return false;
		}

		/// <summary>
		/// No method overload.
		/// </summary>
		public override bool EC()
		{
			return false;
		}

		/// <summary>
		/// No method overload.
		/// </summary>
		public override bool EF()
		{
			return false;
		}

		/// <summary>
		/// Always false. You need a type to differentiate.
		/// </summary>
		public override bool OH()
		{
			return false;
		}

		/// <summary>
		/// Just a helper.
		/// </summary>
		/// <returns>3.</returns>
		public override int Et()
		{
			return 3;
		}

		/// <summary>
		/// Not parsed directly.
		/// </summary>
		/// <param name="pReader">Reader.</param>
		/// <param name="pText">Source text.</param>
		/// <returns>Always null.</returns>
		public override iCN VA(RiG pReader, string pText)
		{
			return null;
		}

		/// <summary>
		/// Returns the definitions for a given Segment.
		/// </summary>
		/// <param name="pSegTag">Seg tag in question.</param>
		/// <returns>Segment definition.</returns>
		public override RTk VV(string pSegTag)
		{
			if("IXS".Equals(pSegTag)) return mIxsDefn;

			if(TxsTag.Equals(pSegTag)) return mTxsDefn;

			if(TxeTag.Equals(pSegTag)) return mTxeDefn;

			if(IxeTag.Equals(pSegTag)) return mIxeDefn;

			return null;
		}

		/// <summary>
		/// Always no wrapper.
		/// </summary>
		/// <returns> Empty.</returns>
		public override string Ox()
		{
			return "";
		}

		/// <summary>
		/// Simple composite here.
		/// </summary>
		/// <param name="pSegment">A segment.</param>
		public override void Vu(iCN pSegment)
		{
			pSegment.J(mIxsDefn);
		}

		/// <summary>
		/// Convenience for setting up segment.
		/// </summary>
		public override void Vx(iCN pSegment)
		{
			//nothing
		}

		/// <summary>
		/// Convenience for setting up segment.
		/// </summary>
		public override void Ql(RTf pMsgDefn, string pTag, iCN pSegment)
		{
			if(pSegment.M() == 1)
			{
				//this is just the tag, start filling in the stats

				iBQ tmpTag = pSegment.s(0);

				String tmpTransTSCtrlNum = "";
				String tmpWholeSet = tmpTag.h();
				int tmpIndex = 0;
				// Leading CR and LF characters are skipped before the fixed offsets are measured.
				while(tmpIndex < tmpWholeSet.Length
					&& (tmpWholeSet[tmpIndex] == '\r' || tmpWholeSet[tmpIndex] == '\n'))
				{
					tmpIndex++;
				}

				// At least 5 characters are needed after the skipped line breaks. The characters
				// at offsets 3 and 4 go to Vj, and offsets 28 to 32 are read only when 33
				// characters are present.
				if(tmpIndex >= 0 && tmpWholeSet.Length >= tmpIndex + 3 + 2)
				{
					tmpTransTSCtrlNum = RHz.Nv(tmpWholeSet, tmpIndex + 3, tmpIndex + 3 + 2);
					this.Vj(tmpTransTSCtrlNum);

					if(tmpWholeSet.Length >= tmpIndex + 33)
					{
						tmpTransTSCtrlNum = RHz.Nv(tmpWholeSet, (tmpIndex + 28), (tmpIndex + 28 + 5));
					}
					else
					{
						tmpTransTSCtrlNum = "";
					}
				}

				// Fills element slots 0, 1 and 2 with the tag, Ob() and the extracted value, which
				// is "" when the text was too short.
				pSegment.q(0, pTag);
				pSegment.q(1, this.Ob());
				pSegment.q(2, tmpTransTSCtrlNum);
			}
			else
			{
				//this is for those segs after the TXS tag which we don't need to strucutre
				pSegment.J(this.mTxsDefn);
			}

			// Runs on both branches, so later segment lookups through the TXS definition see this
			// message definition.
			this.mTxsDefn.L((RGV)pMsgDefn); //required for segment lookups after
		}

		/// <summary>
		/// Convenience for setting up segment.
		/// </summary>
		public override void rE(RTf pMsgDefn, iCN pHeader, iCN pSegment, int pCount)
		{
			pSegment.J(this.mTxeDefn);
		}

		/// <summary>
		/// Convenience for setting up segment.
		/// </summary>
		public override void EZ(iCN pHeader, iCN pSegment, int pCount)
		{
			pSegment.J(mIxeDefn);
		}

		/// <summary>
		/// Convenience for setting up segment.
		/// </summary>
		public override void Vi(iCN pSegment)
		{
		}

		/// <summary>
		/// Setup a standard.
		/// </summary>
		private void SetupStandard()
		{
			// Empty strings keep the slots that have no segment, so the other tags stay in their
			// fixed positions.
			base.G = new string[]{"IXS", "", TxsTag, TxeTag, "", IxeTag};
		}

		/// <summary>
		/// Boot up quick defns.
		/// </summary>
		private void SetupDefinitions()
		{
			// Clearing first stops a repeated setup from adding duplicate parts.
			mIxsDefn.v();
			this.mTxsDefn.v();
			this.mTxeDefn.v();
			mIxeDefn.v();

			this.SetupSegment("IXS", mIxsDefn);
			this.SetupSegment(TxsTag, this.mTxsDefn);
			this.SetupSegment(TxeTag, this.mTxeDefn);
			this.SetupSegment(IxeTag, mIxeDefn);
		}

		/// <summary>
		/// Directly populate the segments in the set.
		/// </summary>
		/// <param name="pTag">Tag ID of segment.</param>
		/// <param name="pDefn">Segment definition to fill.</param>
		private void SetupSegment(string pTag, RTk pDefn)
		{
			pDefn.U(pTag);
			pDefn.B(pTag);

			if(TxsTag.Equals(pTag))
			{
				pDefn.Y("Type", 4, 3, 3, true, "Message Type");
				pDefn.Y("Version", 4, 2, 2, true, "Version Number");
				pDefn.Y("CtrlNum", 4, 5, 5, true, "Control Number");
				return;
			}

			if(TxeTag.Equals(pTag))
			{
				pDefn.Y("", 4, 1, 10, false, "Number of Included Segments");
				pDefn.Y("", 4, 1, 5, false, "Number of Included Functional Groups");
			}
		}
	}
}
