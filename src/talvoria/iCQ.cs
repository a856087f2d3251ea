/*
 * Sends EDI data as a multipart/form-data POST and checks the receipt that comes back. jS runs the
 * whole exchange. jQ validates the sender and recipient and loads the payload from a stream or
 * file when needed. BuildRequestBody then assembles the form into G, with OpenPGP signing or
 * encryption through pgpProcessor. The request is posted to KP(), the response headers and body
 * are stored in C and h, and jI verifies them and parses them into Q and gxc. The override hooks
 * and the A logger record each stage in files chosen by the comma-separated logOptions, and QZ
 * exposes extra settings by name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace talvoria
{
	internal sealed class iCQ : ikk, iBz, RfN
	{
		/// <summary>
		/// Default for gwz, which BuildRequestBody sends as receipt-security-selection when a
		/// receipt is requested.
		/// </summary>
		public const string X = "signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5";

		public const string l = "gisb-acknowledgement-receipt";

		private const string DefaultVersion = "1.6";

		/// <summary>
		/// These tokens are matched against logOptions by substring in D(string).
		/// </summary>
		private static string logAll = "all";

		private static string logStatus = "status";

		private static string logErrors = "errors";

		private static string logRequest = "request";

		private static string logPayload = "payload";

		private static string logReceipt = "receipt";

		public bool c;

		public bool gxb;

		protected internal iBC A;

		private bool dontQuoteBoundary;

		private bool allowBlankLineBeforeHeaders;

		private bool dontFoldHeaders;

		private bool extractResponse;

		private izD pgpProcessor;

		private bool contentTypeInReceiptPayload;

		private bool combineSignAndEncrypt;

		private RiB eventSink;

		private RfN pgpEventSink;

		private RBV trafficCapture;

		private RBV outputCapture;

		private RCi formFieldNames;

		private RCi formFieldValues;

		/// <summary>
		/// Request body built by BuildRequestBody, then posted by jS or written by PostToFile.
		/// </summary>
		protected internal byte[] G;

		public iCU U = new iCU();

		public string gwx = "";

		public string W = "";

		public string g = "1.6";

		public string gwy = "";

		public string b = "gisb-acknowledgement-receipt";

		public string gwz = "signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5";

		public string gxa = "";

		public string E = "";

		/// <summary>
		/// Receipt body. After jI it holds the receipt headers followed by the (verified) content.
		/// </summary>
		public byte[] h = RHH.kzw;

		public string gxc = "";

		public string Q = "";

		private string logOptions = "status,errors";

		public string C = "";

		private RCi extraFormFields = new RCi();

		private RCi otherHeaderNames = new RCi();

		private RCi otherHeaderValues = new RCi();

		public string u = "";

		protected internal string gxl = "";

		private string contentType = "";

		private bool includeHeaders = true;

		private string messageHeaders = "";

		/// <summary>
		/// aa becomes the event sink and PGP event sink only if it implements those interfaces;
		/// otherwise the forwarding methods do nothing.
		/// </summary>
		public iCQ(object aa, object ab) : base(aa, ab)
		{
			if (aa is RiB)
			{
				eventSink = (RiB)aa;
			}
			if (aa is RfN)
			{
				pgpEventSink = (RfN)aa;
			}
			pgpProcessor = new izD(this, ab);
			Ew("1.1");
			Ef("IPWorks EDI GISBSender Component - www.vendor.example");
			A = new iBC(this);
			A.L("%Timestamp%-sent");
		}

		/// <summary>
		/// Resets the send and receipt values to their defaults and sets the data format to "X12".
		/// Settings held only through QZ, such as dontQuoteBoundary, contentType, includeHeaders
		/// and combineSignAndEncrypt, keep their values.
		/// </summary>
		public override void tC()
		{
			base.w();
			U = new iCU();
			U.J("X12");
			gwx = "";
			W = "";
			g = "1.6";
			gwy = "";
			gwz = "signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5";
			b = "gisb-acknowledgement-receipt";
			gxa = "";
			h = new byte[0];
			E = "";
			C = "";
			c = false;
			gxb = false;
			gxc = "";
			u = "";
			this.logOptions = "status,errors";
			extraFormFields.Clear();
			otherHeaderNames.Clear();
			otherHeaderValues.Clear();
		}

		/// <summary>
		/// aa.w(name) picks a setting and aa.T() chooses a read, which returns the current value as
		/// a string, over a write. Names not listed fall through to base.QZ. PostToFile and
		/// ProcessReceiptFile return "" on read and perform their action on write. MessageHeaders
		/// is handled only on read; a write of it ends up in base.QZ.
		/// </summary>
		protected internal override string QZ(RHB aa)
		{
			if (aa.w("DontQuoteBoundary"))
			{
				if (aa.T())
				{
					return dontQuoteBoundary.ToString() + "";
				}
				dontQuoteBoundary = aa.U();
				pgpProcessor.s(dontQuoteBoundary);
			}
			else if (aa.w("AllowBlankLineBeforeHeaders"))
			{
				if (aa.T())
				{
					return allowBlankLineBeforeHeaders.ToString() + "";
				}
				allowBlankLineBeforeHeaders = aa.U();
				pgpProcessor.J(allowBlankLineBeforeHeaders);
			}
			else if (aa.w("DontFoldHeaders"))
			{
				if (aa.T())
				{
					return dontFoldHeaders.ToString() + "";
				}
				dontFoldHeaders = aa.U();
			}
			else if (aa.w("ExtractResponse"))
			{
				if (aa.T())
				{
					return this.extractResponse.ToString() + "";
				}
				this.extractResponse = aa.U();
			}
			else if (aa.w("ContentType"))
			{
				if (aa.T())
				{
					return this.contentType;
				}
				this.contentType = aa.e();
			}
			else if (aa.w("EncryptHeaders"))
			{
				if (aa.T())
				{
					return pgpProcessor.L().ToString() + "";
				}
				pgpProcessor.ir(aa.U());
			}
			else if (aa.w("AuthScheme"))
			{
				if (aa.T())
				{
					return this.du().ToString() + "";
				}
				this.jz(aa.D());
			}
			else if (aa.w("Password"))
			{
				if (aa.T())
				{
					return this.WQ();
				}
				this.Pd(aa.w());
			}
			else if (aa.w("User"))
			{
				if (aa.T())
				{
					return this.WE();
				}
				this.PP(aa.w());
			}
			else if (aa.w("LogFilename"))
			{
				if (aa.T())
				{
					return jL();
				}
				jx(aa.w());
			}
			else if (aa.w("ContentTypeInReceiptPayload"))
			{
				if (aa.T())
				{
					return contentTypeInReceiptPayload.ToString() + "";
				}
				contentTypeInReceiptPayload = aa.U();
			}
			else if (aa.w("SignHeaders"))
			{
				if (aa.T())
				{
					return pgpProcessor.g().ToString() + "";
				}
				pgpProcessor.iE(aa.U());
			}
			else if (aa.w("VerifyHeaders"))
			{
				if (aa.T())
				{
					return pgpProcessor.T().ToString() + "";
				}
				pgpProcessor.@if(aa.U());
			}
			else if (aa.w("PGPProvider"))
			{
				if (aa.T())
				{
					return e();
				}
				B(aa.e());
			}
			else if (aa.w("PGPProviderType"))
			{
				if (aa.T())
				{
					return pgpProcessor.q().ToString() + "";
				}
				pgpProcessor.ii(aa.D());
			}
			else if (aa.w("PGPCombineSignAndEncrypt"))
			{
				if (aa.T())
				{
					return combineSignAndEncrypt.ToString() + "";
				}
				combineSignAndEncrypt = aa.U();
			}
			else if (aa.w("ValidatePGPParams"))
			{
				if (aa.T())
				{
					return pgpProcessor.w().ToString() + "";
				}
				pgpProcessor.ic(aa.U());
			}
			else if (aa.w("LogLevel"))
			{
				if (aa.T())
				{
					return je().ToString() + "";
				}
				jC(aa.D());
			}
			else if (aa.w("AllowOldPacketType"))
			{
				if (aa.T())
				{
					return pgpProcessor.a().ToString() + "";
				}
				pgpProcessor.iX(aa.U());
			}
			else if (aa.w("ForceV3Signature"))
			{
				if (aa.T())
				{
					return pgpProcessor.B().ToString() + "";
				}
				pgpProcessor.iG(aa.U());
			}
			else if (aa.w("PostToFile"))
			{
				if (aa.T())
				{
					return "";
				}
				PostToFile(aa.e());
			}
			else if (aa.w("LogOptions"))
			{
				if (aa.T())
				{
					return this.M();
				}
				// The value is lowercased because D(string) matches the lowercase tokens
				// ordinally.
				this.M(aa.e().ToLower(CultureInfo.InvariantCulture));
			}
			else if (aa.w("IncludeHeaders"))
			{
				if (aa.T())
				{
					if (!includeHeaders)
					{
						return "False";
					}
					return "True";
				}
				includeHeaders = aa.U();
			}
			else
			{
				if (aa.w("MessageHeaders") && aa.T())
				{
					return messageHeaders;
				}
				if (aa.w("ProcessReceiptFile"))
				{
					if (aa.T())
					{
						return "";
					}
					// The file is split into C and h first, so jI can fill Q and gxc exactly as
					// after a live post.
					LoadReceiptFile(aa.e());
					this.jI();
				}
				else if (aa.w("IncludeMIMEHeadersForPayload"))
				{
					if (aa.T())
					{
						return pgpProcessor.J().ToString() + "";
					}
					pgpProcessor.z(aa.U());
				}
				else
				{
					return base.QZ(aa);
				}
			}
			return "";
		}

		public string M()
		{
			return logOptions;
		}

		public void M(string aa)
		{
			logOptions = aa;
		}

		/// <summary>
		/// Returns true when "all" appears anywhere in logOptions, else when aa appears as a
		/// substring. With "status,errors", D("status") is true and D("request") is false.
		/// </summary>
		protected internal bool D(string aa)
		{
			if (logOptions.IndexOf(logAll, StringComparison.Ordinal) == -1)
			{
				return logOptions.IndexOf(aa, StringComparison.Ordinal) != -1;
			}
			return true;
		}

		public string D()
		{
			return gwx;
		}

		public void L(string aa)
		{
			gwx = aa;
		}

		public string L()
		{
			return W;
		}

		public void e(string aa)
		{
			W = aa;
		}

		public string e()
		{
			return pgpProcessor.z();
		}

		public void B(string aa)
		{
			pgpProcessor.iw(aa);
		}

		public void v(string aa)
		{
			pgpProcessor.Y(aa);
		}

		public string B()
		{
			return g;
		}

		public void R(string aa)
		{
			g = aa;
		}

		public iCU v()
		{
			return U;
		}

		public void n(iCU aa)
		{
			U = aa;
		}

		/// <summary>
		/// Copies ac bytes starting at offset ab into a new array and makes it the data to send.
		/// </summary>
		public void a(byte[] aa, int ab, int ac)
		{
			byte[] array = new byte[ac];
			RBH.Y(aa, ab, array, 0, ac);
			U.T(array);
		}

		public bool R()
		{
			return gxb;
		}

		public void K(bool aa)
		{
			gxb = aa;
		}

		public bool n()
		{
			return c;
		}

		public void I(bool aa)
		{
			c = aa;
		}

		public string K()
		{
			return A.s();
		}

		public string I()
		{
			return A.v();
		}

		public void o(string aa)
		{
			A.R(aa);
		}

		public string o()
		{
			return gxa;
		}

		public void f(string aa)
		{
			gxa = aa;
		}

		public string f()
		{
			return gwz;
		}

		public void w(string aa)
		{
			gwz = aa;
		}

		public string w()
		{
			return gwy;
		}

		public void z(string aa)
		{
			gwy = aa;
		}

		public string z()
		{
			return b;
		}

		public void jM(string aa)
		{
			b = aa;
		}

		public string jM()
		{
			return gxc;
		}

		public string jj()
		{
			return E;
		}

		public byte[] jt()
		{
			return h;
		}

		public string jx()
		{
			return C;
		}

		public string jC()
		{
			return Q;
		}

		public string ju()
		{
			return u;
		}

		public void jj(string aa)
		{
			u = aa;
		}

		public RCi jD()
		{
			return extraFormFields;
		}

		public void jt(RCi aa)
		{
			extraFormFields = aa;
		}

		public string jL()
		{
			return A.w();
		}

		public void jx(string aa)
		{
			A.L(aa);
		}

		public int je()
		{
			return pgpProcessor.K();
		}

		public void jC(int aa)
		{
			pgpProcessor.c(aa);
		}

		public byte[] jy()
		{
			return pgpProcessor.X();
		}

		public void ju(byte[] aa)
		{
			pgpProcessor.f(aa);
		}

		public byte[] jB()
		{
			return pgpProcessor.f();
		}

		public void jD(byte[] aa)
		{
			pgpProcessor.X(aa);
		}

		public void T(string aa, string ab)
		{
			pgpProcessor.s(aa, ab);
		}

		public override void mj(int aa, string ab)
		{
			if (eventSink != null)
			{
				eventSink.WG(aa, ab);
			}
		}

		public override void mZ(int aa, string ab)
		{
			if (eventSink != null)
			{
				eventSink.WV(aa, ab);
			}
		}

		public override void FG(int aa, string ab)
		{
			if (eventSink != null)
			{
				eventSink.Wu(aa, ab);
			}
		}

		public override void FV(string aa, string ab)
		{
			if (eventSink != null)
			{
				eventSink.Wx(aa, ab);
			}
		}

		public override void t(string aa)
		{
			if (eventSink != null)
			{
				((iPP)eventSink).t(aa);
			}
		}

		public override void t(byte[] aa, string ab, string ac, string ad, bool[] ae)
		{
			if (eventSink != null)
			{
				((iPP)eventSink).t(aa, ab, ac, ad, ae);
			}
		}

		/// <summary>
		/// On aa 0 the request start marker and cwx go to the log and the traffic capture.
		/// Exceptions are swallowed, so a logging failure does not stop the transfer.
		/// </summary>
		public override void CE(int aa)
		{
			base.CE(aa);
			if (aa == 0)
			{
				try
				{
					if (D(logStatus))
					{
						A.I(".log", "---BEGIN REQUEST---\r\n");
						A.U(".log", cwx);
					}
					if (trafficCapture != null)
					{
						trafficCapture.U(cwx);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// aa 0 writes the end-request and begin-response markers. Otherwise, with extractResponse
		/// on, dv(), dw() and dC() are logged, separated by RHH.d.
		/// </summary>
		public override void Cr(int aa)
		{
			if (!D(logStatus))
			{
				return;
			}
			try
			{
				if (aa == 0)
				{
					A.I(".log", "\r\n---END REQUEST---\r\n---BEGIN RESPONSE---\r\n");
				}
				else if (extractResponse)
				{
					A.I(".log", dv());
					A.I(".log", RHH.d);
					A.I(".log", dw());
					A.I(".log", RHH.d);
					A.U(".log", dC());
				}
			}
			catch (Exception)
			{
			}
		}

		public override void CA(int aa, long ab, int ac, byte[] ad)
		{
			if (eventSink != null)
			{
				eventSink.tF(aa, ab, ac, ad);
			}
		}

		public override void GW(byte[] aa, bool ab)
		{
			if (outputCapture != null)
			{
				outputCapture.U(aa);
				if (ab)
				{
					outputCapture.U(BK());
				}
			}
			// When extractResponse is on, Cr logs the response content instead, so this raw copy
			// is skipped to avoid writing it twice.
			if (!extractResponse && D(logStatus))
			{
				try
				{
					A.U(".log", aa);
					if (ab)
					{
						A.U(".log", BK());
					}
				}
				catch (Exception)
				{
				}
			}
			base.GW(aa, ab);
		}

		public override void Gy(int aa, byte[] ab)
		{
			if (trafficCapture != null)
			{
				trafficCapture.U(ab);
			}
			if (D(logStatus))
			{
				try
				{
					A.U(".log", ab);
				}
				catch (Exception)
				{
				}
			}
			base.Gy(aa, ab);
		}

		public void kt(string aa, byte[] ab)
		{
			if (eventSink != null)
			{
				eventSink.Wi(aa, ab);
			}
		}

		public void WH(string aa)
		{
			if (pgpEventSink != null)
			{
				pgpEventSink.WH(aa);
			}
			if (D(logStatus))
			{
				A.I(".log", aa + RHH.lah);
			}
		}

		public void AO(string aa, string ab, string[] ac)
		{
			if (pgpEventSink != null)
			{
				pgpEventSink.AO(aa, ab, ac);
			}
		}

		public void rm(string aa, string ab)
		{
			if (pgpEventSink != null)
			{
				pgpEventSink.rm(aa, ab);
			}
		}

		public void AE(string aa, string ab, string ac)
		{
			if (pgpEventSink != null)
			{
				pgpEventSink.AE(aa, ab, ac);
			}
		}

		public void rG(string aa, int ab)
		{
			if (pgpEventSink != null)
			{
				pgpEventSink.rG(aa, ab);
			}
		}

		public void Wy(long aa, int ab, int ac, bool[] ad)
		{
			if (pgpEventSink != null)
			{
				pgpEventSink.Wy(aa, ab, ac, ad);
			}
		}

		/// <summary>
		/// Returns the index of the first name in otherHeaderNames that RHz.It matches to aa, or
		/// -1; the same index reads otherHeaderValues.
		/// </summary>
		public int jL(string aa)
		{
			for (int i = 0; i < otherHeaderNames.T(); i++)
			{
				if (RHz.It(aa, (string)otherHeaderNames.v(i)))
				{
					return i;
				}
			}
			return -1;
		}

		private void ApplyOtherHeaders()
		{
			int num;
			if ((num = jL("Accept")) != -1)
			{
				Ec((string)otherHeaderValues.v(num));
			}
			if ((num = jL("From")) != -1)
			{
				EK((string)otherHeaderValues.v(num));
			}
			if ((num = jL("Referer")) != -1)
			{
				Eh((string)otherHeaderValues.v(num));
			}
			if ((num = jL("Pragma")) != -1)
			{
				EU((string)otherHeaderValues.v(num));
			}
		}

		/// <summary>
		/// Only "TransactionId" is handled, returning the trans-id parsed from the last receipt;
		/// any other name returns false.
		/// </summary>
		public bool VF(RCU aa, string ab)
		{
			if (RHz.It(ab, "TransactionId"))
			{
				aa.bO(gxc);
			}
			else
			{
				return false;
			}
			return true;
		}

		private void LogTransmissionInfo()
		{
			if (!KP().Equals(""))
			{
				A.I(".log", "OUTGOING TRANSMISSION TO " + KP() + RHH.d);
			}
			A.I(".log", "Originator: " + D() + RHH.d);
			A.I(".log", "Recipient: " + L() + RHH.d);
			A.I(".log", "Signature: " + (c ? "on" : "off") + RHH.d);
			A.I(".log", "Encryption: " + (gxb ? "on" : "off") + RHH.d);
			if (!gwy.Equals(""))
			{
				A.I(".log", "Receipt Requested to " + gwy);
			}
		}

		private void LogEdiData()
		{
			A.I(".log", "\r\n---BEGIN EDI DATA---\r\n");
			byte[] array = U.L();
			// Payloads up to 1,000,000 bytes are logged whole. A 2,000,000-byte payload logs only
			// its first 10,000 bytes plus a note giving both lengths.
			if (array.Length <= 1000000)
			{
				A.U(".log", array);
			}
			else
			{
				byte[] array2 = new byte[10000];
				RBH.Y(array, 0, array2, 0, array2.Length);
				A.U(".log", array2);
				A.I(".log", "\r\n\r\nEDI data truncated at " + array2.Length + " bytes. Full length was " + array.Length + " bytes.");
			}
			A.I(".log", "\r\n---END EDI DATA---\r\n\r\n");
		}

		private void LogSuccess()
		{
			if (D(logStatus))
			{
				A.I(".log", "\r\nTransmission was successful.\r\n");
			}
		}

		/// <summary>
		/// Reads the stream from U.w(), or else a file named by U.K(), in 4096-byte chunks and
		/// stores the result as the data. The source is closed when this method opened it or when
		/// det is set. An IOException becomes RBi 751.
		/// </summary>
		public void jH()
		{
			try
			{
				RBV buffer = new RBV();
				byte[] array = new byte[4096];
				int num = 0;
				RCD source = U.w();
				if (source == null)
				{
					source = new RCH(U.K());
				}
				while ((num = source.kP(array)) > 0)
				{
					buffer.X(array, 0, num);
				}
				U.T(buffer.h());
				if (U.w() == null || det)
				{
					source.tG();
				}
			}
			catch (IOException ex)
			{
				throw new RBi(751, RBi.U(ex));
			}
		}

		/// <summary>
		/// formFieldNames and formFieldValues are parallel lists created in BuildRequestBody, so
		/// this must only run after they exist.
		/// </summary>
		private void AddFormField(string name, string value)
		{
			formFieldNames.Add(name);
			formFieldValues.Add(value);
		}

		private void PrepareEdiPayload()
		{
			// An explicit ContentType setting wins; otherwise X12 data gets application/edi-x12
			// and anything else gets application/octet-stream.
			string text = "application/octet-stream";
			if (contentType.Length > 0)
			{
				text = contentType;
			}
			else if (U.J().Equals("X12"))
			{
				text = "application/edi-x12";
			}
			pgpProcessor.w(U.L());
			pgpProcessor.n("Content-Type: " + text + RHH.d);
			// With both signing and encryption on, one combined call is made when
			// PGPCombineSignAndEncrypt is set or the version is "1.4". Otherwise signing and
			// encryption are applied in turn. The first argument is false only for version "1.4".
			if (c && gxb && (combineSignAndEncrypt || g.Equals("1.4")))
			{
				pgpProcessor.R(!g.Equals("1.4"), true);
				return;
			}
			if (c)
			{
				pgpProcessor.ib(!g.Equals("1.4"));
			}
			if (gxb)
			{
				pgpProcessor.R(!g.Equals("1.4"), false);
			}
		}

		/// <summary>
		/// Parts go in this order: from, to, version, the receipt-disposition-to and
		/// receipt-report-type pair, input-format, input-data, receipt-security-selection, then the
		/// extra fields. Version "1.4" drops version and all receipt fields. With version "1.6" and
		/// no receipt address, only version is added to from, to and input-format before the data.
		/// </summary>
		private void BuildRequestBody()
		{
			ixO form = new ixO(null, new object());
			form.Pv(false);
			form.xE(dontQuoteBoundary);
			form.K(dontFoldHeaders);
			formFieldNames = new RCi();
			formFieldValues = new RCi();
			AddFormField("from", gwx);
			AddFormField("to", W);
			if (!g.Equals("1.4"))
			{
				AddFormField("version", g);
			}
			if (!g.Equals("1.4") && !gwy.Equals(""))
			{
				AddFormField("receipt-disposition-to", gwy);
				AddFormField("receipt-report-type", b);
			}
			AddFormField("input-format", U.J());
			int num = formFieldNames.T();
			for (int i = 0; i < num; i++)
			{
				string partHeaders = "Content-Disposition: form-data; name=\"" + (string)formFieldNames.s(i) + "\"\r\n";
				byte[] partBody = RHz.Hf((string)formFieldValues.s(i));
				ixl part = new ixl(partHeaders, 0, partBody);
				form.EW().T(part);
			}
			// The lists are cleared so the fields after the data part can reuse them without
			// repeating the first batch.
			formFieldNames.Clear();
			formFieldValues.Clear();
			// The payload must be processed before its headers and bytes are read through
			// pgpProcessor.n() and v() below.
			PrepareEdiPayload();
			string fileName = U.p();
			// A data name without a filename falls back to "edi.dat". The headers produced by the
			// OpenPGP step are appended after Content-Disposition.
			string dataHeaders = "Content-Disposition: form-data; name=\"input-data\"; filename=\"" + ((fileName.Length > 0) ? fileName : "edi.dat") + "\"\r\n" + pgpProcessor.n();
			byte[] dataBody = pgpProcessor.v();
			ixl dataPart = new ixl(dataHeaders, 0, dataBody);
			form.EW().T(dataPart);
			if (!g.Equals("1.4") && !gwy.Equals("") && gwz.Length > 0)
			{
				AddFormField("receipt-security-selection", gwz);
			}
			for (int j = 0; j < extraFormFields.T(); j++)
			{
				iCD field = (iCD)extraFormFields.v(j);
				AddFormField(field.D(), field.Y());
			}
			num = formFieldNames.T();
			for (int k = 0; k < num; k++)
			{
				string fieldHeaders = "Content-Disposition: form-data; name=\"" + (string)formFieldNames.s(k) + "\"\r\n";
				byte[] fieldBody = RHz.Hf((string)formFieldValues.s(k));
				ixl fieldPart = new ixl(fieldHeaders, 0, fieldBody);
				form.EW().T(fieldPart);
			}
			// G takes the encoded form, and the Content-Type header uses form.EY() as the
			// boundary, quoted unless DontQuoteBoundary is set.
			form.EB();
			G = form.EG();
			if (dontQuoteBoundary)
			{
				kA("Content-Type: multipart/form-data; boundary=" + form.EY());
			}
			else
			{
				kA("Content-Type: multipart/form-data; boundary=\"" + form.EY() + "\"");
			}
		}

		public void jQ()
		{
			if (!I().Equals(""))
			{
				A.c();
			}
			else
			{
				A.M();
			}
			// Missing DataFrom or DataTo raises error 651 before any data is read.
			if (D().Equals(""))
			{
				throw new RBi(651, "You must set DataFrom before posting.");
			}
			if (L().Equals(""))
			{
				throw new RBi(651, "You must set DataTo before posting.");
			}
			// The stream or file is loaded only when no bytes were given directly, and only if a
			// stream or file name is present.
			if (U.L().Length == 0 && (U.w() != null || !U.K().Equals("")))
			{
				jH();
			}
			if (U.L().Length == 0)
			{
				throw new RBi(651, "You must set GISBData before posting.");
			}
			if (D(logPayload) && U.L().Length != 0)
			{
				A.U(".dat", U.L());
			}
			// jl(null) and EX(0L) run before the body is built; jS later passes the built G to jl.
			jl(null);
			EX(0L);
			ApplyOtherHeaders();
			if (D(logStatus))
			{
				LogTransmissionInfo();
				A.I(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
			}
			BuildRequestBody();
			if (D(logStatus))
			{
				A.I(".log", "\r\n---END PROCESS OPENPGP---\r\n\r\n");
				LogEdiData();
			}
		}

		/// <summary>
		/// Finds "name=" case-insensitively and returns the text up to the next '*'; either one
		/// missing yields "". For "request-status=ok*trans-id=42*" and "trans-id", the match is at
		/// 18 and the '*' at 29, so Nv receives 27 and 29, the bounds of "42".
		/// </summary>
		private string GetReceiptField(string body, string name)
		{
			string text = body.ToLower(CultureInfo.InvariantCulture);
			int num = text.IndexOf(name.ToLower(CultureInfo.InvariantCulture) + "=", StringComparison.Ordinal);
			if (num == -1)
			{
				return "";
			}
			int num2 = text.IndexOf("*", num, StringComparison.Ordinal);
			if (num2 == -1)
			{
				return "";
			}
			return RHz.Nv(body, num + 1 + name.ToLower(CultureInfo.InvariantCulture).Length, num2);
		}

		/// <summary>
		/// With ContentTypeInReceiptPayload on, the receipt body is scanned one RHH.lag-terminated
		/// block at a time. A content-type block replaces or adds the Content-Type in C, and h is
		/// cut to what follows it. The scan ends when no separator is found.
		/// </summary>
		public void jI()
		{
			if (contentTypeInReceiptPayload)
			{
				RBV reader = new RBV(h);
				int num = reader.z(RHH.lag);
				while (num > 0)
				{
					string line = reader.jM(0, num);
					string text = ifT.R(line);
					text = text.ToLower(CultureInfo.InvariantCulture);
					if (text.Equals("content-type"))
					{
						string text2 = ifT.U(ifT.X(line));
						RCi fields = new RCi();
						ifT.U(fields, C);
						iks header = ifT.p(fields, "content-type");
						if (header != null)
						{
							header.R(text2);
						}
						else
						{
							fields.Add(new iks(text, text2));
						}
						C = ifT.D(fields);
						h = reader.fo(num + RHH.lag.Length);
						break;
					}
					reader = new RBV(reader.fo(num + RHH.lag.Length));
					num = reader.z(RHH.lag);
				}
			}
			string headerText = C;
			string text3 = C.ToLower(CultureInfo.InvariantCulture);
			// A signed receipt must use pgp-signature (else error 733) and must verify (else error
			// 732). After verification, h and the header text come from the verified content.
			if (text3.IndexOf("multipart/signed", StringComparison.Ordinal) != -1)
			{
				if (text3.IndexOf("pgp-signature", StringComparison.Ordinal) == -1)
				{
					string text4 = "The receipt was signed with a protocol other than PGP.";
					throw new RBi(733, text4);
				}
				E = "application/pgp-signature";
				pgpProcessor.w(h);
				pgpProcessor.n(C);
				try
				{
					if (D(logStatus))
					{
						A.I(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
					}
					if (!pgpProcessor.KX())
					{
						throw new RBi(732, "The signature could not be validated.");
					}
				}
				finally
				{
					if (D(logStatus))
					{
						A.I(".log", "\r\n---END PROCESS OPENPGP---\r\n");
					}
				}
				h = pgpProcessor.v();
				text3 = pgpProcessor.n().ToLower(CultureInfo.InvariantCulture);
				headerText = pgpProcessor.n();
			}
			else if (!gwy.Equals("") && !gwz.Equals(""))
			{
				throw new RBi(0, "A signed receipt was requested, but not provided.");
			}
			// The fields are parsed from the content before h is rebuilt as headers plus content.
			string body = RHz.HB(h);
			h = new RBV().U(RHz.Hf(headerText)).U(h).h();
			Q = GetReceiptField(body, "request-status");
			gxc = GetReceiptField(body, "trans-id");
			// Any status other than "ok", compared case-insensitively, raises error 662 with the
			// reported status.
			if (!Q.ToLower(CultureInfo.InvariantCulture).Equals("ok"))
			{
				throw new RBi(662, "Bad request status reported by server: " + Q);
			}
		}

		/// <summary>
		/// Builds the request with jQ, posts G to KP() and processes the receipt. Only RBi errors
		/// are recorded in gxl and the logs before being rethrown.
		/// </summary>
		public void jS()
		{
			jQ();
			try
			{
				jl(G);
				if (D(logRequest))
				{
					A.U(".req", jc("POST"));
					A.U(".req", G);
				}
				try
				{
					T(KP());
				}
				finally
				{
					C = dw();
					h = dC();
					if (!RHz.Lx(C) || (h != null && h.Length != 0))
					{
						if (D(logReceipt))
						{
							A.I(".receipt", dv());
							A.I(".receipt", "\r\n\r\n");
							A.I(".receipt", C);
							A.I(".receipt", RHH.d);
							A.U(".receipt", h);
						}
					}
				}
				if (D(logStatus))
				{
					A.I(".log", "\r\n---END RESPONSE---\r\n");
				}
				jI();
				LogSuccess();
			}
			catch (RBi ex)
			{
				gxl = gxl + "[GISBSender] ERROR: " + ex.T() + RHH.d;
				if (D(logStatus))
				{
					A.I(".log", "\r\n\r\nFAILURE: " + ex.T() + RHH.d);
				}
				if (D(logErrors))
				{
					A.I(".err", "FAILURE: " + ex.T() + RHH.d);
				}
				throw ex;
			}
		}

		/// <summary>
		/// Builds the request and writes it to fileName instead of posting it. The HTTP headers are
		/// written first when IncludeHeaders is on; otherwise they are kept for the MessageHeaders
		/// setting. Any failure is logged and rethrown as RBi 1224, and the file is closed in
		/// finally.
		/// </summary>
		private void PostToFile(string fileName)
		{
			jQ();
			RCB output = null;
			try
			{
				output = new RCB(new RBz(fileName));
				if (includeHeaders)
				{
					output.PC(jc("POST"));
				}
				else
				{
					messageHeaders = base.o("POST");
				}
				output.EN(G, 0, G.Length);
			}
			catch (Exception ex)
			{
				gxl = gxl + "[GISBSender] ERROR: " + RBi.U(ex) + RHH.d;
				if (D(logStatus))
				{
					A.I(".log", "\r\n\r\nFAILURE: " + RBi.U(ex) + RHH.d);
				}
				if (D(logErrors))
				{
					A.I(".err", "FAILURE: " + RBi.U(ex) + RHH.d);
				}
				throw new RBi(1224, RBi.U(ex));
			}
			finally
			{
				try
				{
					output?.tG();
				}
				catch (IOException)
				{
				}
			}
		}

		private void LoadReceiptFile(string fileName)
		{
			RCD input = null;
			RBV buffer = new RBV();
			try
			{
				input = new RCH(fileName);
				byte[] array = new byte[4096];
				int num = input.kP(array);
				while (num > 0)
				{
					buffer.X(array, 0, num);
					num = input.kP(array);
				}
			}
			catch (RBi ex)
			{
				throw ex;
			}
			catch (Exception ex2)
			{
				throw new RBi(RHH.X, "Failed to process Receipt file (" + RBi.U(ex2) + ").");
			}
			finally
			{
				if (input != null)
				{
					try
					{
						input.tG();
						input = null;
					}
					catch (Exception)
					{
					}
				}
			}
			// Everything before the first RHH.lag becomes the header text C and the rest becomes
			// h. A separator at 0 gives empty headers; no separator raises an error.
			int separator = buffer.z(RHH.lag);
			if (separator >= 0)
			{
				C = RHz.HD(buffer.f(0, separator));
				h = buffer.fo(separator + RHH.lag.Length);
				return;
			}
			throw new RBi(RHH.X, "Cannot find headers separator(CRLFCRLF) of Receipt file.");
		}
	}
}
