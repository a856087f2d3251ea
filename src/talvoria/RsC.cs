/*
 * Handles the UNA, UNB, UNG, UNE and UNZ service segments as a subclass of RiR. It keeps two sets
 * of column tables for UNB, UNG, UNE and UNZ and chooses between them by a syntax version read
 * from the UNB header. A UNA line is parsed into the shared delimiter object, and a UNB line is
 * parsed with a reused RTV parser. The class also builds UNH headers from the release and agency,
 * reads the release back from incoming UNH segments, and checks the control-number column of
 * header segments. Its tables are rebuilt whenever VH changes the flag that AddElement and
 * AddComponent consult.
 */
using System;
using actc;

namespace talvoria
{

	internal sealed class RsC:RiR
	{
		
		/// <summary>
		/// These are the column positions of the control number that Vi checks: 4 for interchange
		/// and group headers and 0 for message headers.
		/// </summary>
		private const int InterchangeControlIndex = 4;
		private const int GroupControlIndex = 4;
		private const int MessageControlIndex = 0;
		private const int DefaultVersion = 1;
		
		protected internal const int i = 1;
		
		protected internal const int hsr = 3;
		
		protected internal const int d = 4;
		
		private const string DefaultAgency = "UN";
		
		private int version;
		private string agency;
		private RTV interchangeParser;
		private RTk unbTable = new RTk();
		private RTk ungTable = new RTk();
		private RTk uneTable = new RTk();
		private RTk unzTable = new RTk();
		private RTk unbTableV4 = new RTk();
		private RTk ungTableV4 = new RTk();
		private RTk uneTableV4 = new RTk();
		private RTk unzTableV4 = new RTk();

		/// <summary>
		/// The tables are filled only after the base constructor has run, because AddElement and
		/// AddComponent consult the base g().
		/// </summary>
		public RsC():base()
		{
			version = RsC.DefaultVersion;
			agency = DefaultAgency;
			interchangeParser = new RTV();
			interchangeParser.v(null);
			InitializeSegmentTables();
			BuildSegmentTables();
		}

		/// <summary>
		/// Unlike OV, this keeps the agency and only resets the version and the parser.
		/// </summary>
		public override void Oi()
		{
			version = RsC.DefaultVersion;
			base.Oi();
			interchangeParser.v(null);
		}

		public override int OG()
		{
			return 1;
		}

		/// <summary>
		/// Returns the syntax version set by ProcessInterchangeHeader or by a, which defaults to 1.
		/// VV chooses the table set by this value.
		/// </summary>
		public int q()
		{
			return version;
		}

		public void a(int value)
		{
			version = value;
		}

		public string B()
		{
			return agency;
		}

		public void e(string value)
		{
			agency = value;
		}

		/// <summary>
		/// SetServiceCharacter turns a space into 0 before the base class receives the set.
		/// </summary>
		protected internal override void Vb(Rsj delimiters)
		{
			SetServiceCharacter(delimiters, delimiters.v());
			base.Vb(delimiters);
		}

		public override void VH(bool value)
		{
			// The eight tables are rebuilt only when the value really changes, so the extra step
			// in AddElement and AddComponent that depends on g() stays consistent across all of
			// them.
			if (value !=g())
			{
				base.VH(value);
				BuildSegmentTables();
			}
		}

		/// <summary>
		/// Fills the five default service characters with fixed character codes.
		/// </summary>
		public override void Vk(Rsj element)
		{
			element.c((char) (43));
			element.X((char) (39));
			element.o((char) (58));
			element.B((char) (42));
			element.f((char) (63));
		}

		/// <summary>
		/// VP and Vd read column 4 and VS reads column 0, matching the control indexes above.
		/// </summary>
		public override string VP(iCN trnset)
		{
			return trnset.z(4);
		}

		public override string Vd(iCN trnset)
		{
			return trnset.z(4);
		}

		public override string VS(iCN trnset)
		{
			return trnset.z(0);
		}

		/// <summary>
		/// Column 1 may hold components. When its q() is above zero, the s() of component 0 is
		/// returned; otherwise the element's B() is returned.
		/// </summary>
		public override string Vm(iCN trnset)
		{
			iBQ element = trnset.s(1);
			if (element.q() > 0)
			{
				iBD component = element.U(0);
				return component.s();
			}
			else
			{
				return element.B();
			}
		}

		/// <summary>
		/// A full reset that restores the agency as well and calls M on the header parser.
		/// </summary>
		public override void OV()
		{
			version = RsC.DefaultVersion;
			agency = DefaultAgency;
			base.OV();
			interchangeParser.M();
		}

		/// <summary>
		/// Only UNH segments are examined. When column 1's q() is at least 2, the s() values of
		/// components 1 and 2 (the latter only when present) are concatenated and passed to Vj. For
		/// example, "D" and "96A" would give "D96A".
		/// </summary>
		public override void VG(iCN ie)
		{
			String segmentId = ie.D();
			if ("UNH".Equals(segmentId))
			{
				iBQ messageId = ie.s(1);
				int len = messageId.q();
				if (len >= 2)
				{
					iBD component = messageId.U(1);
					String release = component.s();
					if (len >= 3)
					{
						component = messageId.U(2);
						release += component.s();
					}
					Vj(release);
				}
			}
		}

		/// <summary>
		/// Version 4 or later selects the V4 tables. Any id other than the four service segments
		/// gives null.
		/// </summary>
		public override RTk VV(String id)
		{
			if ("UNB".Equals(id))
			{
				if (version >= 4)
				{
					return unbTableV4;
				}
				return unbTable;
			}
			if ("UNG".Equals(id))
			{
				if (version >= 4)
				{
					return ungTableV4;
				}
				return ungTable;
			}
			if ("UNE".Equals(id))
			{
				if (version >= 4)
				{
					return uneTableV4;
				}
				return uneTable;
			}
			if ("UNZ".Equals(id))
			{
				if (version >= 4)
				{
					return unzTableV4;
				}
				return unzTable;
			}
			return null;
		}

		/// <summary>
		/// A UNA line only updates the delimiters and returns null. Any other line has to be the
		/// UNB header.
		/// </summary>
		public override iCN VA(RiG cr, String el)
		{
			if (el.StartsWith("UNA", StringComparison.Ordinal))
			{
				return ProcessServiceAdvice(cr, el);
			}
			return ProcessInterchangeHeader(cr, el);
		}

		/// <summary>
		/// The literal '.' fills position 5, which q skips when reading. A service character of 0
		/// is written as a space, and the terminator is appended only when it is nonzero.
		/// </summary>
		public override String Ox()
		{
			Rsj svc = h();
			String str = "UNA" + svc.D().ToString() + svc.M().ToString() + "." + svc.e().ToString() + GetServiceCharacter(svc).ToString();
			char terminator = svc.T();
			if (terminator !=0)
			{
				str += terminator.ToString();
			}
			return str;
		}

		public override void Vu(iCN output)
		{
			output.J(VV("UNB"));
		}

		public override void Vx(iCN output)
		{
			output.J(VV("UNG"));
		}

		/// <summary>
		/// The header comes from txs's first entry when txs is given, otherwise from an empty UNH.
		/// The length checks mean a release shorter than 4 characters fills only component 1 of
		/// column 1 from Ob(), and a null or empty release fills neither.
		/// </summary>
		public override void Ql(RTf txs, String mt, iCN output)
		{
			if (txs !=null)
			{
				output.J(txs.B(0));
			}
			else
			{
				output.n("UNH");
			}
			output.q(1, 0, mt);
			String relnum = Ob();
			if ((relnum !=null) && (relnum.Length >= 1))
			{
				output.q(1, 1, RHz.Nv(relnum, 0, 1));
			}
			if ((relnum !=null) && (relnum.Length >= 4))
			{
				output.q(1, 2, RHz.Nv(relnum, 1, 4));
			}
			output.q(1, 3, B());
		}

		public override void Vi(iCN c)
		{
			// The three checks are exclusive. A segment that is none of the three header kinds
			// passes without any check.
			if (K(c.D()))
			{
				if (! c.w(InterchangeControlIndex))
				{
					throw Rim.mY(c.f(), "Control Number");
				}
			}
			else if (I(c.D()))
			{
				if (! c.w(GroupControlIndex))
				{
					throw Rim.mY(c.f(), "Control Number");
				}
			}
			else if (g(c.D()))
			{
				if (! c.w(MessageControlIndex))
				{
					throw Rim.mY(c.f(), "Control Number");
				}
			}
		}

		/// <summary>
		/// Parses into the existing delimiter object from h() and then passes it through Vb, so
		/// Vb's space mapping applies. No segment is produced.
		/// </summary>
		private iCN ProcessServiceAdvice(RiG p, String content)
		{
			Rsj svc = h();
			q(content, svc);
			Vb(svc);
			return null;
		}

		private iCN ProcessInterchangeHeader(RiG p, String content)
		{
			if (!content.StartsWith("UNB", StringComparison.Ordinal))
			{
				// Error 1099 is raised for any line that starts with neither UNA nor UNB.
				throw new RBi(1099, "Could not locate UNB segment. Make sure the Encoding set matches the document encoding.");
			}
			char eld = h().D();
			// The version is taken from the text right after the first occurrence of the h().D()
			// character, via RHz.Nv and Rim.f. It is set before VV is called, so the matching
			// table set is used for this header.
			int pos = content.IndexOf(eld);
			version = Rim.f(RHz.Nv(content, pos+1, pos+2));
			// The same RTV instance is reused for every header. It is set up with the current
			// delimiters and the UNB table before h, EW and w are called in that order.
			interchangeParser.c();
			interchangeParser.B(h());
			interchangeParser.uC(VV("UNB"));
			interchangeParser.h(p, content);
			interchangeParser.EW();
			return interchangeParser.w();
		}

		/// <summary>
		/// Starts from the base columns. UNB's first three composites then get extra components,
		/// and element 0 of composite 3 (the Date) is changed with X(8) and h(8). UNG gets only the
		/// Date change, and UNE and UNZ stay equal to the base layout.
		/// </summary>
		private void BuildSyntax4Table(String segmentId, RTk table)
		{
			AddBaseColumns(segmentId, table);
			iBk composite;
			if ("UNB".Equals(segmentId))
			{
				composite = table.T(0);
				AddComponent(composite, 1, 1, 6, true, "Service code list directory version number");
				AddComponent(composite, 3, 1, 3, true, "Character encoding, coded");
				composite = table.T(1);
				AddComponent(composite, 3, 1, 35, true, "Interchange sender internal identification");
				AddComponent(composite, 3, 1, 35, true, "Interchange sender internal sub-identification");
				composite = table.T(2);
				AddComponent(composite, 3, 1, 35, true, "Interchange recipient internal identification");
				AddComponent(composite, 3, 1, 35, true, "Interchange recipient internal sub-identification");
				composite = table.T(3);
				RGN elem = (RGN) composite.Y(0);
				elem.X(8);
				elem.h(8);
			}
			else if ("UNG".Equals(segmentId))
			{
				composite = table.T(3);
				RGN elem = (RGN) composite.Y(0);
				elem.X(8);
				elem.h(8);
			}
		}

		/// <summary>
		/// The tables for versions below 4 add one routing component to UNB's sender and recipient
		/// composites.
		/// </summary>
		private void BuildSyntaxSegmentTable(String segmentId, RTk columnTable)
		{
			AddBaseColumns(segmentId, columnTable);
			if ("UNB".Equals(segmentId))
			{
				iBk binInfo = columnTable.T(1);
				AddComponent(binInfo, 3, 1, 14, true, "Address for reverse routing");
				binInfo = columnTable.T(2);
				AddComponent(binInfo, 3, 1, 14, true, "Routing address");
			}
		}

		/// <summary>
		/// Columns are created in order, and each composite is fetched by position with T right
		/// after its f call. For example, UNB6's composite is T(5) because UNB1 to UNB5 occupy
		/// indexes 0 to 4.
		/// </summary>
		private void AddBaseColumns(String segmentId, RTk columnTable)
		{
			columnTable.U(segmentId);
			columnTable.B(segmentId);
			iBk binInfo;
			if ("UNB".Equals(segmentId))
			{
				/* UNB00001 */
				columnTable.f("UNB1", false, "SYNTAX IDENTIFIER");
				binInfo = columnTable.T(0);
				AddComponent(binInfo, 1, 4, 4, false, "Syntax identifier");
				AddComponent(binInfo, 3, 1, 1, false, "Syntax version number");
				/* UNB00002 */
				columnTable.f("UNB2", false, "INTERCHANGE SENDER");
				binInfo = columnTable.T(1);
				AddComponent(binInfo, 3, 1, 35, false, "Interchange sender identification");
				AddComponent(binInfo, 3, 1, 4, true, "Identification code qualifier");
				/* UNB00003 */
				columnTable.f("UNB3", false, "INTERCHANGE RECIPIENT");
				binInfo = columnTable.T(2);
				AddComponent(binInfo, 3, 1, 35, false, "Interchange recipient identification");
				AddComponent(binInfo, 3, 1, 4, true, "Identification code qualifier");
				/* UNB00004 */
				columnTable.f("UNB4", false, "DATE AND TIME OF PREPARATION");
				binInfo = columnTable.T(3);
				AddComponent(binInfo, 5, 6, 6, false, "Date");
				AddComponent(binInfo, 6, 4, 4, false, "Time");
				/* UNB00005 */
				AddElement(columnTable, "UNB5", 3, 1, 35, false, "Interchange control reference");
				/* UNB00006 */
				columnTable.f("UNB6", true, "RECIPIENT'S REFERENCE/PASSWORD DETAILS");
				binInfo = columnTable.T(5); /* composite de */
				AddComponent(binInfo, 3, 1, 14, true, "Recipient reference/password");
				AddComponent(binInfo, 3, 2, 2, true, "Recipient reference/password qualifier");
				/* UNB00007 */
				AddElement(columnTable, "UNB7", 3, 1, 14, true, "Application reference");
				/* UNB00008 */
				AddElement(columnTable, "UNB8", 3, 0, 1, true, "Processing priority code");
				/* UNB00009 */
				AddElement(columnTable, "UNB9", 4, 0, 1, true, "Acknowledgement request");
				/* UNB00010 */
				AddElement(columnTable, "UNB10", 3, 0, 35, true, "Interchange agreement identifier");
				/* UNB00011 */
				AddElement(columnTable, "UNB11", 4, 0, 1, true, "Test indicator");
				/* UNB Complete */
			}
			else if ("UNG".Equals(segmentId))
			{
				/* UNG00001 */
				AddElement(columnTable, "UNG1", 3, 1, 6, false, "Message group identification");
				/* UNG00002 */
				columnTable.f("UNG2", false, "APPLICATION SENDER IDENTIFICATION");
				binInfo = columnTable.T(1);
				AddComponent(binInfo, 3, 1, 35, false, "Application sender identification");
				AddComponent(binInfo, 3, 1, 4, true, "Identification code qualifier");
				/* UNG00003 */
				columnTable.f("UNG3", false, "APPLICATION RECIPIENT IDENTIFICATION");
				binInfo = columnTable.T(2);
				AddComponent(binInfo, 3, 1, 35, false, "Application recipient identification");
				AddComponent(binInfo, 3, 1, 4, true, "Identification code qualifier");
				/* UNG00004 */
				columnTable.f("UNG4", false, "DATE AND TIME OF PREPARATION");
				binInfo = columnTable.T(3);
				AddComponent(binInfo, 5, 6, 6, false, "Date");
				AddComponent(binInfo, 6, 4, 4, false, "Time");
				/* UNG00005 */
				AddElement(columnTable, "UNG5", 3, 1, 14, false, "Group reference number");
				/* UNG00006 */
				AddElement(columnTable, "UNG6", 3, 1, 3, true, "Controlling agency, coded");
				/* UNG00007 */
				columnTable.f("UNG7", true, "MESSAGE VERSION");
				binInfo = columnTable.T(6);
				AddComponent(binInfo, 3, 1, 3, false, "Message version number");
				AddComponent(binInfo, 3, 1, 3, false, "Message release number");
				AddComponent(binInfo, 3, 1, 6, true, "Association assigned code");
				/* UNG00008 */
				AddElement(columnTable, "UNG8", 3, 1, 14, true, "Application password");
				/* UNG Complete */
			}
			else if ("UNE".Equals(segmentId))
			{
				AddElement(columnTable, "UNE1", 4, 1, 6, false, "Group control count");
				/* UNE00002 */
				AddElement(columnTable, "UNE2", 3, 1, 14, false, "Group reference number");
			}
			else if ("UNZ".Equals(segmentId))
			{
				AddElement(columnTable, "UNZ1", 4, 1, 6, false, "Interchange control count");
				/* UNZ00002 */
				AddElement(columnTable, "UNZ2", 3, 1, 14, false, "Interchange control reference");
			}
		}

		/// <summary>
		/// The column just added sits at index B() - 1. When g() holds, that column and its
		/// description are passed on to Rii.h.
		/// </summary>
		private void AddElement(RTk table, String id, int type, int minLength, int maxLength, bool optional, String desc)
		{
			table.Y(id, type, minLength, maxLength, optional, desc);
			if (g())
			{
				Rii.h(1, (RGN) table.J(table.B() - 1), desc);
			}
		}

		/// <summary>
		/// The component just added sits at index h() - 1 of the composite, and it gets the same
		/// g() step as AddElement.
		/// </summary>
		private void AddComponent(iBk composite, int type, int minLength, int maxLength, bool optional, String desc)
		{
			composite.X(type, minLength, maxLength, optional, desc);
			if (g())
			{
				Rii.h(1, (RGN) composite.Y(composite.h() - 1), desc);
			}
		}

		private void InitializeSegmentTables()
		{
			// Sets the base G array to the six service segment ids handled here.
			G = new String[]{"UNB", "UNG", "UNH", "UNT", "UNE", "UNZ"};
		}

		private void BuildSegmentTables()
		{
			// Each table's v() is called before the build methods run, and this happens at
			// construction and on every VH change.
			unbTable.v();
			ungTable.v();
			uneTable.v();
			unzTable.v();
			unbTableV4.v();
			ungTableV4.v();
			uneTableV4.v();
			unzTableV4.v();
			BuildSyntaxSegmentTable("UNB", unbTable);
			BuildSyntaxSegmentTable("UNG", ungTable);
			BuildSyntaxSegmentTable("UNE", uneTable);
			BuildSyntaxSegmentTable("UNZ", unzTable);
			BuildSyntax4Table("UNB", unbTableV4);
			BuildSyntax4Table("UNG", ungTableV4);
			BuildSyntax4Table("UNE", uneTableV4);
			BuildSyntax4Table("UNZ", unzTableV4);
		}

		/// <summary>
		/// Maps a stored 0 to a space for output. SetServiceCharacter maps a space back to 0, so a
		/// round trip keeps "no service character" unchanged.
		/// </summary>
		private static char GetServiceCharacter(Rsj delimiters)
		{
			if (delimiters.v() != 0)
			{
				return delimiters.v();
			}
			else
			{
				return ' ';
			}
		}

		private static void SetServiceCharacter(Rsj delimiters, char ch)
		{
			if (ch != ' ')
			{
				delimiters.B(ch);
			}
			else
			{
				delimiters.B((char) 0);
			}
		}

		/// <summary>
		/// content must hold at least 8 characters, or the string indexer throws; Ris.g checks this
		/// length first. For "UNA:+.? '", the '.' at position 5 is skipped, the space at 7 is
		/// stored as 0, and the apostrophe at 8 goes to X. A line break in position 8, or a missing
		/// character there, stores 0 instead.
		/// </summary>
		public static void q(String content, Rsj delimiters)
		{
			int pos = 3;
			delimiters.o(content[pos++]);
			delimiters.c(content[pos++]);
			pos++;
			delimiters.f(content[pos++]);
			SetServiceCharacter(delimiters, content[pos++]);
			char cr = '\0';
			if (content.Length > pos)
			{
				cr = content[pos];
				if (cr == '\r' || cr == '\n')
				{
					cr = '\0';
				}
			}
			delimiters.X(cr);
		}
	}
}
