/*
 * Builds and parses business messages in one of two layouts chosen by rnifVersion. Under version 0
 * the preamble, service header and content go into one multipart that is stored in a
 * length-prefixed binary object, with an optional trailing signature block. Under version 1 a
 * nested multipart/related message is built: preamble, delivery header, service header, content
 * and attachments, passed through the smime helper when encryption is chosen or a certificate is
 * set. Most public members read or write fields of the three header documents, and some write one
 * value to two documents. Outgoing use calls Ts and then reads hZ and Th; incoming use loads bytes
 * with Qn and headers with QR, then calls Hy and Td in that order. Tp resets all state between
 * messages.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed class izB : iGH
	{
		/// <summary>
		/// Signature bytes taken from smime after signing, verification or the version 0 signature
		/// check; JB maps null to RHH.kzw.
		/// </summary>
		private byte[] signatureData = RHH.kzw;

		/// <summary>
		/// Must stay in 0..2, as checked by R. The constructor runs Tp, which first calls R(0), so
		/// the value seen after construction is 0.
		/// </summary>
		private int encryptionType = 2;

		/// <summary>
		/// Service content XML set by n and read by J; builds convert it to bytes with RHz.Hr, and
		/// parsing overwrites it from the content part.
		/// </summary>
		private string contentXml = "";

		private izl preambleDocument = null;

		private iBV deliveryDocument = null;

		private RsR serviceDocument = null;

		private ROG smime = null;

		private ixO httpMime = null;

		private izC responseMime = null;

		/// <summary>
		/// The multipart currently being read by ParseRnif20Message: responseMime at first, then
		/// the multipart built from decrypted data.
		/// </summary>
		private izC currentMime = null;

		/// <summary>
		/// Base and sub directory for incoming attachments. Hz and HF add a trailing separator, and
		/// ParseRnif20Message joins them with Path.Combine.
		/// </summary>
		private string attachmentBaseDirectory = "";

		private string attachmentSubDirectory = "";

		/// <summary>
		/// When true, generated content IDs and the Content-ID values written on attachments are
		/// wrapped in angle brackets.
		/// </summary>
		private bool useAngleBrackets = false;

		/// <summary>
		/// Only 0 and 1 are accepted; every read goes through GetRnifVersion, which checks the
		/// value first.
		/// </summary>
		private int rnifVersion = 1;

		private bool requireEncryption = false;

		private bool requireSignature = false;

		/// <summary>
		/// The version 0 binary object: written by BuildRnif11Object, read by ParseRnif11Object,
		/// and exchanged through hZ and Qn.
		/// </summary>
		private byte[] rnifObject = RHH.kzw;

		/// <summary>
		/// Set and read through QZ under the key "PrependMessageWithCRLF", and passed to
		/// httpMime.Pv before the version 1 HTTP body is assembled.
		/// </summary>
		private bool prependCrlf = false;

		/// <summary>
		/// When false, an inner multipart/signed part is accepted only if the outer header string
		/// also contains "multipart/signed".
		/// </summary>
		private bool lenientSignedContentType = true;

		/// <summary>
		/// Service header XML found while parsing, either in a clear part or as the first decrypted
		/// part.
		/// </summary>
		private string serviceHeaderXml = "";

		/// <summary>
		/// Named values for encryptionType and rnifVersion; the methods below compare against the
		/// same numbers as literals.
		/// </summary>
		private const int EncryptionNone = 0;

		private const int EncryptionPayload = 1;

		private const int EncryptionPayloadContainer = 2;

		private const int EncryptionTypeCount = 3;

		private const int RnifVersion11 = 0;

		private const int RnifVersion20 = 1;

		private const int RnifVersionCount = 2;

		private const string PreambleId = "preamble";

		private const string DeliveryHeaderId = "delivery-header";

		private const string ServiceHeaderId = "service-headers";

		private const string ServiceContentId = "service-content";

		private const string ServiceAttachmentId = "service-attachment";

		/// <summary>
		/// Each part header prefix ends with "Content-ID: ", so a generated ID is appended directly
		/// to finish the header.
		/// </summary>
		private const string PreamblePartHeader = "Content-Type: application/XML\r\nContent-Location: RN-Preamble\r\nContent-Description: RosettaNet-Preamble-Header\r\nContent-ID: ";

		private const string ServiceHeaderPartHeader = "Content-Type: application/XML\r\nContent-Location: RN-Service-Header\r\nContent-Description: RosettaNet-Service-Header\r\nContent-ID: ";

		private const string ServiceContentPartHeader = "Content-Type: application/XML; charset=utf-8\r\nContent-Location: RN-Service-Content\r\nContent-Description: RosettaNet-Service-Content\r\nContent-ID: ";

		private const string DeliveryHeaderPartHeader = "Content-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\nContent-Description: RosettaNet-Delivery-Header\r\nContent-ID: ";

		/// <summary>
		/// Ends at "start=", so a quoted content ID must be appended; BuildRnif20Message builds the
		/// same text inline.
		/// </summary>
		private const string PayloadMimeHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/XML\";\r\n\tboundary=\"boundary-IPWRNIF-Payload\";\r\n\tstart=";

		private const string MessageMimeHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n";

		/// <summary>
		/// Ends at "type=", and the quoted "multipart/signed" or "multipart/related" is appended
		/// depending on whether the message is signed.
		/// </summary>
		private const string HttpBodyMimeHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=";

		private const string MessageBoundary = "boundary-IPWRNIF-Msg";

		private const string PayloadBoundary = "boundary-IPWRNIF-Payload";

		private const string HttpBodyBoundary = "boundary-IPWRNIF-HTTP-Body";

		private const string Rnif11PreambleHeader = "Content-Type: Application/XML; RNSubType=\"preamble-header\"\r\nContent-Description: Preamble of business message";

		private const string Rnif11ServiceHeader = "Content-Type: Application/XML; RNSubType=\"service-header\"\r\nContent-Description: Service headr of business message";

		private const string Rnif11ServiceContentHeader = "Content-Type: Application/XML; RNSubType=\"service-content\"\r\nContent-Description: Service content of business message";

		private const string Rnif11MessageHeader = "MIME-Version: 1.0\r\nContent-Type: Multipart/Related;\r\n\tboundary=\"boundary-IPWRNIF-Msg\";\r\n\ttype=\"Application/x-RosettaNet\"\r\nContent-Description: RosettaNet business message";

		private const string BusinessMessageDescription = "Content-Description: This is the RosettaNet Business Message.\r\n";

		private const string SignedBusinessMessageDescription = "Content-Description: This is a Signed RosettaNet Business Message.\r\n";

		private const string PayloadDescription = "Content-Description: This is the payload.\r\n";

		private const string PayloadContainerDescription = "Content-Description: This is the payload container.\r\n";

		/// <summary>
		/// Creates the three header documents and the MIME and smime helpers. smime starts with a
		/// sha-256 hash setting, which Qs can replace.
		/// </summary>
		public izB(object attr) : base(attr)
		{
			serviceDocument = new RsR(attr);
			deliveryDocument = new iBV(attr);
			preambleDocument = new izl(attr);
			smime = new ROG(null, attr);
			smime.eG(true);
			smime.Gp("sha-256");
			httpMime = new ixO(null, attr);
			httpMime.K(true);
			responseMime = new izC(attr);
			responseMime.K(true);
			try
			{
				// Any exception from the reset is discarded, so construction still succeeds.
				Tp();
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// The service document's attachment collection; CheckAttachmentIndex uses its count as the
		/// upper bound.
		/// </summary>
		public RCi B()
		{
			return serviceDocument.dV();
		}

		public string J()
		{
			return contentXml;
		}

		public int h()
		{
			return encryptionType;
		}

		public bool T()
		{
			return useAngleBrackets;
		}

		public void a(bool value)
		{
			useAngleBrackets = value;
		}

		public bool X()
		{
			return preambleDocument.B();
		}

		/// <summary>
		/// Applies the same flag to all three header documents; X reads it back from the preamble
		/// only.
		/// </summary>
		public void I(bool value)
		{
			preambleDocument.B(value);
			serviceDocument.jY(value);
			deliveryDocument.B(value);
		}

		private int GetRnifVersion()
		{
			CheckRnifVersion();
			return rnifVersion;
		}

		/// <summary>
		/// Passes the version to all three documents so they use matching formats. The value is
		/// stored before the check.
		/// </summary>
		public void g(int value)
		{
			rnifVersion = value;
			CheckRnifVersion();
			preambleDocument.q(value);
			serviceDocument.q(value);
			deliveryDocument.q(value);
		}

		public bool q()
		{
			return requireEncryption;
		}

		public void s(bool value)
		{
			requireEncryption = value;
		}

		public bool s()
		{
			return requireSignature;
		}

		public void X(bool value)
		{
			requireSignature = value;
		}

		public string v()
		{
			return smime.bI();
		}

		/// <summary>
		/// Returns the first certificate in smime's list, or null when the list is empty. Qa keeps
		/// at most one entry in the list.
		/// </summary>
		public iTs f()
		{
			if (smime.bx().T() == 0)
			{
				return null;
			}

			return (iTs)smime.bx().v(0);
		}

		public iTs p()
		{
			return smime.v();
		}

		public iTs o()
		{
			return smime.o();
		}

		public string R()
		{
			return smime.bR();
		}

		public bool a()
		{
			return smime.bo();
		}

		public void D(bool value)
		{
			smime.eh(value);
		}

		public byte[] JB()
		{
			if (signatureData == null)
			{
				return RHH.kzw;
			}

			return signatureData;
		}

		public string JJ()
		{
			return ((izH)preambleDocument).B();
		}

		public string Jh()
		{
			return preambleDocument.o();
		}

		public string JT()
		{
			return preambleDocument.R();
		}

		public string Jl()
		{
			return ((izH)deliveryDocument).B();
		}

		/// <summary>
		/// This field comes from the delivery header under version 1 and from the preamble under
		/// version 0; JN, Jm, JE and hv also pick their source by version.
		/// </summary>
		public string Ji()
		{
			if (GetRnifVersion() == 1)
			{
				return deliveryDocument.J();
			}
			else if (GetRnifVersion() == 0)
			{
				return preambleDocument.v();
			}
			else
			{
				return "";
			}

		}

		public string JX()
		{
			return deliveryDocument.w();
		}

		public string JN()
		{
			if (GetRnifVersion() == 1)
			{
				return deliveryDocument.L();
			}
			else if (GetRnifVersion() == 0)
			{
				return serviceDocument.yc();
			}
			else
			{
				return "";
			}

		}

		public string JK()
		{
			return serviceDocument.yo();
		}

		public string JC()
		{
			return serviceDocument.yR();
		}

		public string Jq()
		{
			return serviceDocument.yM();
		}

		public string Js()
		{
			return serviceDocument.yp();
		}

		public string Jd()
		{
			return serviceDocument.yK();
		}

		public string Jv()
		{
			return serviceDocument.yX();
		}

		public string Jf()
		{
			return deliveryDocument.h();
		}

		public string Jp()
		{
			return deliveryDocument.R();
		}

		public string Jm()
		{
			if (GetRnifVersion() == 1)
			{
				return deliveryDocument.K();
			}
			else if (GetRnifVersion() == 0)
			{
				return serviceDocument.dZ();
			}
			else
			{
				return "";
			}

		}

		public string Jo()
		{
			return serviceDocument.yf();
		}

		public string JR()
		{
			return deliveryDocument.n();
		}

		public string JE()
		{
			if (GetRnifVersion() == 1)
			{
				return deliveryDocument.c();
			}
			else if (GetRnifVersion() == 0)
			{
				return serviceDocument.R();
			}
			else
			{
				return "";
			}

		}

		public bool Ja()
		{
			return deliveryDocument.B();
		}

		public string JW()
		{
			return serviceDocument.B();
		}

		public bool JG()
		{
			return serviceDocument.dt();
		}

		public string Jy()
		{
			return serviceDocument.@do();
		}

		public string Ju()
		{
			return serviceDocument.dR();
		}

		public string JZ()
		{
			return serviceDocument.dH();
		}

		public string hB()
		{
			return serviceDocument.M();
		}

		public bool hJ()
		{
			return serviceDocument.dM();
		}

		public string hh()
		{
			return serviceDocument.dN();
		}

		public string hT()
		{
			return serviceDocument.di();
		}

		public string hl()
		{
			return serviceDocument.K();
		}

		public string hi()
		{
			return serviceDocument.X();
		}

		public bool hX()
		{
			return serviceDocument.a();
		}

		public string hN()
		{
			return serviceDocument.g();
		}

		public string hK()
		{
			return serviceDocument.df();
		}

		public string hC()
		{
			return serviceDocument.dd();
		}

		public string hq()
		{
			return serviceDocument.dy();
		}

		public string hs()
		{
			return serviceDocument.dW();
		}

		public string hd()
		{
			return serviceDocument.dc();
		}

		public int hv()
		{
			if (GetRnifVersion() == 1)
			{
				return serviceDocument.dQ();
			}
			else if (GetRnifVersion() == 0)
			{
				return preambleDocument.h();
			}
			else
			{
				return -1;
			}

		}

		public string hf()
		{
			return serviceDocument.du();
		}

		public string hp()
		{
			return serviceDocument.dp();
		}

		public string hm()
		{
			return serviceDocument.dK();
		}

		public string ho()
		{
			return serviceDocument.dX();
		}

		public string hR()
		{
			return serviceDocument.dj();
		}

		public RCi hE()
		{
			return serviceDocument.dE();
		}

		public bool ha()
		{
			return serviceDocument.dL();
		}

		public string hW()
		{
			return serviceDocument.da();
		}

		public string hG()
		{
			return serviceDocument.db();
		}

		public string hy()
		{
			return serviceDocument.dS();
		}

		public string hu()
		{
			return serviceDocument.dg();
		}

		public void T(RCi value)
		{
			serviceDocument.jn(value);
		}

		/// <summary>
		/// Indexes are 1-based. With 3 attachments, 1 to 3 pass, and 0 or 4 throw error 202.
		/// </summary>
		private void CheckAttachmentIndex(int index)
		{
			if (index < 1 || index > B().T())
			{
				string message = "Attachment index must be in the range of 1 to AttachmentCount.";
				throw new RBi(202, message);
			}

		}

		public void n(string value)
		{
			contentXml = value;
		}

		/// <summary>
		/// Accepts only 0, 1 or 2. For example, 3 or -1 throws error 3004 and keeps the old value.
		/// </summary>
		public void R(int value)
		{
			if (value < 0 || value >= 3)
			{
				throw new RBi(3004, "Invalid encryption type value.");
			}

			encryptionType = value;
		}

		public void z(string value)
		{
			smime.f(value);
		}

		/// <summary>
		/// Clears the list first, so passing null leaves it empty and f then returns null.
		/// </summary>
		public void Qa(iTs value)
		{
			smime.bx().Clear();

			if (value != null)
			{
				smime.bx().T(value);
			}

		}

		/// <summary>
		/// A non-null certificate must report a private key through xl(). Null clears it, as Tp
		/// does. Once set, p() returns it and both builders sign.
		/// </summary>
		public void QI(iTs value)
		{
			if (value != null && !value.xl())
			{
				throw new RBi(ROY.x, "Certificate must have a private key.");
			}

			smime.M(value);
		}

		public void Qg(iTs value)
		{
			smime.J(value);
		}

		public void Qs(string value)
		{
			smime.Gp(value);
		}

		/// <summary>
		/// Passes the value to the preamble only when RHz.Lx returns false for it; otherwise the
		/// document is left unchanged. QJ and aX follow the same rule.
		/// </summary>
		public void QX(string value)
		{
			if (!RHz.Lx(value))
			{
				preambleDocument.c(value, true);
			}

		}

		public void QD(string value)
		{
			preambleDocument.J(value);
		}

		public void QT(string value)
		{
			preambleDocument.h(value);
		}

		public void QJ(string value)
		{
			if (!RHz.Lx(value))
			{
				deliveryDocument.c(value, true);
			}

		}

		/// <summary>
		/// Version 0 returns the stored binary object; version 1 returns the HTTP multipart body
		/// from httpMime.EG.
		/// </summary>
		public byte[] hZ()
		{
			if (GetRnifVersion() == 0)
			{
				return rnifObject;
			}

			return httpMime.EG();
		}

		/// <summary>
		/// Stores incoming bytes where the matching parser reads them: rnifObject for version 0,
		/// the httpMime body for version 1.
		/// </summary>
		public void Qn(byte[] value)
		{
			if (GetRnifVersion() == 0)
			{
				rnifObject = value;
			}
			else
			{
				httpMime.xi(value);
			}

		}

		public void TB()
		{
			smime.gI();
		}

		public void TJ()
		{
			smime.Y();
		}

		/// <summary>
		/// Only version 1 has an HTTP multipart header; version 0 returns an empty string, and QR
		/// ignores the value.
		/// </summary>
		public string Th()
		{
			if (GetRnifVersion() == 1)
			{
				return httpMime.EK();
			}

			return "";
		}

		public void QR(string value)
		{
			if (GetRnifVersion() == 1)
			{
				httpMime.xd(value);
			}

		}

		/// <summary>
		/// One value goes to both the delivery and the preamble document. aQ, au, ag, Hl and HJ
		/// likewise write to two documents.
		/// </summary>
		public void Qz(string value)
		{
			deliveryDocument.o(value);
			preambleDocument.X(value);
		}

		public void aE(string value)
		{
			deliveryDocument.c(value);
		}

		public void aQ(string value)
		{
			deliveryDocument.I(value);
			serviceDocument.jz(value);
		}

		public void aa(string value)
		{
			serviceDocument.Yk(value);
		}

		public void aH(string value)
		{
			serviceDocument.Yj(value);
		}

		public void al(string value)
		{
			serviceDocument.YY(value);
		}

		public void ab(string value)
		{
			deliveryDocument.X(value);
		}

		public void aI(string value)
		{
			deliveryDocument.q(value);
		}

		public void au(string value)
		{
			deliveryDocument.a(value);
			serviceDocument.jr(value);
		}

		public void aC(string value)
		{
			serviceDocument.jD(value);
		}

		public void aW(string value)
		{
			deliveryDocument.U(value);
		}

		public void ag(string value)
		{
			deliveryDocument.w(value);
			serviceDocument.U(value);
		}

		public void @as(bool value)
		{
			deliveryDocument.e(value);
		}

		public void aX(string value)
		{
			if (!RHz.Lx(value))
			{
				serviceDocument.c(value, true);
			}

		}

		public void am(bool value)
		{
			serviceDocument.jh(value);
		}

		public void aD(string value)
		{
			serviceDocument.jU(value);
		}

		public void aO(string value)
		{
			serviceDocument.jl(value);
		}

		public void aP(string value)
		{
			serviceDocument.jg(value);
		}

		public void aT(string value)
		{
			serviceDocument.g(value);
		}

		public void ak(bool value)
		{
			serviceDocument.jP(value);
		}

		public void aJ(string value)
		{
			serviceDocument.je(value);
		}

		public void an(string value)
		{
			serviceDocument.ji(value);
		}

		public void aV(string value)
		{
			serviceDocument.a(value);
		}

		public void aR(string value)
		{
			serviceDocument.v(value);
		}

		public void ay(bool value)
		{
			serviceDocument.c(value);
		}

		public void aF(string value)
		{
			serviceDocument.B(value);
		}

		public void az(string value)
		{
			serviceDocument.n(value);
		}

		public void HE(string value)
		{
			serviceDocument.D(value);
		}

		public void HQ(string value)
		{
			serviceDocument.z(value);
		}

		public void Ha(string value)
		{
			serviceDocument.jk(value);
		}

		public void HH(string value)
		{
			serviceDocument.jj(value);
		}

		public void Hl(int value)
		{
			serviceDocument.ja(value);
			preambleDocument.T(value);
		}

		public void Hb(string value)
		{
			serviceDocument.jv(value);
		}

		public void HI(string value)
		{
			serviceDocument.jQ(value);
		}

		public void Hu(string value)
		{
			serviceDocument.jc(value);
		}

		public void HC(string value)
		{
			serviceDocument.jm(value);
		}

		public void HW(string value)
		{
			serviceDocument.jF(value);
		}

		public void Hg(RCi value)
		{
			serviceDocument.jS(value);
		}

		public void Hs(bool value)
		{
			serviceDocument.jt(value);
		}

		public void HX(string value)
		{
			serviceDocument.jB(value);
		}

		public void Hm(string value)
		{
			serviceDocument.jW(value);
		}

		public void HD(string value)
		{
			serviceDocument.jO(value);
		}

		public void HO(string value)
		{
			serviceDocument.jx(value);
		}

		public void HP(string value)
		{
			serviceDocument.Yh(value);
		}

		public void HT(string value)
		{
			serviceDocument.YU(value);
		}

		public void Hk(string value)
		{
			serviceDocument.Yl(value);
		}

		public string TT()
		{
			return serviceDocument.p();
		}

		/// <summary>
		/// Sets the value in both the delivery document and the service document.
		/// </summary>
		public void HJ(string value)
		{
			deliveryDocument.f(value);
			serviceDocument.e(value);
		}

		public bool Tl()
		{
			return lenientSignedContentType;
		}

		public void Hn(bool value)
		{
			lenientSignedContentType = value;
		}

		public string Ti()
		{
			return serviceHeaderXml;
		}

		/// <summary>
		/// The suffix is RBH.B() modulo 100000, formatted by RHz.Hy. For example, id "preamble"
		/// with RBH.B() = 1234567 gives "preamble" plus the fixed marker, then "34567" and ".cid",
		/// in brackets when useAngleBrackets is set.
		/// </summary>
		private string NewContentId(string id)
		{
			string str = RHz.Hy((int)(RBH.B() % 100000L));

			if (useAngleBrackets)
			{
				return "<" + id + ".IPWorksRNIF." + str + ".cid>";
			}

			return id + ".IPWorksRNIF." + str + ".cid";
		}

		private void CheckRnifVersion()
		{
			if (rnifVersion < 0 || rnifVersion >= 2)
			{
				throw new RBi(3004, "Invalid RNIF version value.");
			}

		}

		/// <summary>
		/// Assembles the version 1 message. The message multipart always carries the preamble and
		/// delivery header in clear. The payload parts are the service content, the attachments and
		/// sometimes the service header. With no encryption they sit directly in the message;
		/// otherwise they go in their own multipart that smime turns into one part. The finished
		/// message then becomes the single part of httpMime, signed first when p() returns a
		/// certificate.
		/// </summary>
		private void BuildRnif20Message()
		{
			ixO xOAttachments = new ixO(null, r);
			string str1 = NewContentId(ServiceHeaderId);
			string str2 = NewContentId("service-content");
			RCi attachment = serviceDocument.dV();

			for (int i = 0; i < attachment.T(); i++)
			{
				izY attach1 = (izY)(attachment.v(i));
				string cid = attach1.q();

				if (RHz.Lx(cid))
				{
					cid = NewContentId("service-attachment");
					attach1.v(cid);
				}

			}

			ixl preamble = new ixl("Content-Type: application/XML\r\nContent-Location: RN-Preamble\r\nContent-Description: RosettaNet-Preamble-Header\r\nContent-ID: " + NewContentId("preamble"), 3, preambleDocument.J());
			ixl deliveryHeader = new ixl("Content-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\nContent-Description: RosettaNet-Delivery-Header\r\nContent-ID: " + NewContentId("delivery-header"), 3, ((izH)deliveryDocument).J());
			ixl serviceHeader = new ixl("Content-Type: application/XML\r\nContent-Location: RN-Service-Header\r\nContent-Description: RosettaNet-Service-Header\r\nContent-ID: " + str1, 3, serviceDocument.J());
			ixl serviceContent = new ixl("Content-Type: application/XML; charset=utf-8\r\nContent-Location: RN-Service-Content\r\nContent-Description: RosettaNet-Service-Content\r\nContent-ID: " + str2, 3, RHz.Hr(contentXml));
			xOAttachments.EW().T(preamble);
			xOAttachments.EW().T(deliveryHeader);
			string str3 = "";
			string str4 = "";
			ixO payload = xOAttachments;

			// With encryption the payload parts collect in a separate multipart; with type 0,
			// payload is the message multipart itself, so the parts are added in clear.
			if (encryptionType != 0)
			{
				payload = new ixO(null, r);
			}

			// The start parameter points to the service header when the whole container is
			// encrypted, and to the service content otherwise. Otherwise the header goes into the
			// message multipart in clear, before the payload.
			if (encryptionType == 2)
			{
				str3 = str1;
				str4 = PayloadContainerDescription;
				payload.EW().T(serviceHeader);
			}
			else
			{
				str3 = str2;
				str4 = PayloadDescription;
				xOAttachments.EW().T(serviceHeader);
			}

			payload.EW().T(serviceContent);

			// Attachments follow the service content, so in every layout they come after it in the
			// same multipart.
			for (int j = 0; j < attachment.T(); j++)
			{
				izY part = (izY)(attachment.v(j));

				if (useAngleBrackets)
				{
					part.e("<" + part.q() + ">");
				}
				else
				{
					part.e(part.q());
				}

				if (part.L().Length == 0 && part.AG().Length > 0)
				{
					part.M(part.AG(), true);
				}

				payload.EW().T(part);
			}

			// The payload is assembled with its own boundary, and smime processes it with the
			// payload header. The resulting part gets smime's header and the matching description,
			// and becomes the last part of the message.
			if (encryptionType != 0)
			{
				payload.xP(PayloadBoundary);
				payload.EB();
				string value1 = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/XML\";\r\n\tboundary=\"boundary-IPWRNIF-Payload\";\r\n\tstart=\"" + str3 + "\"";
				RCj data = new RCj(payload.EG());
				RCQ target = new RCQ();
				smime.Gh(value1);
				smime.e(data);
				smime.v(target);
				smime.I(false, false, true, 0);
				ixl attachment2 = new ixl(smime.bS() + str4, 3, target.X());
				xOAttachments.EW().T(attachment2);
			}

			// The message multipart is finished first because its bytes are the input to signing
			// and to the HTTP body part.
			xOAttachments.xP("boundary-IPWRNIF-Msg");
			xOAttachments.EB();
			httpMime.EE();
			httpMime.xP("boundary-IPWRNIF-HTTP-Body");
			httpMime.xA("multipart/related");

			// A set certificate sends the whole message through smime and records signatureData;
			// the outer type becomes multipart/signed. Otherwise the message is added as is, with
			// type multipart/related.
			if (p() != null)
			{
				smime.p(true);
				RCj data1 = new RCj(xOAttachments.EG());
				RCQ target1 = new RCQ();
				smime.Gh("Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n");
				smime.e(data1);
				smime.v(target1);
				smime.I(false, true, false, 0);
				signatureData = smime.bc();
				ixl signature = new ixl(smime.bS() + SignedBusinessMessageDescription, 3, target1.X());
				httpMime.EW().T(signature);
				httpMime.xd("Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=\"multipart/signed\"");
			}
			else
			{
				ixl part = new ixl("Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\nContent-Description: This is the RosettaNet Business Message.\r\n", 3, xOAttachments.EG());
				httpMime.EW().T(part);
				httpMime.xd("Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=\"multipart/related\"");
			}

			// The CRLF option must be set before EB assembles the body.
			httpMime.Pv(prependCrlf);
			httpMime.EB();
		}

		/// <summary>
		/// Requires httpMime to hold the received header and body from QR and Qn. The HTTP body
		/// must have exactly one part. A multipart/signed part is handed to smime and then becomes
		/// httpMime's new header and body, so the steps below see what it contains. responseMime is
		/// then loaded with the business message.
		/// </summary>
		private void ParseRnif20Envelope(bool strictParsing)
		{
			httpMime.R();
			string contentType = httpMime.Ed();

			if (strictParsing && !RHz.It(contentType, "multipart/related"))
			{
				throw new RBi(3005, "Unable to parse response: Invalid MIME content type header.");
			}

			string str = httpMime.Ev();

			if (httpMime.EW().T() > 1)
			{
				throw new RBi(3005, "Too many parts in MIME entity.");
			}

			if (RHz.It(httpMime.xC(0).J(), "multipart/signed"))
			{
				// Strict checking of the outer header happens only when lenientSignedContentType
				// is false.
				if (!lenientSignedContentType && str.IndexOf("multipart/signed", StringComparison.Ordinal) < 0)
				{
					throw new RBi(3005, "Unable to parse response: Invalid MIME content type header.");
				}

				smime.GM(httpMime.xC(0).v());
				RCj data = new RCj(httpMime.xC(0).T());
				RCQ target = new RCQ();
				smime.e(data);
				smime.v(target);
				httpMime.xd(httpMime.xC(0).v());
				httpMime.xi(httpMime.xC(0).T());
				httpMime.R();
			}

			responseMime.xd(httpMime.xC(0).v());
			responseMime.xi(httpMime.xC(0).T());
			responseMime.R();
			contentType = responseMime.Ed();

			// In strict mode, parts 0 and 1 are read as the preamble and delivery header.
			// Otherwise both documents keep their current values.
			if (strictParsing)
			{
				if (!RHz.It(contentType, "multipart/related"))
				{
					throw new RBi(3005, "Unable to parse response: Invalid MIME content type header.");
				}

				preambleDocument.c(RHz.HN(responseMime.xC(0).T()), false);
				deliveryDocument.c(RHz.HN(responseMime.xC(1).T()), false);
			}

		}

		/// <summary>
		/// Must follow ParseRnif20Envelope. Reading starts at part 2, after the preamble and
		/// delivery header. Unencrypted: 2 is the header, 3 the content, 4 and later the
		/// attachments. Type 1: 2 is the clear header and 3 is encrypted; decrypted, 0 is the
		/// content. Type 2: 2 is encrypted; decrypted, 0 is the header and 1 the content.
		/// </summary>
		private void ParseRnif20Message()
		{
			int num = 2;
			currentMime = responseMime;
			serviceHeaderXml = "";
			string conTypeText = currentMime.xC(num).J();
			// httpMime's content type is multipart/signed only when the envelope step unwrapped a
			// signed part; otherwise requireSignature causes error 1240.
			if (RHz.It(httpMime.Ed(), "multipart/signed"))
			{
				smime.g(false, true, false, requireSignature);
			}
			else if (requireSignature)
			{
				throw new RBi(1240, "A signature was expected and not provided.");
			}

			signatureData = smime.bc();
			bool flag = false;
			// A clear application/XML part at index 2 is taken as the service header, and
			// requireEncryption rejects it.
			if (RHz.It(conTypeText, "application/XML"))
			{
				if (requireEncryption)
				{
					throw new RBi(1240, "Encryption was expected, and an unencrypted message was received.");
				}

				serviceHeaderXml = RHz.HN(currentMime.xC(num++).T());
				conTypeText = currentMime.xC(num).J();
				flag = true;
			}

			// The encrypted part is processed by smime, and its output is parsed as a new
			// multipart whose index restarts at 0.
			if (RHz.It(conTypeText, "application/pkcs7-mime"))
			{
				smime.GM(responseMime.xC(num).v());
				RCj data = new RCj(responseMime.xC(num).T());
				RCQ target = new RCQ();
				smime.e(data);
				smime.v(target);
				smime.g(true, false, requireEncryption, false);
				currentMime = new izC(r);
				currentMime.xK(smime.bY());
				currentMime.xi(target.X());
				currentMime.R();
				num = 0;

				// If no clear header was found, the first decrypted part must be the service
				// header.
				if (!flag)
				{
					serviceHeaderXml = RHz.HN(currentMime.xC(num++).T());
					conTypeText = currentMime.xC(num).J();
				}
				else
				{
					conTypeText = currentMime.xC(num).J();
				}

				if (!RHz.It(conTypeText, "application/XML"))
				{
					throw new RBi(3003, "Cannot find service header. The expected content type is: application/XML  but was: " + conTypeText);
				}

			}

			// Whatever path was taken, the part at num must be the application/XML service
			// content.
			if (!RHz.It(conTypeText, "application/XML"))
			{
				throw new RBi(3005, "Unable to parse response: Invalid MIME content type header.");
			}

			n(RHz.HN(currentMime.xC(num++).T()));

			// The service document receives the multipart, the index of the first attachment and
			// the directory. The finally block clears that reference even when parsing throws.
			try
			{
				serviceDocument.c(currentMime, num, Path.Combine(attachmentBaseDirectory, attachmentSubDirectory));
				serviceDocument.c(serviceHeaderXml, false);
			}
			finally
			{
				serviceDocument.c((izC)null, 0, "");
			}

		}

		/// <summary>
		/// Expected layout: a 4-byte value equal to 65792, a 4-byte length N, N bytes of MIME, a
		/// 4-byte signature length S, then S bytes of signature. For example, with N = 500 and S =
		/// 0 the object needs at least 512 bytes. Each length is checked before it is read.
		/// </summary>
		private void ParseRnif11Object()
		{
			if (rnifObject == null || rnifObject.Length < 4 || RHz.IK(rnifObject, 0) != 65792)
			{
				throw new RBi(3009, "Invalid version number.");
			}

			if (rnifObject.Length < 8)
			{
				throw new RBi(3010, "Unable get content length: Bad RosettaNet Object format.");
			}

			int total = RHz.IK(rnifObject, 4);

			if (rnifObject.Length < total + 8)
			{
				throw new RBi(3010, "Invalid content length: Bad RosettaNet Object format.");
			}

			string s = u.J(rnifObject, 8, total);
			// The header ends at the first blank line; the rest becomes the body.
			int num = s.IndexOf("\r\n\r\n", StringComparison.Ordinal);

			if (num < 0)
			{
				throw new RBi(3005, "Cannot find mime header: Invalid MIME.");
			}

			ixO headers = new ixO(null, r);
			headers.xd(RHz.Nv(s, 0, num));
			headers.xi(RHz.Id(RHz.IM(s, num + 4), u.o()));
			headers.R();
			// Parts 0, 1 and 2 are always the preamble, service header and content, in the order
			// BuildRnif11Object writes them.
			preambleDocument.c(u.X(headers.xC(0).T()), false);
			serviceDocument.c(u.X(headers.xC(1).T()), false);
			n(u.X(headers.xC(2).T()));

			if (rnifObject.Length < total + 12)
			{
				throw new RBi(3010, "Unable get signature length: Bad RosettaNet Object format.");
			}

			int num2 = RHz.IK(rnifObject, total + 8);

			if (rnifObject.Length < num2 + total + 12)
			{
				throw new RBi(3010, "Invalid signature length: Bad RosettaNet Object format.");
			}

			// With S = 0 the signature check is skipped and signatureData keeps its previous
			// value.
			if (num2 > 0)
			{
				smime.q(RHz.D(rnifObject, 8, total), RHz.D(rnifObject, total + 12, num2));
				signatureData = smime.bc();
			}

		}

		/// <summary>
		/// Writes the layout ParseRnif11Object reads. N is the length of the multipart header plus
		/// its body, and the signature is computed over those same bytes. S is 0 when no
		/// certificate is set.
		/// </summary>
		private void BuildRnif11Object()
		{
			RBV attachments = new RBV();
			ixO xOAttachment = new ixO(null, r);
			ixl preamblePart = new ixl(Rnif11PreambleHeader, 3, preambleDocument.J());
			ixl item1 = new ixl("Content-Type: Application/XML; RNSubType=\"service-header\"\r\nContent-Description: Service headr of business message", 3, serviceDocument.J());
			ixl item2 = new ixl("Content-Type: Application/XML; RNSubType=\"service-content\"\r\nContent-Description: Service content of business message", 3, RHz.Hr(contentXml));
			xOAttachment.EW().T(preamblePart);
			xOAttachment.EW().T(item1);
			xOAttachment.EW().T(item2);
			xOAttachment.xd("MIME-Version: 1.0\r\nContent-Type: Multipart/Related;\r\n\tboundary=\"boundary-IPWRNIF-Msg\";\r\n\ttype=\"Application/x-RosettaNet\"\r\nContent-Description: RosettaNet business message");
			xOAttachment.xP("boundary-IPWRNIF-Msg");
			xOAttachment.EB();
			attachments.D(65792, 4);
			attachments.D((xOAttachment.EK().Length + xOAttachment.EG().Length), 4);
			attachments.q(xOAttachment.EK());
			attachments.U(xOAttachment.EG());

			if (p() != null)
			{
				RBV rbv = new RBV();
				rbv.q(xOAttachment.EK());
				rbv.U(xOAttachment.EG());
				byte[] array = smime.eM(rbv.h());
				attachments.D(array.Length, 4);
				attachments.U(array);
			}
			else
			{
				attachments.D(0, 4);
			}

			rnifObject = attachments.h();
		}

		/// <summary>
		/// For "PrependMessageWithCRLF", value.T() decides whether this is a read, which returns
		/// "True" or "False", or a write from value.U(), which returns "". Other keys go to the
		/// base class.
		/// </summary>
		protected internal override string QZ(RHB value)
		{
			if (value.w("PrependMessageWithCRLF"))
			{
				if (value.T())
				{
					return prependCrlf.ToString();
				}
				else
				{
					prependCrlf = value.U();
				}

			}
			else
			{
				return base.QZ(value);
			}

			return "";
		}

		public void Ts()
		{
			if (GetRnifVersion() == 0)
			{
				BuildRnif11Object();
			}
			else if (GetRnifVersion() == 1)
			{
				BuildRnif20Message();
			}

		}

		/// <summary>
		/// Only version 1 has an outer envelope; under version 0 this does nothing.
		/// </summary>
		public void Hy(bool value)
		{
			if (GetRnifVersion() != 0 && GetRnifVersion() == 1)
			{
				ParseRnif20Envelope(value);
			}

		}

		public void Td()
		{
			if (GetRnifVersion() == 0)
			{
				ParseRnif11Object();
			}
			else if (GetRnifVersion() == 1)
			{
				ParseRnif20Message();
			}

		}

		/// <summary>
		/// Adds a trailing backslash unless the path is empty or already ends in a slash or
		/// backslash. For example, "att" becomes "att\" and "att/" is kept; null is stored as "".
		/// </summary>
		public void HF(string value)
		{
			string directory = value ?? "";
			if (directory.Length == 0 || directory.EndsWith("/", StringComparison.Ordinal) || directory.EndsWith("\\", StringComparison.Ordinal))
			{
				attachmentSubDirectory = directory;
			}
			else
			{
				attachmentSubDirectory = directory + "\\";
			}

		}

		public string Tv()
		{
			return attachmentSubDirectory;
		}

		public void Hz(string value)
		{
			string directory = value ?? "";
			if (directory.Length == 0 || directory.EndsWith("/", StringComparison.Ordinal) || directory.EndsWith("\\", StringComparison.Ordinal))
			{
				attachmentBaseDirectory = directory;
			}
			else
			{
				attachmentBaseDirectory = directory + "\\";
			}

		}

		public string Tf()
		{
			return attachmentBaseDirectory;
		}

		/// <summary>
		/// Sets encryption back to none, resets the MIME helpers and smime, clears all
		/// certificates, resets the three documents and empties the attachments. rnifVersion, the
		/// directories and the flags are kept.
		/// </summary>
		public void Tp()
		{
			R(0);
			httpMime.M();
			responseMime.M();
			smime.R();
			QI(null);
			Qg(null);
			Qa(null);
			preambleDocument.Nd();
			deliveryDocument.Nd();
			serviceDocument.Nd();
			serviceDocument.dV().Clear();
			serviceHeaderXml = "";
		}
	}

	/// <summary>
	/// A multipart whose parts are created through Am as izY instances.
	/// </summary>
	internal sealed class izC : ixO
	{
		public izC(object attr) : base(null, attr)
		{
		}

		protected internal override ixl Am()
		{
			return new izY(false, this);
		}
	}
}
