/*
 * Acts as a dialect that wraps an inner dialect chosen by q and forwards most overrides to it,
 * falling back to base behaviour or empty results when there is none. For input, the callbacks dk,
 * dO and dE move through a chain of Ris handlers, and D returns the segment left behind by a
 * closing handler. For output, s writes a segment as nested entries through an iVe, and its start
 * flags decide when list wrappers for groups, transaction sets and segments are opened. The entry
 * labels it writes and reads are shared fields that v can prefix. OV resets the flags and builds a
 * new parser but leaves the inner dialect and the handler chain alone.
 */
using System;
using System.Text;
using actc;

namespace talvoria
{

	internal sealed class Rsz:RiR, iPs
	{
		/// <summary>
		/// These are fixed label suffixes. v builds six of the instance labels from them, while
		/// htd, hte and d keep their defaults.
		/// </summary>
		public const String hsy = "transactionsets";
		public const String hsz = "functionalgroups";
		public const String hta = "segments";
		public const String F = "meta";
		public const String htb = "type";
		public const String V = "desc";
		public const String u = "value";
		public const String htc = "name";
		public const String R = "delimiters";
		public String htd = "transactionsets";
		public String hte = "functionalgroups";
		public String d = "segments";
		public String A = "meta";
		public String j = "type";
		public String O = "desc";
		public String c = "value";
		public String x = "name";
		public String K = "delimiters";

		/// <summary>
		/// A label longer than one character is first cut with RHz.Nv(label, 0, 1), and the result
		/// is prepended to six constants. For example, "x" makes A "xmeta", and an empty label
		/// restores the defaults.
		/// </summary>
		public void v(String label)
		{
			if (label.Length > 1)
			{
				label = RHz.Nv(label, 0, 1);
			}
			A = label + F;
			j = label + htb;
			O = label + V;
			c = label + u;
			x = label + htc;
			K = label + R;
		}
		/// <summary>
		/// This is the dialect chosen by q. Most overrides forward to it when it is not null.
		/// </summary>
		private RiR innerDialect;
		private bool strict;
		private bool incrementPositions;
		private bool serviceAdviceApplied;
		private bool inFunctionalGroup;
		private String lastElementId = "";
		private iVA parser;
		/// <summary>
		/// These flags tell s whether a list wrapper must be opened before the next segment, group
		/// or transaction set. Headers and end segments set them back to true.
		/// </summary>
		private bool startSegments = true;
		private bool startGroups = true;
		private bool startTransactionSets = true;
		private bool myPretty = true;
		/// <summary>
		/// This is set when s leaves an inner control segment's wrapper open. In that case the
		/// extra rp.Ma() before closing is skipped.
		/// </summary>
		private bool controlSegmentOpen;
		private Ris rootHandler;
		private Ris currentHandler;

		/// <summary>
		/// M(false) runs OV, which also creates the parser. strict is then forced back to true,
		/// because M left it false.
		/// </summary>
		public Rsz()
		{
			InitializeSegmentTables();
			M(false);
			serviceAdviceApplied = false;
			strict = true;
			inFunctionalGroup = false;
			rootHandler = new Ris();
			// The root handler owns the pool and is its own root. currentHandler starts there and
			// moves with dk and dE.
			rootHandler.a(rootHandler, this);
			currentHandler = rootHandler;
		}

		/// <summary>
		/// strict is assigned after OV because OV sets it to true.
		/// </summary>
		public void M(bool isStrict)
		{
			base.Oi();
			this.OV();
			innerDialect = null;
			strict = isStrict;
			incrementPositions = true;
			inFunctionalGroup = false;
		}

		public bool n()
		{
			return strict;
		}

		public void U(bool isStrict)
		{
			strict = isStrict;
		}

		public bool h()
		{
			return incrementPositions;
		}

		public void B(bool incrPos)
		{
			incrementPositions = incrPos;
		}

		public override void VH(bool isStrict)
		{
			if (isStrict !=base.g())
			{
				base.VH(isStrict);
				if (innerDialect !=null)
				{
					innerDialect.VH(isStrict);
				}
			}
		}

		public bool B()
		{
			return inFunctionalGroup;
		}

		public void L(bool inFunctGrp)
		{
			inFunctionalGroup = inFunctGrp;
		}

		public bool f()
		{
			return myPretty;
		}

		public void a(bool isPretty)
		{
			myPretty = isPretty;
		}

		public bool U()
		{
			return serviceAdviceApplied;
		}

		/// <summary>
		/// The version is forwarded only when the inner dialect's OG() is 1, the value RsC returns.
		/// Otherwise the call is ignored, and g then reports 1.
		/// </summary>
		public void h(int ver)
		{
			if (innerDialect !=null && innerDialect.OG() == 1)
			{
				((RsC) innerDialect).a(ver);
			}
		}

		public int g()
		{
			if (innerDialect !=null && innerDialect.OG() == 1)
			{
				return ((RsC) innerDialect).q();
			}
			return 1;
		}

		public override int OG()
		{
			return 6;
		}

		public override void Vk(Rsj output)
		{
			output.c((char) (0));
			output.X((char) (0));
			output.o((char) (0));
			output.B((char) (0));
			output.f((char) (0));
		}

		public override String VP(iCN trnset)
		{
			if (innerDialect !=null)
			{
				return innerDialect.VP(trnset);
			}
			return "";
		}

		public override String Vd(iCN trnset)
		{
			if (innerDialect !=null)
			{
				return innerDialect.Vd(trnset);
			}
			return "";
		}

		public override String VS(iCN trnset)
		{
			if (innerDialect !=null)
			{
				return innerDialect.VS(trnset);
			}
			return "";
		}

		public override String Vm(iCN trnset)
		{
			if (innerDialect !=null)
			{
				return innerDialect.Vm(trnset);
			}
			return "";
		}

		public override String Ob()
		{
			if (innerDialect !=null)
			{
				return innerDialect.Ob();
			}
			return base.Ob();
		}

		/// <summary>
		/// The release goes to both the inner dialect and the base, unlike the overrides that use
		/// one or the other.
		/// </summary>
		protected internal override void Vj(String relnum)
		{
			if (innerDialect !=null)
			{
				innerDialect.Vj(relnum);
			}
			base.Vj(relnum);
		}

		public override RTk VV(String col)
		{
			if (innerDialect !=null)
			{
				return innerDialect.VV(col);
			}
			return null;
		}

		public override String VZ(iCN tx)
		{
			if (innerDialect !=null)
			{
				return innerDialect.VZ(tx);
			}
			return base.VZ(tx);
		}

		public override Boolean OH()
		{
			if (innerDialect !=null)
			{
				return innerDialect.OH();
			}
			return base.OH();
		}

		public override RiR Oj()
		{
			return innerDialect;
		}

		public override void VG(iCN ie)
		{
			if (innerDialect !=null)
			{
				innerDialect.VG(ie);
			}
		}

		public override iCN VA(RiG cr, String el)
		{
			return D(el, null);
		}

		public override String Ox()
		{
			return "";
		}

		/// <summary>
		/// Whether or not there is an inner dialect, the base value is applied to output after the
		/// inner dialect's own step.
		/// </summary>
		public override void Vu(iCN output)
		{
			if (innerDialect !=null)
			{
				innerDialect.Vu(output);
			}
			output.n(base.e());
		}

		public override void Vx(iCN output)
		{
			if (innerDialect !=null)
			{
				innerDialect.Vx(output);
			}
			output.n(base.a());
		}

		public override void Ql(RTf txs, String mt, iCN output)
		{
			if (innerDialect !=null)
			{
				innerDialect.Ql(txs, mt, output);
			}
			output.n(base.v());
		}

		public override void Vi(iCN tx)
		{
		}

		public override void EZ(iCN grp, iCN output, int gc)
		{
			if (innerDialect !=null)
			{
				innerDialect.EZ(grp, output, gc);
			}
			output.n(base.n());
		}

		public override void QC(iCN trnset, iCN output, int dupCount)
		{
			if (innerDialect !=null)
			{
				innerDialect.QC(trnset, output, dupCount);
			}
			output.n(base.B());
		}

		public override void rE(RTf txs, iCN segment, iCN output, int sc)
		{
			if (innerDialect !=null)
			{
				innerDialect.rE(txs, segment, output, sc);
			}
			output.n(base.c());
		}

		/// <summary>
		/// A new parser bound to this instance is built on every reset.
		/// </summary>
		public override void OV()
		{
			base.OV();
			serviceAdviceApplied = false;
			strict = true;
			incrementPositions = true;
			inFunctionalGroup = false;
			startGroups = true;
			startTransactionSets = true;
			startSegments = true;
			myPretty = true;
			parser = new iVA(this, new Object());
			parser.a(true);
			parser.w(false);
		}

		/// <summary>
		/// Replaces the inner dialect. Code 0 builds RTw from the current strict flag and copies
		/// incrementPositions, and code 1 builds RsC; both receive base.g() through VH. Settings
		/// changed later through U or B do not reach an existing RTw. An unlisted code clears the
		/// dialect, so the forwarding overrides fall back.
		/// </summary>
		public void q(int msgType)
		{
			if (msgType == 0)
			{
				innerDialect = new RTw(strict);
				innerDialect.VH(base.g());
				RTw ansi = (RTw) innerDialect;
				ansi.X(false);
				ansi.I(incrementPositions);
			}
			else if (msgType == 7)
			{
				innerDialect = new RsY();
			}
			else if (msgType == 1)
			{
				innerDialect = new RsC();
				innerDialect.VH(base.g());
			}
			else if (msgType == 3)
			{
				innerDialect = new RTx();
			}
			else if (msgType == 4)
			{
				innerDialect = new RTN();
			}
			else if (msgType == 5)
			{
				innerDialect = new Rix();
			}
			else
			{
				innerDialect = null;
			}
		}

		public iCN D(String content, String[] lastID)
		{
			iCN el = null;
			// lastElementId is cleared before parsing and read afterwards, so lastID[0] only
			// reflects FG data set during this call.
			lastElementId = null;
			parser.ba(content);
			if (lastID !=null && lastID.Length != 0)
			{
				lastID[0] = lastElementId;
			}
			// Each finished segment is returned once and then cleared. null means nothing was
			// completed.
			if (currentHandler.htt !=null)
			{
				el = currentHandler.htt;
				currentHandler.htt = null;
			}
			return el;
		}

		/// <summary>
		/// Writes segment tx through rp and appends rp.f(true) to desc. Ids accepted by J or n
		/// close the current list and end the call without writing columns. Of these, J ids reset
		/// all three start flags and n ids only startSegments, so the next header reopens the
		/// needed list wrappers.
		/// </summary>
		public void s(iCN tx, bool incl, bool checkSTC, StringBuilder desc, iVe rp)
		{
			String tid = tx.D();
			RTk columns = tx.p();
			if (J(tid) || n(tid))
			{
				if (n(tid))
				{
					if (!controlSegmentOpen)
					{
						rp.Ma();
					}
					rp.MN();
					startSegments = true;
				}
				if (J(tid))
				{
					if (!controlSegmentOpen)
					{
						rp.Ma();
					}
					rp.MN();
					startGroups = true;
					startTransactionSets = true;
					startSegments = true;
				}
				desc.Append(rp.f(true));
				return;
			}
			if (D(tid))
			{
				startSegments = true;
				if (!controlSegmentOpen)
				{
					rp.Ma();
				}
				rp.MN();
				desc.Append(rp.f(true));
				return;
			}
			// This branch clears controlSegmentOpen and adds the delimiters entry after the type
			// attribute.
			if (base.K(tid))
			{
				controlSegmentOpen = false;
				rp.Mk();
				rp.Me();
				rp.jK(A);
				rp.Me();
				rp.J(j, tid, 2);
				WriteDelimiters(rp);
			}
			else if (I(tid))
			{
				if (!startSegments)
				{
					rp.Ma();
				}
				startTransactionSets = true;
				// The groups list wrapper is opened only for the first group after a reset. Later
				// groups in the same run reuse it.
				if (startGroups)
				{
					rp.jK(hte);
					rp.Mv();
				}
				startGroups = false;
				rp.Me();
				rp.jK(A);
				rp.Me();
				rp.J(j, tid, 2);
			}
			else if (g(tid))
			{
				startSegments = true;
				if (startTransactionSets)
				{
					rp.jK(htd);
					rp.Mv();
				}
				startTransactionSets = false;
				rp.Me();
				rp.jK(A);
				rp.Me();
				rp.J(j, tid, 2);
			}
			else
			{
				// Segments of the inner dialect that pass IsInnerControlSegment are written under
				// their own id and leave controlSegmentOpen set. All others go into the segments
				// list with a name attribute.
				if (!IsInnerControlSegment(tid))
				{
					if (startSegments)
					{
						rp.jK(d);
						rp.Mv();
					}
					startSegments = false;
					rp.Me();
					rp.J(j, "Segment", 2);
					rp.J(x, tid, 2);
				}
				else
				{
					controlSegmentOpen = true;
					rp.Ma();
					rp.jK(tid);
					rp.Me();
					rp.J(j, "Segment", 2);
				}
				if (columns !=null && myPretty)
				{
					addDescAttrib(columns.J(), desc, rp);
				}
			}
			// previousId is shared by every column of this segment, so consecutive columns with
			// the same id can be marked as non-repeating.
			String[] previousId = new String[1];
			int colCount = incl ? tx.M() : tx.a();
			for (int i = 0; i < colCount; i++)
			{
				iBQ el = tx.s(i);
				int eLen = incl ? el.p() : el.X();
				if (el.D())
				{
					if (eLen > 0)
					{
						for (int k = 0; k < eLen; k++)
						{
							OneComposite(desc, el, k, previousId, incl, checkSTC, rp);
						}
					}
					else
					{
						// A composite or element with no repetitions is still written once with
						// occurrence -1, which selects no repetition.
						OneComposite(desc, el, -1, previousId, incl, checkSTC, rp);
					}
				}
				else if (eLen > 0)
				{
					for (int rep = 0; rep < eLen; rep++)
					{
						OneElement(desc, el, rep, previousId, checkSTC, rp);
					}
				}
				else
				{
					OneElement(desc, el, -1, previousId, checkSTC, rp);
				}
			}
			rp.MN();
			desc.Append(rp.f(true));
		}

		private void InitializeSegmentTables()
		{
			G = new String[]{"Interchange", "FunctionalGroup", "TransactionSet", "/TransactionSet", "/FunctionalGroup", "/Interchange"};
		}

		/// <summary>
		/// Returns false when there is no inner dialect, so all segments are then treated as
		/// ordinary.
		/// </summary>
		private bool IsInnerControlSegment(String lid)
		{
			return innerDialect !=null && (innerDialect.J(lid) || innerDialect.n(lid) || innerDialect.D(lid));
		}

		private void addDescAttrib(String desc, StringBuilder ef, iVe rp)
		{
			if (desc == null || desc.Length <= 0)
			{
				return;
			}
			rp.J(O, desc, 2);
		}

		/// <summary>
		/// Writes one composite with its components and subcomponents. repeat=false is added when
		/// Rim.U matches previousId[0] and this is the first or only occurrence. A component
		/// without an id is named elID plus its 1-based position; for example, the third unnamed
		/// component of C002 becomes C002.3.
		/// </summary>
		private void OneComposite(StringBuilder desc, iBQ el, int occurrence, String[] previousId, bool incl, bool checkSTC, iVe rp)
		{
			RsQ compositeDef = el.w();
			StringBuilder xDesc = null;
			StringBuilder td = null;
			el.e(inFunctionalGroup);
			String elID = Rim.I(el.c());
			rp.jK(elID);
			rp.Me();
			rp.J(j, "Composite", 2);
			if (!Rim.U(previousId[0], elID))
			{
				previousId[0] = elID;
			}
			else if (occurrence == -1 || occurrence == 0)
			{
				rp.J("repeat", "false", 2);
			}
			if (compositeDef !=null && myPretty)
			{
				addDescAttrib(compositeDef.J(), desc, rp);
			}
			if (occurrence !=-1)
			{
				el.I(occurrence);
			}
			int compCount = incl ? el.q() : el.o();
			for (int k = 0; k < compCount; k++)
			{
				iBD eD = el.U(k);
				eD.o(inFunctionalGroup);
				String compID = Rim.I(eD.Y());
				if (compID.Length <= 0)
				{
					compID = elID + "." + (k + 1);
				}
				RsQ componentDef = eD.p();
				bool isSubComposite = componentDef !=null && componentDef.w();
				rp.jK(compID);
				rp.Me();
				if (componentDef !=null && myPretty)
				{
					addDescAttrib(componentDef.J(), desc, rp);
				}
				if (isSubComposite)
				{
					rp.J(j, "Composite", 2);
				}
				// The value is written once per plain component: inside the check when it applies,
				// and otherwise by the xDesc fallback below.
				if (!isSubComposite)
				{
					xDesc = new StringBuilder();
					xDesc.Append(eD.s());
					if (componentDef !=null)
					{
						if ((myPretty || checkSTC) && ! Rim.q(((RGN) componentDef).o(eD.s())))
						{
							rp.J(c, xDesc.ToString(), 2);
							xDesc = null;
						}
					}
				}
				else
				{
					int subcompCount = incl ? eD.q() : eD.h();
					for (int i = 0; i < subcompCount; i++)
					{
						iBD ef = eD.a(i);
						ef.o(inFunctionalGroup);
						String subcompID = Rim.I(ef.Y());
						if (subcompID.Length <= 0)
						{
							subcompID = compID + "." + (i + 1);
						}
						RGN ed = (RGN) ef.p();
						rp.jK(subcompID);
						rp.Me();
						if (ed !=null && myPretty)
						{
							addDescAttrib(((RsQ) ed).J(), desc, rp);
						}
						td = new StringBuilder();
						td.Append(ef.s());
						if (ed !=null)
						{
							if ((myPretty || checkSTC) && ! Rim.q(ed.o(ef.s())))
							{
								rp.J(c, td.ToString(), 2);
								td = null;
							}
						}
						if (td !=null)
						{
							rp.J(c, td.ToString(), 2);
						}
						rp.MN();
					}
				}
				if (xDesc !=null)
				{
					rp.J(c, xDesc.ToString(), 2);
					xDesc = null;
				}
				rp.MN();
			}
			rp.MN();
		}

		private void OneElement(StringBuilder desc, iBQ ic, int occurrence, String[] previousId, bool checkSTC, iVe rp)
		{
			if (occurrence !=-1)
			{
				ic.I(occurrence);
			}
			RGN rg = (RGN) ic.w();
			ic.e(inFunctionalGroup);
			String icId = Rim.I(ic.c());
			rp.jK(icId);
			rp.Me();
			if (!icId.Equals(previousId[0]))
			{
				previousId[0] = icId;
			}
			else if (occurrence == -1 || occurrence == 0)
			{
				rp.J("repeat", "false", 2);
			}
			if (rg !=null && myPretty)
			{
				addDescAttrib(((RsQ) rg).J(), desc, rp);
			}
			StringBuilder xDesc = new StringBuilder();
			xDesc.Append(ic.B());
			if (xDesc.Length <= 0)
			{
				if (rg != null && ((RsQ) rg).L() && rg.L() > 0)
				{
					rp.J(c, (String) null, 5);
				}
				else
				{
					rp.J(c, "", 2);
				}
				rp.MN();
				return;
			}
			if (rg !=null)
			{
				if ((myPretty || checkSTC) && !rg.w() && ! Rim.q(rg.o(ic.B())))
				{
					rp.J(c, xDesc.ToString(), 2);
					xDesc = null;
				}
			}
			if (xDesc !=null)
			{
				rp.J(c, xDesc.ToString(), 2);
			}
			rp.MN();
		}

		/// <summary>
		/// Uses the layout of RsC.Ox without the UNA prefix. The third character is a space when
		/// the inner dialect's OG() is 0 or 7, and a service character of 0 becomes a space.
		/// Nothing is written when h() is null or its J() holds.
		/// </summary>
		private void WriteDelimiters(iVe rp)
		{
			Rsj svc = base.h();
			if (svc !=null && !svc.J())
			{
				char e1 = (innerDialect !=null && (innerDialect.OG() == 0 || innerDialect.OG() == 7)) ? ' ' : svc.e();
				char e2 = (svc.v() == 0) ? ' ' : svc.v();
				String str = svc.D().ToString() + svc.M().ToString() + "."
							 + e1.ToString()
							 + e2.ToString();
				char ts = svc.T();
				if (ts != 0)
				{
					str = str + ts.ToString();
				}
				rp.J(K, str, 2);
				return;
			}
		}

		/// <summary>
		/// Each opening label makes a child handler current. dE moves back to its parent.
		/// </summary>
		public void dk(String label)
		{
			currentHandler = currentHandler.I(label);
		}

		public void dO(String mt)
		{
			// The literal text "null" is stored as an empty value.
			if (mt.Equals("null"))
			{
				currentHandler.J = "";
				return;
			}
			currentHandler.J = mt;
		}

		public void dE(String label)
		{
			currentHandler = currentHandler.g();
			// A delimiter set from a closed delimiters entry sits on the handler that is current
			// again. It is applied once with Vb, recorded in serviceAdviceApplied, and then
			// cleared.
			if (currentHandler.k !=null)
			{
				Vb(currentHandler.k);
				serviceAdviceApplied = true;
				currentHandler.k = null;
			}
		}

		public void FG(int col, String data)
		{
			lastElementId = data;
		}

		public void dQ(String text)
		{
		}

		public void Ak()
		{
		}

		public void AP()
		{
			this.OV();
		}

	}

}
