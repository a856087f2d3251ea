/*
 * Represents one typed value (a scalar held as raw bytes, or a list, map or array of child values)
 * and converts it to and from a compact binary form and a JSON text form. Each value carries a
 * type code whose high nibble selects a body layout: no body, a fixed width of 1, 2, 4, 8 or 16
 * bytes, a length-prefixed byte run, or a sized and counted group of children. An optional
 * descriptor value is written ahead of the type code. Factory methods pick the smallest code for a
 * value, and typed accessors check the code before decoding the bytes. Ei and na write and read
 * the binary form, while nV and nB write and read JSON; encoding a small list or array whose body
 * grows too large switches it to the large code, so the code is only final after encoding.
 */
using System;
using System.Text;
using System.Collections;

namespace talvoria
{
	internal class Rxj
	{
		// Data types
		public const int W = 0;		// Invalid Type
		/// <summary>
		/// Layout categories, the high nibble of a type code: 0x40 has no body, 0x50 to 0x90 have
		/// fixed bodies of 1, 2, 4, 8 and 16 bytes, 0xa0 and 0xb0 put a 1-byte or 4-byte length
		/// before the bytes, 0xc0/0xd0 are small/large lists and 0xe0/0xf0 small/large arrays.
		/// </summary>
		public const int itz = 0x40;
		public const int iua = 0x50;
		public const int iub = 0x60;
		public const int e = 0x70;
		public const int f = 0x80;
		public const int D = 0x90;
		public const int l = 0xa0;
		public const int V = 0xb0;
		public const int iuc = 0xc0;
		public const int y = 0xd0;
		public const int iud = 0xe0;
		public const int iue = 0xf0;
		/// <summary>
		/// Concrete type codes. a() masks off the low nibble to get the category above, so so
		/// (0xd1) is read and written as a large list; codes in one category share a body layout
		/// and differ only in meaning.
		/// </summary>
		public const int iuf = 0x40;
		public const int iug = 0x41;
		public const int iuh = 0x42;
		public const int Q = 0x43;
		public const int iui = 0x44;
		public const int C = 0x45;
		public const int iuj = 0x50;
		public const int X = 0x51;
		public const int G = 0x52;
		public const int iuk = 0x53;
		public const int o = 0x54;
		public const int iul = 0x55;
		public const int Z = 0x56;
		public const int sW = 0x60;
		public const int ss = 0x61;
		public const int sh = 0x70;
		public const int sp = 0x71;
		public const int se = 0x72;
		public const int sf = 0x73;
		public const int sD = 0x74;
		public const int sl = 0x80;
		public const int sV = 0x81;
		public const int sJ = 0x82;
		public const int sy = 0x83;
		public const int sB = 0x84;
		public const int sn = 0x94;
		public const int sM = 0x98;
		public const int sa = 0xa0;
		public const int sI = 0xa1;
		public const int sT = 0xb0;
		public const int sC = 0xb1;
		public const int sQ = 0xa3;
		public const int sR = 0xb3;
		public const int sX = 0xc0;
		public const int sG = 0xc1;
		public const int sU = 0xd0;
		public const int so = 0xd1;
		public const int sK = 0xe0;
		public const int sZ = 0xf0;

		// Value Constants

		public const String x = "null";
		/// <summary>
		/// Names used in the JSON "type" field; GetTypeName maps codes to them and ParseValue maps
		/// them back to codes.
		/// </summary>
		public const String A = "boolean";
		public const String P = "ubyte";
		public const String ium = "ushort";
		public const String iun = "uint";
		public const String iuo = "ulong";
		public const String iup = "byte";
		public const String iuq = "short";
		public const String m = "int";
		public const String d = "long";
		public const String iur = "float";
		public const String O = "double";
		public const String H = "decimal";
		public const String ius = "char";
		public const String iut = "timestamp";
		public const String iuu = "uuid";
		public const String iuv = "binary";
		public const String E = "string";
		public const String g = "symbol";
		public const String t = "list";
		public const String iuw = "map";
		public const String iux = "array";

		// STATES
		const int State0 = 0;
		const int State1 = 1;
		const int State2 = 2;
		const int State3 = 3;
		const int State4 = 4;
		const int State5 = 5;
		const int State6 = 6;

		// Private Variables
		private Rxj descriptor;
		/// <summary>
		/// Body bytes for scalar codes, in the layout the factories and ParseValue produce; null
		/// for codes with no body.
		/// </summary>
		private byte[] data;
		/// <summary>
		/// Child values in slot order; maps keep keys and values alternately, key at an even index
		/// and its value at the next. Stays null until U or a binary read creates it.
		/// </summary>
		private RCi elements;

		/// <summary>
		/// Values above 0xff are two-byte codes, read when the first byte's low nibble is 0xf; a()
		/// then takes the category from the top nibble.
		/// </summary>
		private int typeCode = -1;   // -1 => NOT SET

		public Rxj() : base()
		{
		}
		public Rxj(int code, byte[] bytes) : base()
		{
			descriptor = null;
			typeCode = code;
			data = bytes;
			elements = null;
		}
		/// <summary>
		/// For a one-byte code the category is the high nibble, e.g. 0xd1 gives 0xd0; for a
		/// two-byte code such as 0x4f12 the top nibble is shifted down, giving 0x40.
		/// </summary>
		public int a() {
			if (typeCode <= 0xff) {
				return (typeCode & sZ);
			} else {
				return (typeCode & 0xF000) >> 8;
			}
		}
		public bool p() {
			return (a() == sK || a() == sZ);
		}
		/// <summary>
		/// Also true for the map codes sG and so, since maps are stored as lists of key/value
		/// pairs.
		/// </summary>
		public bool T() {
			return (a() == sX || a() == sU);
		}
		/// <summary>
		/// Exact match on the two map codes, unlike T, which accepts any list code.
		/// </summary>
		public bool J() {
			return (typeCode == sG || typeCode == so);
		}
		/// <summary>
		/// Counts slots padded with null by U as well as filled ones; 0 when no children were ever
		/// added.
		/// </summary>
		public int L() {
			if (elements != null) {
				return elements.T();
			} else {
				return 0;
			}
		}
		public int w() {
			return typeCode;
		}
		public byte[] h() {
			return data;
		}
		public Rxj K() {
			return descriptor;
		}
		/// <summary>
		/// Returns null both for an empty slot and for an index at or past the end.
		/// </summary>
		public Rxj n(int index) {
			if (elements == null || index >= elements.T()) {
				return null;
			} else {
				return (Rxj) elements.s(index);
			}
		}
		/// <summary>
		/// Tells a real value apart from both an empty slot and an explicit null value.
		/// </summary>
		public bool s(int index) {
			return (n(index) != null && ! n(index).n());
		}
		/// <summary>
		/// Runs a full Ei encoding to measure it, which can promote a small list or array code to
		/// its large form as a side effect.
		/// </summary>
		public long R() {
			return Ei().Length;
		}
		/// <summary>
		/// Returns the value to the unset state, code -1, and drops descriptor, bytes and children.
		/// </summary>
		public virtual void Eb()
		{
			descriptor = null;
			typeCode = -1;
			data = null;
			elements = null;
		}
		/// <summary>
		/// Adds null slots until the list has more than index entries, so elements may be placed
		/// out of order, then hands the element to RCi.Y for that index.
		/// </summary>
		public void U(Rxj element, int index) {
			if (elements == null) {
				elements = new RCi();
			}
			while (elements.T() <= index) {
				elements.Add(null);
			}
			elements.Y(element, index);
		}
		public void q(Rxj value) {
			descriptor = value;
		}
		public void L(int value) {
			typeCode = value;
		}
		public void R(byte[] value) {
			data = value;
		}
		/// <summary>
		/// Tests for the null value code only; an unset value with code -1 does not count as null.
		/// </summary>
		public bool n() {
			return (typeCode == iuf);
		}
		/// <summary>
		/// Accepts the two bodiless true/false codes and the one-byte Z form, where only a first
		/// byte of 1 means true; every other code throws.
		/// </summary>
		public bool c() {
			if (typeCode == iug) {
				return true;
			}
			if (typeCode == iuh) {
				return false;
			}
			if (typeCode == Z) {
				return data[0] == 1;
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to boolean.");
#pragma warning restore
		}
		/// <summary>
		/// Masked to 0..255 so the byte reads as unsigned.
		/// </summary>
		public int B() {
			if (typeCode == iuj) {
				return (data[0] & 0xff);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to ubyte.");
#pragma warning restore
		}
		/// <summary>
		/// Two bytes read through RHz.L and masked to 0..65535.
		/// </summary>
		public int Sa() {
			if (typeCode == sW) {
				return RHz.L(data, 0, 2) & 0xffff;
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to ushort.");
#pragma warning restore
		}
		/// <summary>
		/// Decodes each of the three uint forms made by B(long): Q has no bytes and stands for 0, G
		/// holds one unsigned byte, sh four bytes masked to the unsigned 32-bit range.
		/// </summary>
		public long SS() {
			if (typeCode == Q) {
				return 0;
			} else if (typeCode == G) {
				return (data[0] & 0xff);
			} else if (typeCode == sh) {
				return RHz.L(data, 0, 4) & 0xffffffffL;
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to uint.");
#pragma warning restore
		}
		/// <summary>
		/// Mirrors SS for the ulong forms made by T(long), with an eight-byte long form.
		/// </summary>
		public long Sy() {
			if (typeCode == iui) {
				return 0;
			} else if (typeCode == iuk) {
				return (data[0] & 0xff);
			} else if (typeCode == sl) {
				return RHz.X(data, 0, 8);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot converter to ulong.");
#pragma warning restore
		}
		public byte Sd() {
			if (typeCode == X) {
				return data[0];
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to byte.");
#pragma warning restore
		}
		public short Sp() {
			if (typeCode == ss) {
				return (short) RHz.L(data, 0, 2);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to short.");
#pragma warning restore
		}
		/// <summary>
		/// The one-byte form is sign-extended through sbyte, so a stored 0xFF reads as -1; the
		/// four-byte form comes from RHz.L.
		/// </summary>
		public int ST() {
			if (typeCode == o) {
				return (sbyte) data[0];
			} else if (typeCode == sp) {
				return (int) RHz.L(data, 0, 4);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to int.");
#pragma warning restore
		}
		/// <summary>
		/// Same two-width scheme as ST, with an eight-byte long form.
		/// </summary>
		public long SJ() {
			if (typeCode == iul) {
				return (sbyte) data[0];
			} else if (typeCode == sV) {
				return RHz.X(data, 0, 8);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to long.");
#pragma warning restore
		}
		public float SL() {
			if (typeCode == se) {
				return BytesToFloat(data);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to float.");
#pragma warning restore
		}
		public double Su() {
			if (typeCode == sJ) {
				return BytesToDouble(data);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to double.");
#pragma warning restore
		}
		/// <summary>
		/// Returns the decimal bytes untouched, but only after checking both a 4, 8 or 16 byte
		/// length and one of the three decimal codes.
		/// </summary>
		public byte[] SF() {
			if (data.Length != 0x4 && data.Length != 0x8 && data.Length != 0x10) {
#pragma warning disable 0162
				throw new RBi(604, "Cannot convert to decimal.");
#pragma warning restore
			}
			if (typeCode != sD && typeCode != sB && typeCode != sn) {
#pragma warning disable 0162
				throw new RBi(604, "Cannot convert to decimal.");
#pragma warning restore
			}
			return data;
		}
		public char SG() {
			if (typeCode == sf) {
				return BytesToChar(data);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to char.");
#pragma warning restore
		}
		/// <summary>
		/// The uuid's 16 bytes are turned to text by RHz.Hg, the reverse of the RHz.HC step in nG.
		/// </summary>
		public String SE() {
			if (typeCode == sM) {
				return RHz.Hg(data);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to UUID.");
#pragma warning restore
		}
		/// <summary>
		/// The short-prefix and long-prefix binary codes yield the same bytes; the prefix width
		/// only matters in the binary form.
		/// </summary>
		public byte[] Sw() {
			if (typeCode == sa || typeCode == sT) {
				return data;
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to binary.");
#pragma warning restore
		}
		public String SQ() {
			if (typeCode == sI || typeCode == sC) {
				return RHz.HN(data);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to string.");
#pragma warning restore
		}
		/// <summary>
		/// Decoded the same way as SQ, but only for the symbol codes.
		/// </summary>
		public String Sh() {
			if (typeCode == sQ || typeCode == sR) {
				return RHz.HN(data);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to symbol.");
#pragma warning restore
		}
		/// <summary>
		/// A null value gives null, a single symbol becomes a one-item array, and an array gives
		/// one string per element; any element that is not a symbol makes Sh throw.
		/// </summary>
		public String[] SK() {
			if (n()) {
				return null;
			}
			if (!p()) {
				String[] symbols = {Sh()};
				return symbols;
			} else {
				String[] symbols = new String[L()];
				for (int i = 0; i < L(); i++) {
					symbols[i] = n(i).Sh();
				}
				return symbols;
			}
		}
		/// <summary>
		/// Rebuilds a map from the flat pair list: element 0 is a key symbol, element 1 its string
		/// value, and so on, each pair stored through RBR.D. A non-list code or an odd count
		/// throws; four children give two entries.
		/// </summary>
		public Hashtable SV() {
			if (n()) {
				return null;
			}
			if (!T() || (L() % 2) != 0) {
#pragma warning disable 0162
				throw new RBi(604, "Parse Map Failed.");
#pragma warning restore
			}
			Hashtable smap = new Hashtable();
			for (int i = 0; i < L(); i+=2) {
				RBR.D(smap, n(i).Sh(), n(i + 1).SQ());
			}
			return smap;
		}
		/// <summary>
		/// Same pairing as SV, but the values are read as symbols.
		/// </summary>
		public Hashtable SR() {
			if (n()) {
				return null;
			}
			if (!T() || (L() % 2) != 0) {
#pragma warning disable 0162
				throw new RBi(604, "Parse Map Failed.");
#pragma warning restore
			}
			Hashtable smap = new Hashtable();
			for (int i = 0; i < L(); i+=2) {
				RBR.D(smap, n(i).Sh(), n(i + 1).Sh());
			}
			return smap;
		}
		public long Sn() {
			if (typeCode == sy) {
				return RHz.X(data, 0, 8);
			}
#pragma warning disable 0162
			throw new RBi(604, "Cannot convert to timestamp.");
#pragma warning restore
		}
		/// <summary>
		/// Reads the descriptor as a ulong, or 0 without a descriptor; a descriptor with a
		/// non-ulong code throws.
		/// </summary>
		public long Sm() {
			if (descriptor != null) {
				return descriptor.Sy();
			} else {
				return 0;
			}
		}

		public static Rxj Si() {
			return new Rxj(iuf, null);
		}
		public static Rxj J(bool value) {
			return new Rxj(value ? iug : iuh, null);
		}
		/// <summary>
		/// Keeps only the low 8 bits, so 300 is stored as 44.
		/// </summary>
		public static Rxj w(int value) {
			return new Rxj(iuj, new byte[] { (byte) (value & 0xff)});
		}
		public static Rxj I(int value) {
			return new Rxj(sW, ToBytes(value & 0xffff, 2));
		}
		/// <summary>
		/// Chooses the shortest uint form: 0 has no body (Q), 1..255 one byte (G), anything else
		/// four bytes of the low 32 bits (sh). E.g. 200 gives G with byte 0xC8 and 70000 gives sh;
		/// negative input also takes the four-byte path.
		/// </summary>
		public static Rxj B(long value) {
			if (value == 0) {
				return new Rxj(Q, null);
			} else if (value <= 255 && value > 0) {
				return new Rxj(G, new byte[] { (byte) (value & 0xff)});
			} else {
				return new Rxj(sh, RHz.IR(value & 0xffffffff, 4));
			}
		}
		/// <summary>
		/// Same choice as B(long), with an eight-byte long form.
		/// </summary>
		public static Rxj T(long value) {
			if (value == 0) {
				return new Rxj(iui, null);
			} else if (value <= 255 && value > 0) {
				return new Rxj(iuk, new byte[] { (byte) (value & 0xff) });
			} else {
				return new Rxj(sl, RHz.IR(value, 8));
			}
		}
		public static Rxj M(byte value) {
			return new Rxj(X, new byte[] { value });
		}
		public static Rxj a(short value) {
			return new Rxj(ss, RHz.IR(value, 2));
		}
		/// <summary>
		/// Values from -126 to 127 fit the one-byte form o, read back through sbyte; others use the
		/// four-byte form sp. E.g. -5 gives one byte 0xFB, while -127 gives four bytes.
		/// </summary>
		public static Rxj c(int value) {
			if (value > -127 && value < 128) {
				return new Rxj(o, new byte[] { (byte) (value) });
			} else {
				return new Rxj(sp, RHz.IR(value, 4));
			}
		}
		/// <summary>
		/// Same split as c(int), with an eight-byte long form.
		/// </summary>
		public static Rxj z(long value) {
			if (value > -127 && value < 128) {
				return new Rxj(iul, new byte[] { (byte) (value) });
			} else {
				return new Rxj(sV, RHz.IR(value, 8));
			}
		}
		public static Rxj nx(float value) {
			return new Rxj(se, FloatToBytes(value));
		}
		public static Rxj nn(double value) {
			return new Rxj(sJ, DoubleToBytes(value));
		}
		/// <summary>
		/// The decimal code follows the byte length (4 gives sD, 8 sB, 16 sn); any other length
		/// returns null rather than a value.
		/// </summary>
		public static Rxj nk(byte[] value) {
			if (value.Length == 0x4) {
				return new Rxj(sD, value);
			} else if (value.Length == 0x8) {
				return new Rxj(sB, value);
			} else if (value.Length == 0x10) {
				return new Rxj(sn, value);
			} else {
				return null;
			}
		}
		public static Rxj nd(char value) {
			return new Rxj(sf, CharToBytes(value));
		}
		public static Rxj nH(long value) {
			return new Rxj(sy, RHz.IR(value, 8));
		}
		/// <summary>
		/// Drops every '-' from the text and hands the remaining characters to RHz.HC to form the
		/// uuid bytes.
		/// </summary>
		public static Rxj nG(String value) {
			RBx sb = new RBx();
			for (int i = 0; i < value.Length; i++) {
				if (value[i] == '-') {
					continue;
				}
				sb.f(value[i].ToString());
			}
			return new Rxj(sM, RHz.HC(sb.f()));
		}
		/// <summary>
		/// Under 255 bytes uses the one-byte length prefix (sa), otherwise the four-byte prefix
		/// (sT); 254 bytes give sa, 255 give sT.
		/// </summary>
		public static Rxj ns(byte[] value) {
			if (value.Length < 255) {
				return new Rxj(sa, value);
			} else {
				return new Rxj(sT, value);
			}
		}
		/// <summary>
		/// The 255 threshold is on the byte count RHz.Hr produces, not on the character count.
		/// </summary>
		public static Rxj nE(String value) {
			byte[] buf = RHz.Hr(value);
			if (buf.Length < 255) {
				return new Rxj(sI, buf);
			} else {
				return new Rxj(sC, buf);
			}
		}
		/// <summary>
		/// Here the 255 threshold is on the character count of value, not on the bytes RHz.Ho
		/// returns.
		/// </summary>
		public static Rxj nq(String value) {
			if (value.Length < 255) {
				return new Rxj(sQ, RHz.Ho(value));
			} else {
				return new Rxj(sR, RHz.Ho(value));
			}
		}
		/// <summary>
		/// Every symbol gets the same code, sR if any symbol is longer than 255 characters and sQ
		/// otherwise, because EncodeArray writes a type header from the first element only. More
		/// than 255 symbols make the array itself large (sZ).
		/// </summary>
		public static Rxj nO(String[] symbols) {
			int pos = sQ;

			for (int i = 0; i < symbols.Length; i++) {
				if (symbols[i].Length > 255) {
					pos = sR;
					break;
				}
			}

			Rxj rv = new Rxj();
			rv.L((symbols.Length > 255) ? sZ : sK);
			for (int i = 0; i < symbols.Length; i++) {
				rv.U(new Rxj(pos, RHz.Ho(symbols[i])), i);
			}
			return rv;
		}
		/// <summary>
		/// Lays the map out flat, key symbol then string value, so entry k lands at slots 2k and
		/// 2k+1; more than 255 entries, as counted by RBR.o, select the large map code. Every key
		/// and value is cast to String.
		/// </summary>
		public static Rxj nL(Hashtable value) {
			Rxj rv = new Rxj();
			rv.L((RBR.o(value) > 255) ? so : sG);
			System.Collections.IEnumerator i = RBR.K(value);
			int j = 0;
			while (i.MoveNext()) {
				var key = (String) i.Current;
				rv.U(nq(key), j++);
				rv.U(nE((String) RBR.K(value, key)), j++);
			}
			return rv;
		}

		/// <summary>
		/// Getter helpers: each ignores this instance, returns the default (or null or 0) when key
		/// is absent or the null value, and otherwise defers to key's typed accessor, which still
		/// throws on a wrong code.
		/// </summary>
		public String T(Rxj key, String def) {
			if (key != null && key.w() != iuf) {
				return key.SQ();
			} else {
				return def;
			}
		}
		public long p(Rxj key, long def) {
			if (key != null && key.w() != iuf) {
				return key.SS();
			} else {
				return def;
			}
		}
		public int v(Rxj key, int def) {
			if (key != null && key.w() != iuf) {
				return key.Sa();
			} else {
				return def;
			}
		}
		public String[] nP(Rxj key) {
			if (key != null && key.w() != iuf) {
				return key.SK();
			} else {
				return null;
			}
		}
		public Hashtable nR(Rxj key) {
			if (key != null && key.w() != iuf) {
				return key.SV();
			} else {
				return null;
			}
		}
		public Hashtable nJ(Rxj key) {
			if (key != null && key.w() != iuf) {
				return key.SR();
			} else {
				return null;
			}
		}
		public bool s(Rxj key, bool def) {
			if (key != null && key.w() != iuf) {
				return key.c();
			} else {
				return def;
			}
		}
		/// <summary>
		/// Returns 0, not a caller-supplied default, when key is absent or null.
		/// </summary>
		public int nF(Rxj key) {
			if (key != null && key.w() != iuf) {
				return key.B();
			} else {
				return 0;
			}
		}
		public long q(Rxj key, long def) {
			if (key != null && key.w() != iuf) {
				return key.Sy();
			} else {
				return def;
			}
		}
		public byte[] nw(Rxj key) {
			if (key != null && key.w() != iuf) {
				return key.Sw();
			} else {
				return null;
			}
		}
		public String Y(Rxj key, String def) {
			if (key != null && key.w() != iuf) {
				return key.Sh();
			} else {
				return def;
			}
		}
		public long h(Rxj key, long def) {
			if (key != null && key.w() != iuf) {
				return key.Sn();
			} else {
				return def;
			}
		}
		/// <summary>
		/// Copies value into this instance: the code, the same data array reference, a recursive
		/// copy of the descriptor and a recursive copy of each child, keeping empty slots as null.
		/// Children are written with U by index over whatever this instance already holds.
		/// </summary>
		public void nu(Rxj value) {
			this.R(value.h());
			L(value.w());
			if (value.K() != null) {
				q(new Rxj());
				this.K().nu(value.K());
			}
			for (int i = 0; i < value.L(); i++) {
				Rxj element = new Rxj();
				if (value.n(i) == null) {
					element = null;
				} else {
					element.nu(value.n(i));
				}
				this.U(element, i);
			}
		}

		/// <summary>
		/// The body is encoded before the type because EncodeList and EncodeArray may raise a small
		/// code to its large form, e.g. 0xc0 to 0xd0; writing the type first would record the old
		/// code. Bodiless codes return null and add nothing after the type.
		/// </summary>
		public virtual byte[] Ei()
		{
			iTz b = new iTz();
			byte[] intermediate = EncodeBody();
			b.Sa(EncodeType());
			if (intermediate != null) {
				b.Sa(intermediate);
			}
			return b.K();
		}

		/// <summary>
		/// In compact mode null, boolean and string values get an empty name, because JSON holds
		/// them natively and ParseValue's untyped path reads them back. All other codes, and every
		/// code in full mode, get a name from the constants, and several codes share one: Q, G and
		/// sh are all uint.
		/// </summary>
		private String GetTypeName(bool compact) {
			if (compact) {
				if (typeCode == iuf || typeCode == Z || typeCode == iuh || typeCode == iug || typeCode == Rxj.sC || typeCode == Rxj.sI) {
					return "";
				}
			}
			switch (typeCode) {
				case iuj:
					return Rxj.P;
				case sW:
					return Rxj.ium;
				case Rxj.Q:
				case Rxj.G:
				case Rxj.sh:
					return Rxj.iun;
				case Rxj.iui:
				case Rxj.iuk:
				case Rxj.sl:
					return Rxj.iuo;
				case Rxj.X:
					return Rxj.iup;
				case Rxj.ss:
					return Rxj.iuq;
				case Rxj.o:
				case Rxj.sp:
					return Rxj.m;
				case Rxj.iul:
				case Rxj.sV:
					return Rxj.d;
				case Rxj.se:
					return Rxj.iur;
				case Rxj.sJ:
					return Rxj.O;
				case Rxj.sD:
				case Rxj.sB:
				case Rxj.sn:
					return Rxj.H;
				case Rxj.sf:
					return Rxj.ius;
				case Rxj.sM:
					return Rxj.iuu;
				case Rxj.sy:
					return Rxj.iut;
				case Rxj.sa:
				case Rxj.sT:
					return Rxj.iuv;
				case Rxj.sQ:
				case Rxj.sR:
					return Rxj.g;
				case Rxj.iuf:
					return Rxj.x;
				case Rxj.iug:
				case Rxj.iuh:
				case Rxj.Z:
					return Rxj.A;
				case Rxj.sI:
				case Rxj.sC:
					return Rxj.E;
				case Rxj.C:
				case Rxj.sX:
				case Rxj.sU:
					return Rxj.t;
				case Rxj.sG:
				case Rxj.so:
					return Rxj.iuw;
				case Rxj.sK:
				case Rxj.sZ:
					return Rxj.iux;
				default:
					return "";
			}
		}
		/// <summary>
		/// Returns the value's text and sets kind[0] to how it is written: 3 number, 2 quoted text,
		/// 4 boolean, 5 null, 1 nested JSON; ParseValue reads 5, 4 and 2 with the same meaning.
		/// Decimal and binary bytes go through RHz.Hg, which ParseValue reverses with RHz.HC.
		/// </summary>
		private String GetValueText(bool compact, int[] kind) {
			switch (typeCode) {
				case iuj:
					kind[0] = 3;
					return B().ToString();
				case sW:
					kind[0] = 3;
					return Sa().ToString();
				case Rxj.Q:
				case Rxj.G:
				case Rxj.sh:
					kind[0] = 3;
					return SS().ToString();
				case Rxj.iui:
				case Rxj.iuk:
				case Rxj.sl:
					kind[0] = 3;
					return Sy().ToString();
				case Rxj.X:
					kind[0] = 3;
					return Sd().ToString();
				case Rxj.ss:
					kind[0] = 3;
					return Sp().ToString();
				case Rxj.o:
				case Rxj.sp:
					kind[0] = 3;
					return ST().ToString();
				case Rxj.iul:
				case Rxj.sV:
					kind[0] = 3;
					return SJ().ToString();
				case Rxj.se:
					kind[0] = 3;
					return SL().ToString();
				case Rxj.sJ:
					kind[0] = 3;
					return Su().ToString();
				case Rxj.sD:
				case Rxj.sB:
				case Rxj.sn:
					kind[0] = 2;
					return RHz.Hg(SF());
				case Rxj.sf:
					kind[0] = 2;
					return SG().ToString();
				case Rxj.sM:
					kind[0] = 2;
					return SE();
				case Rxj.sy:
					kind[0] = 3;
					return Sn().ToString();
				case Rxj.sa:
				case Rxj.sT:
					kind[0] = 2;
					return RHz.Hg(Sw());
				case Rxj.sQ:
				case Rxj.sR:
					kind[0] = 2;
					return Sh();
				case Rxj.iuf:
					kind[0] = 5;
					return Rxj.x;
				case Rxj.iug:
				case Rxj.iuh:
				case Rxj.Z:
					kind[0] = 4;
					return this.c().ToString();
				case Rxj.sI:
				case Rxj.sC:
					kind[0] = 2;
					return SQ();
				case Rxj.C:
				case Rxj.sX:
				case Rxj.sG:
				case Rxj.sU:
				case Rxj.so:
				case Rxj.sK:
				case Rxj.sZ:
					// Lists, maps and arrays are all written as one JSON array of their children
					// in slot order, so a map appears as alternating keys and values, and empty
					// slots become JSON null.
					kind[0] = 1;
					iVe buffer = new iVe(null, new object());
					buffer.Mv();
					for (int i = 0; i < L(); i++) {
						if (n(i) == null) {
							buffer.p((String) null, 5);
						} else {
							buffer.jG(n(i).nV(compact));
						}
					}
					buffer.Ma();
					return buffer.J();
				default:
					return ("");
			}
		}
		/// <summary>
		/// With a name for which RHz.Lx holds, as for the empty compact names, the value is written
		/// bare, or as a lone "value" field beside a descriptor; otherwise "type" and "value"
		/// fields are written. The Me/MN wrapper is added only without a descriptor, because nV
		/// opens its own for the descriptor case.
		/// </summary>
		private void WriteValue(iVe mapper, bool compact) {
			String typeName = GetTypeName(compact);
			int[] kind = new int[1];
			String valueText = this.GetValueText(compact, kind);

			if ((descriptor == null && !RHz.Lx(typeName))) mapper.Me();
			if (RHz.Lx(typeName)) {
				if (descriptor == null) {
					mapper.p(valueText, kind[0]);
				} else {
					mapper.J("value", valueText, kind[0]);
				}
			} else {
				mapper.J("type", typeName, 2);
				mapper.J("value", valueText, kind[0]);
			}
			if ((descriptor == null && !RHz.Lx(typeName))) mapper.MN();
		}
		/// <summary>
		/// In compact mode a plain string yields only its text, while an int yields "type" and
		/// "value" fields. With a descriptor the output also holds a "descriptor" entry carrying
		/// the descriptor's own nV text, written with kind 6.
		/// </summary>
		public String nV(bool compact) {
			iVe mapper = new iVe(null, new object());
			if (descriptor == null) {
				this.WriteValue(mapper, compact);
			}
			if (descriptor != null) {			// Complex, print out "descriptor" and "value" objects
				mapper.Me();
				mapper.jK("descriptor");
				mapper.p(descriptor.nV(compact), 6);

				this.WriteValue(mapper, compact);
				mapper.MN();
			}
			return mapper.J();
		}
		/// <summary>
		/// Parses text in the shape nV produces. When a /json/descriptor node exists, its text is
		/// parsed recursively into a new descriptor before this value is read; otherwise the whole
		/// document is read as the value.
		/// </summary>
		public void nB(String value) {
			iVe jsonMapper = new iVe(null, new object());
			jsonMapper.M("ShowXTextForComplexElement=true");
			jsonMapper.c(true);
			jsonMapper.K(value);
			jsonMapper.MD();
			if (!HasDescriptor(jsonMapper)) {
				ParseValue(jsonMapper);	// Not a descriptor, parse parameter as an element.
			}
			if (HasDescriptor(jsonMapper)) {
				descriptor = new Rxj();
				descriptor.nB(ReadNode(jsonMapper, "/json/descriptor"));
				ParseValue(jsonMapper);
			}
		}
		/// <summary>
		/// Typed input, with /json/type present, is decoded by type name; untyped input can only be
		/// null, a boolean or a string, matching what compact nV leaves untyped.
		/// </summary>
		private void ParseValue(iVe jsonMapper) {
			if (jsonMapper.jV("/json/type")) {
				jsonMapper.X("/json/type");
				String typeString = Unescape(jsonMapper.MM());
				jsonMapper.X("/json/value");
				if (typeString.Equals(t) || typeString.Equals(iuw) || typeString.Equals(iux)) {
					RCi vector = jsonMapper.e();
					for (int i = 0; i < vector.T(); i++) {
						Rxj element = new Rxj();
						// Children are addressed one-based in the mapper path, so slot i is read
						// from /json/value/[i+1], and each child's node text is parsed
						// recursively.
						element.nB(ReadNode(jsonMapper, "/json/value/[" + ((i + 1)).ToString() + "]"));
						U(element, i);
					}
					// The small code is picked only with fewer than 255 children and either none
					// or an encoded size R() below 255 bytes; R() encodes the children just added.
					bool small = L() < 255 && (L() == 0 || R() < 255);
					if (typeString.Equals(t)) {
						typeCode = small ? Rxj.sX : Rxj.sU;
					}
					if (typeString.Equals(iuw)) {
						typeCode = small ? Rxj.sG : Rxj.so;
					}
					if (typeString.Equals(iux)) {
						typeCode = small ? Rxj.sK : Rxj.sZ;
					}
				} else {
					String ps = Unescape(jsonMapper.MM());
					if (Rxj.P.Equals(typeString)) {
						typeCode = iuj;
						// Only the low 8 bits of the parsed number are kept, so "300" becomes 44.
						data = new byte[] { (byte) (RHz.xs(ps) & 0xff) };
						return;
					}
					if (Rxj.iup.Equals(typeString)) {
						typeCode = X;
						data = new byte[] { (byte) (RHz.xs(ps) & 0xff) };
						return;
					}
					if (Rxj.ium.Equals(typeString)) {
						typeCode = sW;
						data = RHz.IR(RHz.xs(ps) & 0xffff, 2);
						return;
					}
					if (Rxj.iuq.Equals(typeString)) {
						typeCode = ss;
						data = RHz.IR(RHz.xs(ps) & 0xffff, 2);
						return;
					}
					if (Rxj.iun.Equals(typeString)) {
						// Integer names go through the factories and nu so the smallest form is
						// chosen, e.g. uint "5" becomes the one-byte G form; for int the parsed
						// long is cast to int first.
						long value = long.Parse(ps);
						nu(B(value));
						return;
					}
					if (Rxj.m.Equals(typeString)) {
						long value = long.Parse(ps);
						nu(c((int) value));
						return;
					}
					if (Rxj.iuo.Equals(typeString)) {
						long value = long.Parse(ps);
						nu(T(value));
						return;
					}
					if (Rxj.d.Equals(typeString)) {
						long value = long.Parse(ps);
						nu(z(value));
						return;
					}
					if (Rxj.iut.Equals(typeString)) {
						long value = long.Parse(ps);
						typeCode = sy;
						data = RHz.IR(value, 8);
						return;
					}
					if (Rxj.iuv.Equals(typeString)) {
						data = RHz.HC(ps);
						typeCode = data.Length < 255 ? Rxj.sa : Rxj.sT;
						return;
					}
					if (Rxj.g.Equals(typeString)) {
						data = RHz.Ho(ps);
						typeCode = data.Length < 255 ? Rxj.sQ : Rxj.sR;
						return;
					}
					if (Rxj.x.Equals(typeString)) {
						data = null;
						typeCode = iuf;
						return;
					}
					if (Rxj.A.Equals(typeString)) {
						data = null;
						typeCode = (ps.Equals("true")) ? iug : iuh;
						return;
					}
					if (Rxj.E.Equals(typeString)) {
						data = RHz.Hr(ps);
						typeCode = data.Length < 255 ? Rxj.sI : Rxj.sC;
						return;
					}
					if (Rxj.iur.Equals(typeString)) {
						float value = float.Parse(ps);
						data = FloatToBytes(value);
						typeCode = Rxj.se;
						return;
					}
					if (Rxj.O.Equals(typeString)) {
						double value = double.Parse(ps);
						data = DoubleToBytes(value);
						typeCode = sJ;
						return;
					}
					// The decimal code follows the decoded length 4, 8 or 16; any other length
					// leaves the code as it was.
					if (Rxj.H.Equals(typeString)) {
						data = RHz.HC(ps);
						if (data.Length == 4) {
							typeCode = sD;
						} else if (data.Length == 8) {
							typeCode = sB;
						} else if (data.Length == 16) {
							typeCode = sn;
						}
					} else if (Rxj.ius.Equals(typeString)) {
						// Only the first character of the text is kept.
						data = CharToBytes(ps[0]);
						typeCode = sf;
					} else if (Rxj.iuu.Equals(typeString)) {
						data = RHz.HC(ps);
						typeCode = sM;
					} else {
#pragma warning disable 0162
						throw new RBi(202, "Unsupported json type.");
#pragma warning restore
					}

				}
			} else {
				// Untyped input may sit under /json/value, beside a descriptor, or be the whole
				// document at the root.
				if (jsonMapper.jV("/json/value")) {
					jsonMapper.X("/json/value");
				} else {
					jsonMapper.X("/");
				}
				int valueType = jsonMapper.X();
				if (valueType == 5) {
					typeCode = iuf;
				} else if (valueType == 4) {
					typeCode = (jsonMapper.MM().Equals("true")) ? iug : iuh;
				} else if (valueType == 2) {
					data = RHz.Hr(Unescape(jsonMapper.MM()));
					typeCode = data.Length < 255 ? Rxj.sI : Rxj.sC;
				} else {
#pragma warning disable 0162
					throw new RBi(202, "Unsupported json type.");
#pragma warning restore
				}
			}
		}
		private bool HasDescriptor(iVe jsonMapper) {
			return jsonMapper.jV("/json/descriptor");
		}
		/// <summary>
		/// Moves the mapper to path and returns the raw text there, which nB and ParseValue then
		/// parse as a nested value.
		/// </summary>
		private String ReadNode(iVe jsonMapper, String path) {
			jsonMapper.X(path);
			return jsonMapper.MM();
		}
		private String Unescape(String text) {
			int start = 0;
			int length = text.Length;
			// From here length marks the closing quote, so the RHz.Nv calls read up to it but not
			// past it.
			if (start < length && text[start] == '"' && text[length - 1] == '"') {
				start++;
				length--;
			} else {
				return text;
			}
			if (length - start < 1) {
				return "";
			}
			int slash = text.IndexOf('\\', start);
			if (slash < 0) {
				return RHz.Nv(text, start, length);
			}
			RCU result = new RCU();
			do {
				if (start < slash) {
					result.bO(RHz.Nv(text, start, slash));
				}
				slash++;
				start = slash + 1;
				// A backslash right before the closing quote has nothing to escape and is kept
				// literally.
				if (slash >= length) {
					result.bO('\\');
					break;
				}
				char escaped = text[slash];
				switch (escaped) {
					case '"':
					case '/':
					case '\\':
						result.bO(escaped);
						continue;
					case 'b':
						result.bO('\b');
						continue;
					case 'f':
						result.bO('\f');
						continue;
					case 'n':
						result.bO('\n');
						continue;
					case 'r':
						result.bO('\r');
						continue;
					case 't':
						result.bO('\t');
						continue;
					case 'u':
						if (slash + 4 < length) {
							byte[] bs = new byte[2];
							bs[0] = (byte) (Convert.ToByte(RHz.Nv(text, slash + 1, slash + 3), 16) & 0xff);
							bs[1] = (byte) (Convert.ToByte(RHz.Nv(text, slash + 3, slash + 5), 16) & 0xff);
							result.bO((char)(((uint)(((bs[0] & 0xff) << 8) | (bs[1] & 0xff)))));
							start += 4;
							continue;
						}
						break;
				}
				result.bO('\\');
				result.bO(escaped);
			} while ((slash = text.IndexOf('\\', start)) >= 0);
			if (start < length) {
				result.bO(RHz.Nv(text, start, length));
			}
			return result.p();
		}
		/// <summary>
		/// Reads one value from the binary stream: the type and any descriptor, then the body its
		/// category calls for.
		/// </summary>
		public void na(iTz reader) {
			ReadType(reader);
			ReadBody(reader);
		}
		/// <summary>
		/// A leading 0 byte means a full encoded descriptor follows before the real code. A code
		/// whose low nibble is 0xf takes the next byte too, so bytes 0x4f, 0x12 give 0x4f12.
		/// </summary>
		private void ReadType(iTz reader) {
			int code = (int) reader.p() & 0xff;
			if (code == 0) {
				descriptor = new Rxj();
				descriptor.na(reader);
				code = (int) reader.p() & 0xff;
			}
			typeCode = ((code & 0xf) == 0xf) ? (code << 8) + ((int) reader.p() & 0xff) : code;
		}
		/// <summary>
		/// Categories from 0x40 to 0xb0 are scalars; the bounds are written as iuf and sT, which
		/// equal those values.
		/// </summary>
		private void ReadBody(iTz reader) {
			int category = this.a();
			if (category >= Rxj.iuf && category <= Rxj.sT) {
				ReadPrimitive(reader);
			} else if (category == Rxj.sX || category == Rxj.sU) {
				ReadList(reader);
			} else if (category == Rxj.sK || category == Rxj.sZ) {
				ReadArray(reader);
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data");
#pragma warning restore
			}
		}
		/// <summary>
		/// The stored size covers the count field plus the children, so 1 (small) or 4 (large) is
		/// taken off before checking it against the bytes the children consumed; a mismatch throws.
		/// E.g. size 6 and count 2 mean 5 bytes of children.
		/// </summary>
		private void ReadList(iTz reader) {
			int category = this.a();
			int size = 0, count = 0;
			elements = new RCi();
			if (category == Rxj.sX) {
				size = (int) reader.p() & 0xff;
				count = (int) reader.p() & 0xff;
				size--;
			} else if (category == Rxj.sU) {
				size = (int) reader.a();
				count = (int) reader.a();
				size -= 4;
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data.");
#pragma warning restore
			}
			int start = reader.J();
			for (int i = 0; i < count; i++) {
				Rxj element = new Rxj();
				element.na(reader);
				elements.Add(element);
			}
			if ((reader.J() - start) != size) {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data.");
#pragma warning restore
			}
		}
		/// <summary>
		/// Reads the body width fixed by the category; 0xa0 reads a one-byte length first and 0xb0
		/// a length through reader.a(), matching the prefixes EncodePrimitive writes.
		/// </summary>
		private void ReadPrimitive(iTz reader) {
			switch (this.a()) {
				case Rxj.itz:
					data = null;
					break;
				case Rxj.iua:
					data = reader.SV(1);
					break;
				case Rxj.iub:
					data = reader.SV(2);
					break;
				case Rxj.e:
					data = reader.SV(4);
					break;
				case Rxj.f:
					data = reader.SV(8);
					break;
				case Rxj.D:
					data = reader.SV(16);
					break;
				case Rxj.l:
					data = reader.SV((int) reader.p() & 0xff);
					break;
				case Rxj.V:
					data = reader.SV((int) reader.a());
					break;
				default:
#pragma warning disable 0162
					throw new RBi(604, "Malformed data.");
#pragma warning restore
			}
		}
		/// <summary>
		/// Arrays carry one type header after the count. Each element takes that code and the same
		/// descriptor object and reads only its body; the size check works as in ReadList, with the
		/// header inside the checked span.
		/// </summary>
		private void ReadArray(iTz reader) {
			int category = this.a();
			int size = 0, count = 0;
			elements = new RCi();
			if (category == Rxj.sK) {
				size = (int) reader.p() & 0xff;
				count = (int) reader.p() & 0xff;
				size--;
			} else if (category == Rxj.sZ) {
				size = (int) reader.a();
				count = (int) reader.a();
				size -= 4;
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data.");
#pragma warning restore
			}
			int start = reader.J();
			Rxj prototype = new Rxj();
			prototype.ReadType(reader);
			for (int i = 0; i < count; i++) {
				Rxj element = new Rxj();
				element.L(prototype.w());
				element.q(prototype.K());
				element.ReadBody(reader);
				elements.Add(element);
			}
			if ((reader.J() - start) != size) {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data.");
#pragma warning restore
			}
		}
		/// <summary>
		/// Writes a 0 marker and the descriptor's full encoding when a descriptor exists, then the
		/// code as one byte or, above 0xff, through ST.
		/// </summary>
		private byte[] EncodeType() {
			iTz ba = new iTz();
			if (descriptor != null) {
				ba.Sd(0);
				ba.Sa(descriptor.Ei());
			}
			if (this.typeCode > 0xff) {
				ba.ST(this.typeCode);
			} else {
				ba.Sd(this.typeCode & 0xff);
			}
			return ba.K();
		}
		/// <summary>
		/// Uses the same category ranges as ReadBody, so the layout is chosen the same way in both
		/// directions.
		/// </summary>
		private byte[] EncodeBody() {
			int category = this.a();
			if (category >= Rxj.iuf && category <= Rxj.sT) {
				return EncodePrimitive();
			} else if (category == Rxj.sX || category == Rxj.sU) {
				return EncodeList();
			} else if (category == Rxj.sK || category == Rxj.sZ) {
				return EncodeArray();
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data");
#pragma warning restore
			}
		}
		/// <summary>
		/// Every code in the 0x40 category, booleans included, has no body; fixed-width categories
		/// up to 0x90 return the stored bytes; the binary-layout categories get a 1-byte or 4-byte
		/// length prefix.
		/// </summary>
		private byte[] EncodePrimitive() {
			int category = this.a();
			if (category == Rxj.iuf) {
				return null;
			} else if (category > Rxj.iuf && category <= Rxj.D) {
				return data;
			} else if (category == Rxj.sa || category == Rxj.sT) {
				iTz be = new iTz();
				be.Sa(RHz.IR(data.Length, category == Rxj.sa ? 1 : 4));
				be.Sa(data);
				return be.K();
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data");
#pragma warning restore
			}
		}
		/// <summary>
		/// Each child is fully encoded, type and body, and an empty slot becomes the single null
		/// code. A small list is promoted (code plus 0x10, e.g. 0xc1 to 0xd1) once the children
		/// take 255 bytes or more, or number over 255, since the small header holds size and count
		/// in one byte each.
		/// </summary>
		private byte[] EncodeList() {
			if (this.T()) {
				iTz ba = new iTz();
				iTz be = new iTz();
				for (int i = 0; i < L(); i++) {
					Rxj element = (Rxj) elements.s(i);
					if (element == null) {
						be.Sd(Rxj.iuf);
					} else {
						be.Sa(element.Ei());
					}
				}
				if (a() == Rxj.sX && (be.B() >= 255 || L() > 255)) {
					typeCode += 0x10;
				}
				if (a() == Rxj.sX) {
					ba.Sd(be.B() + 1);
					ba.Sd(L());
					ba.Sa(be.K());
				} else {
					ba.SF(be.B() + 4);
					ba.SF(L());
					ba.Sa(be.K());
				}
				return ba.K();
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data");
#pragma warning restore
			}
		}
		/// <summary>
		/// Writes one type header from the first element, or the null code when empty, then only
		/// each element's body, so all elements are expected to share that code. Elements with no
		/// body, such as booleans, write their own code in its place so their value is still
		/// recorded; promotion follows EncodeList.
		/// </summary>
		private byte[] EncodeArray() {
			if (this.p()) {
				iTz ba = new iTz();
				iTz be = new iTz();
				if (L() == 0) {
					be.Sd(Rxj.iuf);
				} else {
					Rxj element = (Rxj) elements.s(0);
					be.Sa(element.EncodeType());
				}
				for (int i = 0; i < L(); i++) {
					byte[] bytes = ((Rxj) elements.s(i)).EncodeBody();
					if (bytes == null) {
						int ty = ((Rxj) elements.s(i)).w();
						if (ty > 255) {
							bytes = RHz.IR(ty, 2);
						} else {
							bytes = new byte[] { (byte) (ty & 0xff) };
						}
					}
					be.Sa(bytes);
				}
				if (a() == Rxj.sK && (be.B() >= 255 || L() > 255)) {
					typeCode += 0x10;
				}
				if (a() == Rxj.sK) {
					ba.Sd(be.B() + 1);
					ba.Sd(L());
					ba.Sa(be.K());
				} else {
					ba.SF(be.B() + 4);
					ba.SF(L());
					ba.Sa(be.K());
				}
				return ba.K();
			} else {
#pragma warning disable 0162
				throw new RBi(604, "Malformed data");
#pragma warning restore
			}
		}

		private static byte[] ToBytes(long value, int length) {
			return RHz.IR(value, length);
		}

		/// <summary>
		/// Stores the IEEE bytes in big-endian order by reversing them on little-endian hosts; e.g.
		/// 1.0f gives 3F 80 00 00.
		/// </summary>
		private static byte[] FloatToBytes(float value) {
			byte[] intermediate = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian) {
				System.Array.Reverse(intermediate);
			}
			return intermediate;
		}
		private static byte[] DoubleToBytes(double value) {
			byte[] intermediate = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian) {
				System.Array.Reverse(intermediate);
			}
			return intermediate;
		}
		/// <summary>
		/// Needs exactly 4 bytes and reverses the RHz.B result on little-endian hosts to undo the
		/// big-endian order before BitConverter reads it.
		/// </summary>
		private static float BytesToFloat(byte[] bytes) {
			if (bytes == null || bytes.Length != 0x4) {
#pragma warning disable 0162
				throw new RBi(202, "The byte array cannot be converted to float.");
#pragma warning restore
			}
			byte[] intermediate = RHz.B(bytes);
			if (BitConverter.IsLittleEndian) {
				System.Array.Reverse(intermediate);
			}
			return BitConverter.ToSingle(intermediate, 0);
		}
		/// <summary>
		/// Same as BytesToFloat, for 8 bytes.
		/// </summary>
		private static double BytesToDouble(byte[] bytes) {
			if (bytes == null || bytes.Length != 0x8) {
#pragma warning disable 0162
				throw new RBi(202, "The byte array cannot be converted to float.");
#pragma warning restore
			}
			byte[] intermediate = RHz.B(bytes);
			if (BitConverter.IsLittleEndian) {
				System.Array.Reverse(intermediate);
			}
			return BitConverter.ToDouble(intermediate, 0);
		}
		/// <summary>
		/// Encoding.UTF32 is little-endian, so 'A' becomes 41 00 00 00, the 4 bytes the sf code's
		/// category holds.
		/// </summary>
		private static byte[] CharToBytes(char value) {
			try {
				return Encoding.UTF32.GetBytes(new char[] {value});
			} catch (Exception e) {
#pragma warning disable 0162
				throw new RBi(e);
#pragma warning restore
			}
		}
		/// <summary>
		/// Takes the first decoded char; any exception from the encoder is wrapped in RBi.
		/// </summary>
		private static char BytesToChar(byte[] value) {
			try {
				char[] ar = Encoding.UTF32.GetChars(value);
				return ar[0];
			} catch (Exception e) {
#pragma warning disable 0162
				throw new RBi(e);
#pragma warning restore
			}
		}

		/// <summary>
		/// Deep copy built with nu; only the data byte arrays are shared with the source.
		/// </summary>
		public Rxj ya() {
			Rxj rv = new Rxj();
			rv.nu(this);
			return rv;
		}
	}	// End of class
} // End of namespace
