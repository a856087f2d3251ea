/*
 * Translates between W3C XML Signature and XML Encryption algorithm URIs, short algorithm names
 * and small integer codes, in both directions. Each lookup tests the input against the constants
 * in turn with jM and passes the paired value to the result buffer on the first match. Some
 * lookups fall back to the input or to a default, and others leave the result untouched. String
 * helpers share one private scratch buffer, and each call reloads it from its first argument.
 * Logging and progress calls go to an optional Rkx owner set through q(Rkx), and while no owner is
 * set those calls do nothing or return 0.
 */
using System;
namespace talvoria
{
	internal class Rmz : iNz
	{
		protected internal const int idu = 600;
		protected internal const int i = 601;
		protected internal const int idv = 602;
		protected internal const int G = 603;
		protected internal const int idw = 604;
		protected internal const int m = 605;
		protected internal const int k = 606;
		protected internal const int V = 607;
		protected internal const int x = 608;
		protected internal const int idx = 609;
		protected internal const int N = 610;
		protected internal const int idy = 611;
		protected internal const int P = 612;
		protected internal const int O = 613;
		protected internal const int idz = 614;
		protected internal const int iea = 0;
		protected internal const int ieb = 1;
		protected internal const int l = 2;
		protected internal const int A = 0;
		protected internal const int Q = 1;
		protected internal const int j = 2;
		protected internal const int iec = 3;
		protected internal const int H = 4;
		protected internal const int ied = 5;
		protected internal const int C = 0;
		protected internal const int ieg = 1;
		protected internal const int @is = 2;
		protected internal const int ii = 3;
		protected internal const int iR = 4;
		protected internal const int iG = 5;
		protected internal const int iT = 6;
		protected internal const int im = 7;
		/// <summary>
		/// These are the W3C namespace and algorithm identifier URIs. The URI-to-name methods below
		/// match incoming text against them, and the name-to-URI methods produce them.
		/// </summary>
		protected internal const string E = "http://www.w3.org/2000/09/xmldsig#";
		protected internal const string ieh = "http://www.w3.org/2001/04/xmlenc#";
		protected internal const string ien = "http://www.w3.org/2009/xmlenc11#";
		protected internal const string b = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
		protected internal const string ieo = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
		protected internal const string iep = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
		protected internal const string ieq = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha224";
		protected internal const string S = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		protected internal const string W = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		protected internal const string ier = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
		protected internal const string iet = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
		protected internal const string ieu = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
		protected internal const string iev = "http://www.w3.org/2000/09/xmldsig#base64";
		protected internal const string u = "http://www.w3.org/2001/10/xml-exc-c14n#";
		protected internal const string iey = "http://www.w3.org/2001/10/xml-exc-c14n#WithComments";
		protected internal const string ifa = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		protected internal const string ifb = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
		protected internal const string ifc = "http://www.w3.org/2006/12/xml-c14n11";
		protected internal const string r = "http://www.w3.org/2006/12/xml-c14n11#WithComments";
		protected internal const string X = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
		protected internal const string ifd = "http://www.w3.org/2009/xmlenc11#mgf1sha224";
		protected internal const string ifg = "http://www.w3.org/2009/xmlenc11#mgf1sha256";
		protected internal const string F = "http://www.w3.org/2009/xmlenc11#mgf1sha384";
		protected internal const string d = "http://www.w3.org/2009/xmlenc11#mgf1sha512";
		public const string ifh = "http://www.w3.org/2001/04/xmlenc#sha512";
		public const string Z = "http://www.w3.org/2001/04/xmldsig-more#sha384";
		public const string TE = "http://www.w3.org/2001/04/xmlenc#sha256";
		public const string TT = "http://www.w3.org/2001/04/xmldsig-more#sha224";
		public const string Tc = "http://www.w3.org/2000/09/xmldsig#sha1";
		public const string Tb = "http://www.w3.org/2001/04/xmldsig-more#md5";
		/// <summary>
		/// These are the short names that the URI lookups write out and the reverse lookups accept.
		/// </summary>
		protected internal const string TN = "RSA-SHA1";
		protected internal const string Tj = "RSA-SHA256";
		protected internal const string TY = "DSA-SHA1";
		protected internal const string TS = "HMAC-SHA1";
		protected internal const string TW = "C14N";
		protected internal const string Tm = "C14N_COMMENTS";
		protected internal const string TG = "C14N11";
		protected internal const string Ti = "C14N11_COMMENTS";
		protected internal const string To = "EXC_C14N";
		protected internal const string Tu = "EXC_C14N_COMMENTS";
		protected internal const string TH = "ENVELOPED";
		protected internal const string TL = "BASE64";
		public const string TQ = "SHA1";
		public const string Tk = "SHA224";
		public const string Tr = "SHA384";
		public const string TX = "SHA256";
		public const string Tv = "SHA512";
		public const string Ta = "MD5";
		/// <summary>
		/// TF holds the same text as TQ, and D writes that same "SHA1" literal directly.
		/// </summary>
		public const string TF = "SHA1";
		/// <summary>
		/// The values 0 to 5 line up with the codes U returns and o accepts.
		/// </summary>
		public const int ik = 0;
		public const int iV = 1;
		public const int ix = 2;
		public const int @if = 3;
		public const int iN = 4;
		public const int iw = 5;
		public const string Td = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
		public const string Tp = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
		public const string TZ = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
		public const string cE = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
		public const string cT = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
		public const string cc = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
		public const string cb = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
		public const string cN = "http://www.w3.org/2001/04/xmlenc#des-cbc";
		public const string cj = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
		public const string cY = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
		public const string cS = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
		public const string cW = "3DES";
		public const string cm = "AES128";
		public const string cG = "AES192";
		public const string ci = "AES256";
		public const string co = "DES";
		public const string cu = "AES128GCM";
		public const string cH = "AES192GCM";
		public const string cL = "AES256GCM";
		/// <summary>
		/// The values 0 and 1 line up with the codes p returns and z accepts.
		/// </summary>
		public const int iP = 0;
		public const int iO = 1;
		public const string cQ = "http://www.w3.org/2001/04/xmlenc#Element";
		public const string ck = "http://www.w3.org/2001/04/xmlenc#Content";
		public const string cr = ",";
		public const int ie = 0;
		public const int iU = 1;
		public const int iD = 0;
		public const int il = 1;
		public const int iA = 2;
		public const int iQ = 3;
		public const int ij = 0;
		public const int iY = 1;
		public const int iH = 2;
		public const int iB = 0;
		public const int iC = 100;
		public const int iz = 5;
		public const int Rs = 45;
		public const int Ri = 50;
		public const int RR = 70;
		public const int RG = 75;
		public const int RT = 95;
		public const int Rm = 0;
		public const int Rk = 100;
		public const int RV = 40;
		public const int Rx = 80;
		public const int Rf = 5;
		public const int RN = 45;
		public const int Rw = 50;
		public const int RP = 95;
		public const int RO = 10;
		public const int Re = 30;
		public const int RU = 35;
		public const int RD = 65;
		public const int Rl = 70;
		public const int RA = 90;
		public const int RQ = 5;
		public const int Rj = 70;
		public const int RY = 75;
		public const int RH = 95;
		public const int RB = 5;
		public const int RC = 20;
		public const int Rz = 25;
		public const int Gs = 40;
		public const int Gi = 45;
		public const int GR = 55;
		public const int GG = 60;
		public const int GT = 95;
		/// <summary>
		/// This is the optional owner that receives log and progress calls. It is null after either
		/// constructor until q(Rkx) sets it, so every forwarding method checks it first.
		/// </summary>
		protected internal Rkx ifq;
		/// <summary>
		/// This working buffer is shared by jt, jx, B, o, jC, ju, a and J. Each of them overwrites
		/// it on entry, so no helper keeps state between calls.
		/// </summary>
		private RBx scratch = new RBx();
		protected internal RBx ifo = new RBx();
		protected internal RBx ifp = new RBx();
		/// <summary>
		/// Passes a null parent and a fresh object as context to the base class.
		/// </summary>
		public Rmz() : base(null, new object())
		{
			ifq = null;
		}
		public Rmz(object parent, object context) : base(parent, context)
		{
			ifq = null;
		}
		/// <summary>
		/// Maps a transform or canonicalization URI to its short name. If nothing matches, the URI
		/// itself is passed to result. For example, u yields "EXC_C14N", and an unknown "urn:x"
		/// yields "urn:x".
		/// </summary>
		public void M(string uri, RBx result)
		{
			if (jM(uri, ""))
			{
				result.q(Rmz.TH);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(TL);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(TW);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Rmz.Tm);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Rmz.TG);
				return;
			}
			if (jM(uri, r))
			{
				result.q(Rmz.Ti);
				return;
			}
			if (jM(uri, u))
			{
				result.q(To);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Tu);
				return;
			}
			result.q(uri);
		}
		/// <summary>
		/// Maps a digest URI to a hash name, so TE yields "SHA256". When no branch matches,
		/// result.q is never called and the buffer keeps whatever the caller had in it.
		/// </summary>
		public void D(string uri, RBx result)
		{
			if (jM(uri, Tc))
			{
				result.q("SHA1");
				return;
			}
			if (jM(uri, Rmz.TT))
			{
				result.q(Rmz.Tk);
				return;
			}
			if (jM(uri, TE))
			{
				result.q(TX);
				return;
			}
			if (jM(uri, Z))
			{
				result.q(Tr);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Tv);
				return;
			}
		}
		/// <summary>
		/// Maps an MGF1 mask-generation URI to its hash name, so F yields "SHA384" and d yields
		/// "SHA512". An unmatched URI leaves result untouched.
		/// </summary>
		public void L(string uri, RBx result)
		{
			if (jM(uri, X))
			{
				result.q("SHA1");
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Rmz.Tk);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(TX);
				return;
			}
			if (jM(uri, F))
			{
				result.q(Tr);
				return;
			}
			if (jM(uri, d))
			{
				result.q(Tv);
				return;
			}
		}
		/// <summary>
		/// Does the canonicalization-only part of M's lookup. It has no pass-through, so an
		/// unmatched URI leaves result as it was.
		/// </summary>
		public void e(string uri, RBx result)
		{
			if (jM(uri, ""))
			{
				result.q(TW);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Rmz.Tm);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Rmz.TG);
				return;
			}
			if (jM(uri, r))
			{
				result.q(Rmz.Ti);
				return;
			}
			if (jM(uri, u))
			{
				result.q(To);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Tu);
				return;
			}
		}
		/// <summary>
		/// Maps a signature-method URI to a short name, so W yields "RSA-SHA1" and S yields
		/// "RSA-SHA256". An unmatched URI leaves result untouched.
		/// </summary>
		public void B(string uri, RBx result)
		{
			if (jM(uri, W))
			{
				result.q(Rmz.TN);
				return;
			}
			if (jM(uri, S))
			{
				result.q(Rmz.Tj);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(Rmz.TY);
				return;
			}
			if (jM(uri, ""))
			{
				result.q(TS);
				return;
			}
		}
		/// <summary>
		/// Reverses M, turning a short transform name back into its URI. For example, "EXC_C14N"
		/// yields u, and any unmatched name is passed through unchanged.
		/// </summary>
		public void v(string name, RBx result)
		{
			if (jM(name, Rmz.TH))
			{
				result.q("http://www.w3.org/2000/09/xmldsig#enveloped-signature");
				return;
			}
			if (jM(name, TL))
			{
				result.q("");
				return;
			}
			if (jM(name, TW))
			{
				result.q("");
				return;
			}
			if (jM(name, Rmz.Tm))
			{
				result.q("");
				return;
			}
			if (jM(name, Rmz.TG))
			{
				result.q("");
				return;
			}
			if (jM(name, Rmz.Ti))
			{
				result.q(r);
				return;
			}
			if (jM(name, To))
			{
				result.q(u);
				return;
			}
			if (jM(name, Tu))
			{
				result.q("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
				return;
			}
			result.q(name);
		}
		/// <summary>
		/// Maps a hash name to its digest-method URI, so "SHA384" yields Z and "MD5" yields Tb. An
		/// unmatched name writes nothing.
		/// </summary>
		public void R(string name, RBx result)
		{
			if (jM(name, ""))
			{
				result.q(Tc);
				return;
			}
			if (jM(name, Rmz.Tk))
			{
				result.q(Rmz.TT);
				return;
			}
			if (jM(name, TX))
			{
				result.q(TE);
				return;
			}
			if (jM(name, Tr))
			{
				result.q(Z);
				return;
			}
			if (jM(name, Tv))
			{
				result.q("http://www.w3.org/2001/04/xmlenc#sha512");
				return;
			}
			if (jM(name, Ta))
			{
				result.q(Tb);
				return;
			}
		}
		/// <summary>
		/// Maps a hash name to the matching RSA signature-method URI, so "SHA256" yields S and
		/// "MD5" yields b. An unmatched name writes nothing.
		/// </summary>
		public void n(string name, RBx result)
		{
			if (jM(name, ""))
			{
				result.q(W);
				return;
			}
			if (jM(name, Rmz.Tk))
			{
				result.q("");
				return;
			}
			if (jM(name, TX))
			{
				result.q(S);
				return;
			}
			if (jM(name, Tr))
			{
				result.q("");
				return;
			}
			if (jM(name, Tv))
			{
				result.q("");
				return;
			}
			if (jM(name, Ta))
			{
				result.q(b);
				return;
			}
		}
		/// <summary>
		/// Reverses e, turning a canonicalization name into its URI. It has no pass-through for
		/// unmatched names.
		/// </summary>
		public void K(string name, RBx result)
		{
			if (jM(name, TW))
			{
				result.q("");
				return;
			}
			if (jM(name, Rmz.Tm))
			{
				result.q("");
				return;
			}
			if (jM(name, Rmz.TG))
			{
				result.q("");
				return;
			}
			if (jM(name, Rmz.Ti))
			{
				result.q(r);
				return;
			}
			if (jM(name, To))
			{
				result.q(u);
				return;
			}
			if (jM(name, Tu))
			{
				result.q("http://www.w3.org/2001/10/xml-exc-c14n#WithComments");
				return;
			}
		}
		/// <summary>
		/// Reverses B, so "RSA-SHA1" yields W and "RSA-SHA256" yields S. An unmatched name writes
		/// nothing.
		/// </summary>
		public void I(string name, RBx result)
		{
			if (jM(name, Rmz.TN))
			{
				result.q(W);
				return;
			}
			if (jM(name, Rmz.Tj))
			{
				result.q(S);
				return;
			}
			if (jM(name, Rmz.TY))
			{
				result.q("");
				return;
			}
			if (jM(name, TS))
			{
				result.q("");
				return;
			}
		}
		/// <summary>
		/// Turns a canonicalization name into a code from 0 to 5, in the order TW, Tm, TG, Ti, To,
		/// Tu. Unknown names also return 0, so they are treated the same as TW. For example,
		/// U("EXC_C14N") returns 4.
		/// </summary>
		public int U(string name)
		{
			if (jM(name, TW))
			{
				return 0;
			}
			if (jM(name, Rmz.Tm))
			{
				return 1;
			}
			if (jM(name, Rmz.TG))
			{
				return 2;
			}
			if (jM(name, Rmz.Ti))
			{
				return 3;
			}
			if (jM(name, To))
			{
				return 4;
			}
			if (jM(name, Tu))
			{
				return 5;
			}
			return 0;
		}
		/// <summary>
		/// Reverses U, so o(4) writes "EXC_C14N". Any code outside 0 to 5 falls back to TW, which
		/// means o(U(name)) yields TW for unknown names.
		/// </summary>
		public void o(int mode, RBx result)
		{
			if (mode == 0)
			{
				result.q(TW);
				return;
			}
			if (mode == 1)
			{
				result.q(Rmz.Tm);
				return;
			}
			if (mode == 2)
			{
				result.q(Rmz.TG);
				return;
			}
			if (mode == 3)
			{
				result.q(Rmz.Ti);
				return;
			}
			if (mode == 4)
			{
				result.q(To);
				return;
			}
			if (mode == 5)
			{
				result.q(Tu);
				return;
			}
			result.q(TW);
		}
		/// <summary>
		/// Picks the MGF1 URI for a hash name. "SHA384" yields F and "SHA512" yields d, and every
		/// name that reaches the end, "SHA1" included, gets X.
		/// </summary>
		public static void f(string hashName, RBx result)
		{
			if (jM(hashName, Rmz.Tk))
			{
				result.q("");
				return;
			}
			if (jM(hashName, TX))
			{
				result.q("");
				return;
			}
			if (jM(hashName, Tr))
			{
				result.q(F);
				return;
			}
			if (jM(hashName, Tv))
			{
				result.q(d);
				return;
			}
			result.q(X);
		}
		/// <summary>
		/// Turns a block-cipher URI into a cipher name, so TZ returns "AES128GCM". Any URI that is
		/// not listed, including the key-transport URIs, returns "3DES".
		/// </summary>
		public string T(string uri)
		{
			if (jM(uri, cb))
			{
				return cW;
			}
			if (jM(uri, Tp))
			{
				return cm;
			}
			if (jM(uri, cc))
			{
				return cG;
			}
			if (jM(uri, Td))
			{
				return ci;
			}
			if (jM(uri, cN))
			{
				return co;
			}
			if (jM(uri, TZ))
			{
				return cu;
			}
			if (jM(uri, cE))
			{
				return cH;
			}
			if (jM(uri, cT))
			{
				return cL;
			}
			return cW;
		}
		/// <summary>
		/// Reverses T for the eight cipher names. An unmatched name leaves result untouched rather
		/// than defaulting.
		/// </summary>
		public void w(string name, RBx result)
		{
			if (jM(name, cW))
			{
				result.q(cb);
				return;
			}
			if (jM(name, cm))
			{
				result.q(Tp);
				return;
			}
			if (jM(name, cG))
			{
				result.q(cc);
				return;
			}
			if (jM(name, ci))
			{
				result.q(Td);
				return;
			}
			if (jM(name, cu))
			{
				result.q(TZ);
				return;
			}
			if (jM(name, cH))
			{
				result.q(cE);
				return;
			}
			if (jM(name, cL))
			{
				result.q(cT);
				return;
			}
			if (jM(name, co))
			{
				result.q(cN);
			}
		}
		/// <summary>
		/// Returns 1 only for the Content type URI ck. The Element URI cQ and anything unrecognized
		/// both return 0.
		/// </summary>
		public int p(string uri)
		{
			if (jM(uri, cQ))
			{
				return 0;
			}
			if (jM(uri, ck))
			{
				return 1;
			}
			return 0;
		}
		/// <summary>
		/// Reverses p. Codes other than 0 and 1 leave result untouched.
		/// </summary>
		public void z(int type, RBx result)
		{
			if (type == 0)
			{
				result.q(cQ);
				return;
			}
			if (type == 1)
			{
				result.q(ck);
			}
		}
		/// <summary>
		/// Turns a hash name into an integer code. Tr is tested before TX, so "SHA384" returns 3
		/// and "SHA256" returns 2. "MD5" returns 7, and unknown names return 0.
		/// </summary>
		public int v(string hashName)
		{
			if (jM(hashName, ""))
			{
				return 0;
			}
			if (jM(hashName, Rmz.Tk))
			{
				return 1;
			}
			if (jM(hashName, Tr))
			{
				return 3;
			}
			if (jM(hashName, TX))
			{
				return 2;
			}
			if (jM(hashName, Tv))
			{
				return 4;
			}
			if (jM(hashName, Ta))
			{
				return 7;
			}
			return 0;
		}
		/// <summary>
		/// Splits a qualified name at ":". Both buffers start as the full name. A colon after the
		/// first character leaves the text after it in localName and the text before it in prefix.
		/// A leading colon drops the first character from localName and resets prefix. No colon
		/// resets prefix and leaves the whole name as localName. For example, "ds:Signature" gives
		/// prefix "ds" and local name "Signature".
		/// </summary>
		public void K(string qualifiedName, RBx prefix, RBx localName)
		{
			localName.q(qualifiedName);
			prefix.q(qualifiedName);
			int colon = localName.Ac(":");
			if (colon > 0)
			{
				localName.R(colon + 1);
				prefix.p(0, colon);
				return;
			}
			if (colon == 0)
			{
				localName.R(1);
				prefix.w();
				return;
			}
			prefix.w();
		}
		/// <summary>
		/// Resets items, then splits text on any of the separator characters through the RBD
		/// tokenizer. Each token goes through token.s() and is added only if its length is above
		/// zero, so empty pieces are dropped.
		/// </summary>
		public void s(string text, string separators, RBP items)
		{
			RBx token = new RBx();
			RBD tokenizer = new RBD();
			items.e();
			tokenizer.D(text, separators);
			while (tokenizer.n())
			{
				token.q(tokenizer.J());
				token.s();
				if (token.n() > 0)
				{
					items.p(token.f());
				}
			}
		}
		/// <summary>
		/// Differs from s in two ways: it calls L(false) on the tokenizer, and it adds every token,
		/// including zero-length ones.
		/// </summary>
		public void e(string text, string separators, RBP items)
		{
			RBx token = new RBx();
			RBD tokenizer = new RBD();
			items.e();
			tokenizer.D(text, separators);
			tokenizer.L(false);
			while (tokenizer.n())
			{
				token.q(tokenizer.J());
				token.s();
				items.p(token.f());
			}
		}
		/// <summary>
		/// Joins the items with the separator placed only between neighbours, so ["a","b"] with ","
		/// gives "a,b". An empty list leaves result just as w() set it.
		/// </summary>
		public void T(RBP items, string separator, RBx result)
		{
			result.w();
			for (int index = 0; index < items.s(); index++)
			{
				if (index > 0)
				{
					result.f(separator);
				}
				result.f(items.L(index));
			}
		}
		/// <summary>
		/// Builds a fresh buffer on every call instead of using scratch. That lets this static
		/// method run without an instance and keeps it from disturbing the shared buffer.
		/// </summary>
		public static bool jM(string value, string other)
		{
			RBx buffer = new RBx();
			buffer.q(value);
			return buffer.M(other);
		}
		public bool jj(string value, string other)
		{
			RBx buffer = new RBx();
			buffer.q(value);
			return buffer.v(other);
		}
		/// <summary>
		/// Unlike jM and jj, this runs on the shared scratch buffer.
		/// </summary>
		public bool jt(string value, string other)
		{
			scratch.q(value);
			return scratch.Af(other);
		}
		/// <summary>
		/// Replaces the "{0}" placeholder in the format with arg0 through Jl. For example, jx("Bad
		/// {0}", "x") gives "Bad x".
		/// </summary>
		public string jx(string format, string arg0)
		{
			scratch.q(format);
			scratch.Jl("{0}", arg0);
			return scratch.f();
		}
		public string B(string format, string arg0, string arg1)
		{
			scratch.q(format);
			scratch.Jl("{0}", arg0);
			scratch.Jl("{1}", arg1);
			return scratch.f();
		}
		/// <summary>
		/// Renders the int through a separate RBx before inserting it as "{2}". The separate buffer
		/// keeps the number from disturbing scratch, which holds the format at that point.
		/// </summary>
		public string o(string format, string arg0, string arg1, int arg2)
		{
			RBx number = new RBx();
			number.o(arg2);
			scratch.q(format);
			scratch.Jl("{0}", arg0);
			scratch.Jl("{1}", arg1);
			scratch.Jl("{2}", number.f());
			return scratch.f();
		}
		public string B(string format, string arg0, string arg1, string arg2)
		{
			scratch.q(format);
			scratch.Jl("{0}", arg0);
			scratch.Jl("{1}", arg1);
			scratch.Jl("{2}", arg2);
			return scratch.f();
		}
		public string jC(string text, string suffix)
		{
			scratch.q(text);
			scratch.f(suffix);
			return scratch.f();
		}
		/// <summary>
		/// When start is at or past the end of text, the result comes from the reset buffer instead
		/// of calling R(start).
		/// </summary>
		public string ju(string text, int start)
		{
			scratch.q(text);
			if (start >= scratch.n())
			{
				scratch.w();
				return scratch.f();
			}
			scratch.R(start);
			return scratch.f();
		}
		public string a(string text, int start, int length)
		{
			scratch.q(text);
			scratch.p(start, length);
			return scratch.f();
		}
		/// <summary>
		/// Renders the int in a local buffer first, because jx reloads scratch with the format.
		/// </summary>
		public string jD(string format, int arg0)
		{
			RBx number = new RBx();
			number.o(arg0);
			return this.jx(format, number.f());
		}
		/// <summary>
		/// Looks for search inside text from position start and returns the value that scratch.R
		/// gives back.
		/// </summary>
		public int J(string text, string search, int start)
		{
			scratch.q(text);
			return scratch.R(search, start);
		}
		/// <summary>
		/// Returns true for either RSA-OAEP key-transport URI, cj from the 2001 namespace or cY
		/// from the 2009 namespace.
		/// </summary>
		public static bool s(string algorithm)
		{
			return jM(algorithm, cj) || jM(algorithm, cY);
		}
		public Rkx q()
		{
			return ifq;
		}
		public void q(Rkx owner)
		{
			ifq = owner;
		}
		/// <summary>
		/// Drops the message when no owner is set. Y, h and mU call this with levels 1, 2 and 3.
		/// </summary>
		public void jL(string message, int level)
		{
			if (ifq != null)
			{
				ifq.VO(message, level);
			}
		}
		public void Y(string message)
		{
			jL(message, 1);
		}
		public void h(string message)
		{
			jL(message, 2);
		}
		public void mU(string message)
		{
			jL(message, 3);
		}
		public void mT(int value)
		{
			if (ifq != null)
			{
				ifq.uk(value);
			}
		}
		public void mp(int value)
		{
			if (ifq != null)
			{
				ifq.uP(value);
			}
		}
		/// <summary>
		/// Returns the owner's Ed value, or 0 without an owner. c does the same with ES.
		/// </summary>
		public int B()
		{
			if (ifq != null)
			{
				return ifq.Ed();
			}
			return 0;
		}
		public int c()
		{
			if (ifq != null)
			{
				return ifq.ES();
			}
			return 0;
		}
		public void D(int start, int end, bool[] cancel)
		{
			if (ifq != null)
			{
				ifq.QF(start, end, cancel);
			}
		}
		/// <summary>
		/// Passes the owner's current EP, Ed and ES, plus the given start and end, to Fx. It also
		/// passes a fresh flag array whose first entry is false.
		/// </summary>
		public void je(int start, int end)
		{
			if (ifq != null)
			{
				bool[] cancel = new bool[2];
				cancel[0] = false;
				ifq.Fx(ifq.EP(), ifq.Ed(), ifq.ES(), start, end, cancel);
			}
		}
		/// <summary>
		/// Works like je, but the caller supplies the outer pair that je takes from Ed and ES.
		/// </summary>
		public void p(int outerStart, int outerEnd, int start, int end)
		{
			if (ifq != null)
			{
				bool[] cancel = new bool[2];
				cancel[0] = false;
				ifq.Fx(ifq.EP(), outerStart, outerEnd, start, end, cancel);
			}
		}
		/// <summary>
		/// First moves the owner's EP forward by increment. It then reports the new EP against
		/// total, so each call accumulates on the owner rather than here.
		/// </summary>
		public void jy(long increment, int total)
		{
			if (ifq != null)
			{
				bool[] cancel = new bool[2];
				cancel[0] = false;
				ifq.uQ(ifq.EP() + increment);
				ifq.Qt(ifq.EP(), total, cancel);
			}
		}
		/// <summary>
		/// Writes to result only when node.Bo(path) is true. In that case Bj(path) runs first and
		/// the attribute value is read after it, so a failed Bo leaves result unchanged. I, f, n
		/// and R follow the same guard-then-read pattern.
		/// </summary>
		public void q(iNz node, string path, string attribute, RBx result)
		{
			if (node.Bo(path))
			{
				node.Bj(path);
				result.q(node.h(attribute, true));
			}
		}
		public void I(iNz node, string path, RBx result)
		{
			if (node.Bo(path))
			{
				node.Bj(path);
				result.q(node.FY());
			}
		}
		public void f(iNz node, string path, RBx result)
		{
			if (node.Bo(path))
			{
				node.Bj(path);
				result.q(node.bo());
			}
		}
		/// <summary>
		/// Calls a() when buffer.w() already equals value, and otherwise calls K(value).
		/// </summary>
		public void jB(RBf buffer, int value)
		{
			if (buffer.w() == value)
			{
				buffer.a();
				return;
			}
			buffer.K(value);
		}
		/// <summary>
		/// Returns true if any of the three arrays on the item is non-empty.
		/// </summary>
		public bool mv(iTs item)
		{
			return item.xC().Length > 0 || item.xx().Length != 0 || item.qq().Length > 0;
		}
		/// <summary>
		/// Makes a file object through RBz.c with "ipw" and "tmp" and reads its path. It calls q on
		/// the object before handing the path back through result.
		/// </summary>
		public void ms(RBx result)
		{
			RBz tempFile = RBz.c("ipw", "tmp");
			string path = tempFile.bg();
			tempFile.q();
			result.q(path);
		}
		/// <summary>
		/// A null or empty path returns at once. Any exception from building the RBz or calling q
		/// is swallowed, so callers never see a failure.
		/// </summary>
		public void mq(string path)
		{
			if (path == null || path.Length == 0)
			{
				return;
			}
			try
			{
				new RBz(path).q();
			}
			catch (System.Exception)
			{
			}
		}
		public void n(iNz node, string path, RBf result)
		{
			if (node.Bo(path))
			{
				node.Bj(path);
				result.c(node.FY());
			}
		}
		public void R(iNz node, string path, RBf result)
		{
			if (node.Bo(path))
			{
				node.Bj(path);
				result.c(node.bo());
			}
		}
	}
}
