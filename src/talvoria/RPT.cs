/*
 * Runs message operations over one input and one output: encrypt, sign, sign and encrypt, decrypt,
 * verify, decrypt and verify, inspect, and reading signer info. Each public entry point passes an
 * operation code to Process. Process lets hW choose the input and output and prepare the log file,
 * runs the operation method, and then lets hs close what hW opened and collect output written to
 * memory. Encrypting and signing set up an RPe from the fields and copy its stream out through
 * WriteOutput in SMIME, PEM or DER form. Decoding operations set up an RPD or RPY and copy results
 * back into fields, while QZ exposes many fields as named string settings.
 */
namespace talvoria;
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

internal sealed class RPT : RHH, ROl, ROO
{
	public const int L = 0;

	public const int b = 1;

	public const int y = 2;

	/// <summary>
	/// Codes stored in currentOperation and read by BuildInternalHeaders; the entry points and the
	/// switch in Process use the literal values 0 to 8 rather than these names.
	/// </summary>
	private const int OperationNone = 0;

	private const int OperationEncrypt = 1;

	private const int OperationSign = 2;

	private const int OperationSignAndEncrypt = 3;

	private const int OperationDecrypt = 4;

	private const int OperationVerify = 5;

	private const int OperationDecryptAndVerify = 6;

	private const int OperationInspect = 7;

	private const int OperationReadSignerInfo = 8;

	/// <summary>
	/// Set by hW only when it opened the input itself rather than using the caller's stream; the
	/// error path in Process closes the input only in that case.
	/// </summary>
	private bool inputStreamOwned;

	private bool outputStreamOwned;

	/// <summary>
	/// Set by ApplyOutputFormat before each encrypting or signing run: true for PEM, false for DER,
	/// and unchanged for SMIME, since sI does not reset it.
	/// </summary>
	private bool useBase64 = true;

	private bool detachedSignature;

	private bool generateSignatureTimestamp = true;

	private bool alternatePadding;

	private bool wrapDigestInfo = true;

	private bool signerFlag;

	private bool requireOaep;

	private bool processingFlag;

	private bool requirePss;

	private bool compressBeforeSign;

	private bool includeHeaders = true;

	private bool overwrite = true;

	private bool useRandomFilling = true;

	/// <summary>
	/// Recomputed by BuildInternalHeaders before every signing run and then passed to RPe.
	/// </summary>
	private bool contentAlreadyEncoded;

	private bool useAlgorithmOids;

	private bool includeInternalHeaders = true;

	private iTs signerCertificate;

	private RCi certificates = new RCi();

	private RCi recipientCertificates = new RCi();

	private RCi signerCertificates = new RCi();

	private string oaepRsaHashAlgorithm = "sha256";

	private string oaepMgf1HashAlgorithm = "";

	private string oaepParams = "";

	private string contentTypeOid = "1.2.840.113549.1.7.1";

	private string signatureTimestamp = "";

	private string encryptionAlgorithm = "";

	private string signingAlgorithm = "";

	/// <summary>
	/// 0 is SMIME, 1 PEM and 2 DER, as mapped by IJ and sl; the constructor calls sI, which stores
	/// 0, so the initializer's 1 never survives construction.
	/// </summary>
	private int outputFormat = 1;

	/// <summary>
	/// Sign and SignAndEncrypt turn 0, 1 and 2 into the pair TW/Tm as false/false, true/false and
	/// true/true; any other value sets neither.
	/// </summary>
	private int certificateIncludeMode = 1;

	private string cspName = "";

	private int currentOperation = 0;

	private int signerInfoType = 0;

	private int recipientInfoType = 0;

	private int logLevel = 1;

	private string recipientCert = "";

	private string recipientCertFile = "";

	private RCD inputStream;

	private RCD outputStream;

	private ROP eventSink;

	private string inputFile;

	private byte[] inputData;

	private string outputFile;

	private byte[] outputData;

	private string inputMessageHeaders = "";

	private RCD activeInput;

	private RCD activeOutput;

	/// <summary>
	/// When a detached signature arrives as bytes, hW moves the resolved content here and reads the
	/// signature itself as activeInput; hs closes it.
	/// </summary>
	private RCD detachedContent;

	private bool closeInputStreamAfterProcess;

	private bool closeOutputStreamAfterProcess;

	/// <summary>
	/// BuildInternalHeaders replaces this only when it has headers to add, so otherwise the
	/// previous text stays until sI clears it.
	/// </summary>
	private string internalHeaders = "";

	private string outputMessageHeaders = "";

	private string inputContentType = "";

	private string inputContentTransferEncoding = "";

	private string logFileName = "";

	private string logDirectory = "";

	private string logFilePath = "";

	private byte[] detachedSignatureData = RHH.kzw;

	/// <summary>
	/// Non-null only while Verify runs, so that c can hand newly added signer certificates to the
	/// running verifier.
	/// </summary>
	private RPD verifier;

	public RPT(object aa, object ab): base(ab)
	{
		if (aa is ROP value)
		{
			eventSink = value;
		}
		sI();
	}

	/// <summary>
	/// Gets or sets a named setting: for each matched name, one branch returns the current value as
	/// a string, and the other stores the value taken from aa and returns an empty string.
	/// Unmatched names, and setting UseFIPSCompliantAPI, go to the base implementation.
	/// </summary>
	protected internal override string QZ(RHB aa)
	{
		// Rejected whenever base.T() is false, the same condition under which UsesCryptoApi
		// returns true.
		if (aa.w("GenerateSignatureTimestamp"))
		{
			if (!base.T())
			{
				throw new RBi(ROY.D, "Generating timestamps is not configurable when using the Crypto API.");
			}
			if (aa.T())
			{
				return generateSignatureTimestamp.ToString() ?? "";
			}
			generateSignatureTimestamp = aa.U();
			return "";
		}
		if (aa.w("CloseInputStreamAfterProcess"))
		{
			if (aa.T())
			{
				return closeInputStreamAfterProcess.ToString() ?? "";
			}
			closeInputStreamAfterProcess = aa.U();
			return "";
		}
		if (aa.w("CloseOutputStreamAfterProcess"))
		{
			if (aa.T())
			{
				return closeOutputStreamAfterProcess.ToString() ?? "";
			}
			closeOutputStreamAfterProcess = aa.U();
			return "";
		}
		if (aa.w("CompressBeforeSign"))
		{
			if (aa.T())
			{
				return compressBeforeSign.ToString() ?? "";
			}
			compressBeforeSign = aa.U();
			return "";
		}
		if (aa.w("ContentTypeOID"))
		{
			if (aa.T())
			{
				return contentTypeOid;
			}
			contentTypeOid = aa.e();
			return "";
		}
		if (aa.w("IncludeHeaders"))
		{
			if (aa.T())
			{
				return includeHeaders.ToString() ?? "";
			}
			includeHeaders = aa.U();
			return "";
		}
		if (aa.w("IncludeInternalHeaders"))
		{
			if (aa.T())
			{
				return includeInternalHeaders.ToString() ?? "";
			}
			includeInternalHeaders = aa.U();
			return "";
		}
		if (aa.w("InputContentType"))
		{
			if (aa.T())
			{
				return inputContentType ?? "";
			}
			inputContentType = aa.e();
			return "";
		}
		if (aa.w("InputContentTransferEncoding"))
		{
			if (aa.T())
			{
				return inputContentTransferEncoding ?? "";
			}
			inputContentTransferEncoding = aa.e();
			return "";
		}
		if (aa.w("InputMessageHeaders"))
		{
			if (aa.T())
			{
				return inputMessageHeaders;
			}
			inputMessageHeaders = aa.e();
			return "";
		}
		if (aa.w("LogDirectory"))
		{
			if (aa.T())
			{
				return logDirectory;
			}
			logDirectory = aa.e();
			return "";
		}
		if (aa.w("LogFileName"))
		{
			if (aa.T())
			{
				return logFileName;
			}
			logFileName = aa.e();
			return "";
		}
		if (aa.w("LogLevel"))
		{
			if (aa.T())
			{
				return logLevel.ToString() ?? "";
			}
			logLevel = aa.D();
			return "";
		}
		if (aa.w("OutputMessageHeaders"))
		{
			if (aa.T())
			{
				return outputMessageHeaders;
			}
			outputMessageHeaders = aa.e();
			return "";
		}
		if (aa.w("OAEPRSAHashAlgorithm"))
		{
			if (aa.T())
			{
				return ss() ?? "";
			}
			IP(aa.e());
			return "";
		}
		if (aa.w("OAEPMGF1HashAlgorithm"))
		{
			if (aa.T())
			{
				return sh() ?? "";
			}
			II(aa.e());
			return "";
		}
		if (aa.w("OAEPParams"))
		{
			if (aa.T())
			{
				return sp() ?? "";
			}
			Iw(aa.e());
			return "";
		}
		if (aa.w("RecipientCert"))
		{
			if (aa.T())
			{
				return recipientCert;
			}
			recipientCert = aa.e();
			return "";
		}
		if (aa.w("RecipientCertFile"))
		{
			if (aa.T())
			{
				return recipientCertFile;
			}
			recipientCertFile = aa.e();
			return "";
		}
		if (aa.w("RecipientInfoType"))
		{
			if (aa.T())
			{
				return recipientInfoType.ToString() ?? "";
			}
			recipientInfoType = aa.D();
			return "";
		}
		if (aa.w("RequireOAEP"))
		{
			if (aa.T())
			{
				return requireOaep.ToString() ?? "";
			}
			requireOaep = aa.U();
			return "";
		}
		if (aa.w("RequirePSS"))
		{
			if (aa.T())
			{
				return requirePss.ToString() ?? "";
			}
			requirePss = aa.U();
			return "";
		}
		if (aa.w("SignatureTimeStamp"))
		{
			if (aa.T())
			{
				return signatureTimestamp;
			}
			signatureTimestamp = aa.e();
			return "";
		}
		if (aa.w("SignerInfoType"))
		{
			if (aa.T())
			{
				return signerInfoType.ToString() ?? "";
			}
			signerInfoType = aa.D();
			return "";
		}
		if (aa.w("UseAlgorithmOIDs"))
		{
			if (aa.T())
			{
				return useAlgorithmOids.ToString() ?? "";
			}
			useAlgorithmOids = aa.U();
			return "";
		}
		if (aa.w("UseRandomFilling"))
		{
			if (aa.T())
			{
				return useRandomFilling.ToString() ?? "";
			}
			useRandomFilling = aa.U();
			return "";
		}
		if (aa.w("WrapDigestInfo"))
		{
			if (aa.T())
			{
				return wrapDigestInfo.ToString() ?? "";
			}
			wrapDigestInfo = aa.U();
			return "";
		}
		// UseCryptoAPI and UseInternalSecurityAPI mirror each other: they pass opposite values to
		// the same setter e and report opposite readings of base.T().
		if (aa.w("UseCryptoAPI"))
		{
			if (!aa.T())
			{
				e(!aa.U());
				return "";
			}
			return (!base.T()).ToString() ?? "";
		}
		// Unlike the timestamp setting, CSP is rejected when base.T() is true, for both reading
		// and writing.
		if (aa.w("CSP"))
		{
			if (base.T())
			{
				throw new RBi(ROY.D, "Getting the CSP is not available when not using the Crypto API.");
			}
			if (!aa.T())
			{
				K(aa.w());
				return "";
			}
			return o();
		}
		if (aa.w("UseInternalSecurityAPI"))
		{
			if (!aa.T())
			{
				e(aa.U());
				return "";
			}
			return base.T().ToString() ?? "";
		}
		if (aa.w("UseFIPSCompliantAPI"))
		{
			if (!aa.T())
			{
				return base.QZ(aa);
			}
			return RHH.lak.ToString() ?? "";
		}
		return base.QZ(aa);
	}

	public void I(RCD aa)
	{
		inputStream = aa;
	}

	public void w(RCD aa)
	{
		outputStream = aa;
	}

	public void T(int aa, string ab, string ac, string ad)
	{
		iTs value = new iTs(aa, ab, ac, ad);
		certificates.Add(value);
	}

	/// <summary>
	/// When a Verify is running, the whole updated collection is pushed to the verifier, so
	/// certificates added during verification reach it.
	/// </summary>
	public void c(byte[] aa)
	{
		iTs value = new iTs(aa);
		signerCertificates.Add(value);
		if (verifier != null)
		{
			verifier.JO(signerCertificates);
		}
	}

	/// <summary>
	/// The parameterless entry points below run Process with 1 encrypt, 2 sign, 3 sign and encrypt,
	/// 4 decrypt, 6 decrypt and verify, 5 verify, 0 reset, 7 inspect and 8 read signer info.
	/// </summary>
	public void s()
	{
		Process(1);
	}

	public void h()
	{
		Process(2);
	}

	public void p()
	{
		Process(3);
	}

	public void e()
	{
		Process(4);
	}

	public void f()
	{
		Process(6);
	}

	public void D()
	{
		Process(5);
	}

	public void J()
	{
		Process(0);
	}

	public void B()
	{
		Process(7);
	}

	public void n()
	{
		Process(8);
	}

	public void J(bool aa)
	{
		detachedSignature = aa;
	}

	public bool M()
	{
		return detachedSignature;
	}

	public void g(byte[] aa)
	{
		detachedSignatureData = aa;
	}

	public byte[] a()
	{
		return detachedSignatureData;
	}

	public void v(string aa)
	{
		encryptionAlgorithm = aa;
	}

	public string I()
	{
		return encryptionAlgorithm;
	}

	public void M(RCi aa)
	{
		certificates = aa;
	}

	public RCi T()
	{
		return certificates;
	}

	public void e(RCi aa)
	{
		recipientCertificates = aa;
	}

	public RCi R()
	{
		return recipientCertificates;
	}

	public void s(RCi aa)
	{
		signerCertificates = aa;
	}

	public RCi X()
	{
		return signerCertificates;
	}

	/// <summary>
	/// Uppercases with the invariant culture and then passes the result through RHz.L and ROT.c, so
	/// U returns that converted form rather than the argument.
	/// </summary>
	public void h(string aa)
	{
		signingAlgorithm = ROT.c(RHz.L(aa.ToUpper(System.Globalization.CultureInfo.InvariantCulture)));
	}

	public string U()
	{
		return signingAlgorithm;
	}

	protected internal string o()
	{
		return cspName;
	}

	protected internal void K(string aa)
	{
		cspName = aa;
	}

	public bool K()
	{
		return signerFlag;
	}

	public void o(bool aa)
	{
		signerFlag = aa;
	}

	public bool sW()
	{
		return alternatePadding;
	}

	public void R(bool aa)
	{
		alternatePadding = aa;
	}

	public void IP(string aa)
	{
		oaepRsaHashAlgorithm = aa;
	}

	public string ss()
	{
		return oaepRsaHashAlgorithm;
	}

	public void II(string aa)
	{
		oaepMgf1HashAlgorithm = aa;
	}

	public string sh()
	{
		return oaepMgf1HashAlgorithm;
	}

	public void Iw(string aa)
	{
		oaepParams = aa;
	}

	public string sp()
	{
		return oaepParams;
	}

	public void Ic(bool aa)
	{
		processingFlag = aa;
	}

	public bool se()
	{
		return processingFlag;
	}

	public void Ix(int aa)
	{
		certificateIncludeMode = aa;
	}

	public int sf()
	{
		return certificateIncludeMode;
	}

	public void Iu(bool aa)
	{
		overwrite = aa;
	}

	public bool sD()
	{
		return overwrite;
	}

	/// <summary>
	/// Any text other than the three names throws and leaves the current format unchanged.
	/// </summary>
	public void IJ(string aa)
	{
		aa = aa.Trim();
		if (RHz.It(aa, "SMIME"))
		{
			outputFormat = 0;
			return;
		}
		if (RHz.It(aa, "PEM"))
		{
			outputFormat = 1;
			return;
		}
		if (RHz.It(aa, "DER"))
		{
			outputFormat = 2;
			return;
		}
		throw new RBi(ROY.y, "invalid format,  it should be in the format of 'SMIME', 'PEM' or 'DER' ");
	}

	public string sl()
	{
		if (outputFormat == 0)
		{
			return "SMIME";
		}
		if (outputFormat == 1)
		{
			return "PEM";
		}
		if (outputFormat == 2)
		{
			return "DER";
		}
		return "";
	}

	public void Ig(bool aa)
	{
		wrapDigestInfo = aa;
	}

	public bool sV()
	{
		return wrapDigestInfo;
	}

	public void Iy(iTs aa)
	{
		signerCertificate = aa;
	}

	public iTs sJ()
	{
		return signerCertificate;
	}

	public override void FG(int aa, string ab)
	{
		if (eventSink != null)
		{
			eventSink.tA(aa, ab);
		}
	}

	public void AA(string aa, string ab, string ac, string ad)
	{
		if (eventSink != null)
		{
			eventSink.Cj(aa, ab, ac, ad);
		}
	}

	public void AN(string aa, string ab, string ac, byte[] ad)
	{
		if (eventSink != null)
		{
			eventSink.CZ(aa, ab, ac, ad);
		}
	}

	public int OW()
	{
		return logLevel;
	}

	/// <summary>
	/// Goes to the event sink, and also to the .log file when a log directory is set, only if level
	/// is at most logLevel; with logLevel 1, levels 0 and 1 pass and level 2 is dropped. The file
	/// line holds iGj.K(), the level, the category and the message, ending in CRLF.
	/// </summary>
	public void Ej(int aa, string ab, string ac)
	{
		if (logLevel >= aa && eventSink != null)
		{
			eventSink.Cy(aa, ab, ac);
		}
		if (logLevel >= aa && !RHz.Lx(logDirectory))
		{
			byte[] bb = RHz.Hr(RBx.Jd("[%s] [%d] [%s] %s\r\n", new object[] { iGj.K(), aa, ac, ab }));
			WriteLogFile(".log", bb, 0, bb.Length);
		}
	}

	/// <summary>
	/// Writes raw bytes to the log path with the given suffix; rr forwards here unchanged.
	/// </summary>
	public void rO(string aa, byte[] ab, int ac, int ad)
	{
		WriteLogFile(aa, ab, ac, ad);
	}

	public void rr(string aa, byte[] ab, int ac, int ad)
	{
		rO(aa, ab, ac, ad);
	}

	public bool Ot()
	{
		return true;
	}

	/// <summary>
	/// Does nothing without a log directory. Failures while opening or writing are reported as
	/// event 304 through FG instead of being thrown, and a failure while closing is ignored.
	/// </summary>
	private void WriteLogFile(string suffix, byte[] data, int offset, int count)
	{
		if (RHz.Lx(logDirectory))
		{
			return;
		}
		RCB rCB = null;
		try
		{
			rCB = new RCB(logFilePath + suffix, true);
			rCB.EN(data, offset, count);
			rCB.AV();
		}
		catch (Exception ex)
		{
			string bb = "Unable to write log file " + logFilePath + ": " + RBi.U(ex);
			FG(304, bb);
		}
		finally
		{
			if (rCB != null)
			{
				try
				{
					rCB.tG();
				}
				catch (Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// Creates the log directory with a trailing separator and sets logFilePath, naming the file
	/// from the timestamp pattern when LogFileName is empty. If the plain .log name fails the
	/// w()/bI() test, the suffixes -2 to -2000 are tried; if dir/run.log fails and dir/run-2.log
	/// passes, logFilePath becomes dir/run-2.
	/// </summary>
	private void InitializeLogFile()
	{
		if (RHz.Lx(logDirectory))
		{
			return;
		}
		string text = "";
		try
		{
			text = new RBz(logDirectory).bb();
			if (!text.EndsWith(RBz.e_.ToString() ?? "", StringComparison.Ordinal))
			{
				text += RBz.e_.ToString();
			}
			RBz rBz = new RBz(text);
			rBz.bS();
		}
		catch (Exception ex)
		{
			string text2 = "Cannot create log directory \"" + text + "\": " + RBi.U(ex);
			throw new RBi(RHH.O, text2);
		}
		string text3 = logFileName;
		string ac = "yyyy-MM-dd-HH-mm-ss-fff";
		if (RHz.Lx(text3))
		{
			text3 = iGj.f(ac);
		}
		text3 = text + text3;
		lock (base.r)
		{
			RBz rBz2 = new RBz(text3 + ".log");
			try
			{
				if (rBz2.w() || !rBz2.bI())
				{
					int num = 2;
					bool flag = false;
					for (; num <= 2000; num++)
					{
						rBz2 = new RBz(text3 + "-" + num + ".log");
						if (!rBz2.w() && rBz2.bI())
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						string text4 = "Cannot create log file in directory \"" + text + "\": access denied or too many duplicate logs detected.";
						throw new RBi(RHH.O, text4);
					}
					text3 = text3 + "-" + num;
				}
			}
			catch (IOException ex2)
			{
				string text5 = "Cannot create log file in directory \"" + text + "\": " + RBi.U(ex2);
				throw new RBi(RHH.O, text5);
			}
		}
		logFilePath = text3;
	}

	public void IA(string aa)
	{
		inputFile = aa;
	}

	public string sB()
	{
		return inputFile;
	}

	public void Iv(byte[] aa)
	{
		inputData = aa;
	}

	public byte[] sn()
	{
		return inputData;
	}

	public void IF(string aa)
	{
		outputFile = aa;
	}

	public string sM()
	{
		return outputFile;
	}

	public void IQ(byte[] aa)
	{
		outputData = aa;
	}

	public byte[] sa()
	{
		return outputData;
	}

	/// <summary>
	/// Resets state for the next message: SMIME format, 3DES and SHA256 set through the normal
	/// setters, e(true), and empty inputs, outputs and internal headers. The signer certificates,
	/// logging settings and most flags keep their values.
	/// </summary>
	public void sI()
	{
		currentOperation = 0;
		detachedSignature = false;
		detachedSignatureData = RHH.kzw;
		inputData = RHH.kzw;
		outputData = RHH.kzw;
		recipientCertificates.Clear();
		certificates.Clear();
		e(true);
		v("3DES");
		h("SHA256");
		inputFile = "";
		outputFile = "";
		internalHeaders = "";
		closeOutputStreamAfterProcess = false;
		closeInputStreamAfterProcess = false;
		useRandomFilling = true;
		overwrite = true;
		outputFormat = 0;
		detachedContent = null;
	}

	/// <summary>
	/// Reset (code 0) returns after sI and never touches streams; every other code opens them
	/// through hW first and releases them through hs after success. An RBi from the operation
	/// closes only the streams hW opened and is rethrown, skipping hs and leaving currentOperation
	/// set. Exceptions of other types pass through without this cleanup.
	/// </summary>
	private void Process(int operation)
	{
		currentOperation = operation;
		if (operation != 0)
		{
			hW();
		}
		try
		{
			switch (operation)
			{
			case 0:
				sI();
				return;
			case 1:
				Encrypt();
				break;
			case 2:
				Sign();
				break;
			case 3:
				SignAndEncrypt();
				break;
			case 4:
				Decrypt();
				break;
			case 5:
				Verify();
				break;
			case 6:
				DecryptAndVerify();
				break;
			case 7:
				InspectMessage();
				break;
			case 8:
				ReadSignerInfo();
				break;
			}
		}
		catch (RBi value)
		{
			try
			{
				if (inputStreamOwned)
				{
					activeInput.tG();
					activeInput = null;
				}
				if (outputStreamOwned)
				{
					activeOutput.tG();
					activeOutput = null;
				}
			}
			catch (Exception)
			{
			}
			throw value;
		}
		hs();
		currentOperation = 0;
	}

	private void ApplyOutputFormat()
	{
		if (outputFormat == 1)
		{
			useBase64 = true;
		}
		else if (outputFormat == 2)
		{
			useBase64 = false;
		}
	}

	/// <summary>
	/// Copies the operation's stream to output in 64 KiB chunks until kP returns zero or less. For
	/// SMIME with includeHeaders, the headers are written first and outputMessageHeaders is
	/// cleared; otherwise they stay readable as a setting. Only PEM gets the BEGIN/END CMS framing
	/// lines.
	/// </summary>
	private void WriteOutput(RCD input, RCD output, int format, string headers)
	{
		outputMessageHeaders = headers;
		Ej(1, "Using format: " + sl(), "INFO");
		if (includeHeaders && format == 0)
		{
			output.PC(RHz.Ho(headers));
			outputMessageHeaders = "";
		}
		else if (format == 1)
		{
			output.PC(RHz.Ho("-----BEGIN CMS-----\r\n"));
		}
		int num = 0;
		byte[] ac2 = new byte[65536];
		while ((num = input.kP(ac2)) > 0)
		{
			output.EN(ac2, 0, num);
		}
		if (format == 1)
		{
			output.PC(RHz.Ho("\r\n-----END CMS-----\r\n"));
		}
	}

	/// <summary>
	/// Needs at least one recipient certificate with a non-empty xx(). It builds the internal
	/// headers, which are passed to RPe only when includeInternalHeaders is set, and sends the
	/// result to the output with RPe's hx() headers. An IOException becomes RBi with code ROY.y.
	/// </summary>
	private void Encrypt()
	{
		ApplyOutputFormat();
		if (UsesCryptoApi())
		{
			return;
		}
		It(recipientCertificates);
		BuildInternalHeaders();
		RPe rPe = new RPe(base.r);
		rPe.p(encryptionAlgorithm);
		rPe.T(recipientCertificates);
		rPe.TE(alternatePadding);
		rPe.Tc(ss());
		rPe.Tb(sh());
		rPe.TN(sp());
		rPe.To(this);
		rPe.X(recipientInfoType);
		RCD rCD = rPe.o(activeInput, true, processingFlag, false, includeInternalHeaders ? internalHeaders : "", useBase64, 0);
		try
		{
			WriteOutput(rCD, activeOutput, outputFormat, rPe.hx());
		}
		catch (IOException ex)
		{
			throw new RBi(ROY.y, "Unable to encrypt stream(" + RBi.U(ex, true) + ").");
		}
	}

	/// <summary>
	/// Validates the signing certificates rather than the recipients; compared with Encrypt, the
	/// first and second booleans passed to o are swapped.
	/// </summary>
	private void Sign()
	{
		ApplyOutputFormat();
		if (UsesCryptoApi())
		{
			return;
		}
		It(certificates);
		BuildInternalHeaders();
		RPe rPe = new RPe(base.r);
		rPe.Tj(!useBase64);
		rPe.L(signerInfoType);
		rPe.o(certificates);
		rPe.c(signerCertificate);
		rPe.TY(detachedSignature);
		rPe.TS(generateSignatureTimestamp);
		rPe.TG(signingAlgorithm);
		rPe.v(contentTypeOid);
		rPe.a(outputFormat);
		if (certificateIncludeMode == 0)
		{
			rPe.TW(false);
			rPe.Tm(false);
		}
		else if (certificateIncludeMode == 1)
		{
			rPe.TW(true);
			rPe.Tm(false);
		}
		else if (certificateIncludeMode == 2)
		{
			rPe.TW(true);
			rPe.Tm(true);
		}
		rPe.Tu(wrapDigestInfo);
		rPe.TH(signerFlag);
		rPe.TE(alternatePadding);
		rPe.TT(contentAlreadyEncoded);
		rPe.Ti(compressBeforeSign);
		rPe.To(this);
		RCD rCD = rPe.o(activeInput, false, processingFlag, true, includeInternalHeaders ? internalHeaders : "", useBase64, 0);
		try
		{
			WriteOutput(rCD, activeOutput, outputFormat, rPe.hx());
		}
		catch (IOException ex)
		{
			throw new RBi(ROY.y, "Unable to sign stream(" + RBi.U(ex, true) + ").");
		}
	}

	/// <summary>
	/// Passes both the signing and the encryption options, with true for both booleans to o; It
	/// checks only the recipient collection beforehand.
	/// </summary>
	private void SignAndEncrypt()
	{
		ApplyOutputFormat();
		if (UsesCryptoApi())
		{
			return;
		}
		It(recipientCertificates);
		BuildInternalHeaders();
		RPe rPe = new RPe(base.r);
		rPe.Tj(!useBase64);
		rPe.o(certificates);
		rPe.c(signerCertificate);
		rPe.TY(detachedSignature);
		rPe.p(encryptionAlgorithm);
		rPe.TS(generateSignatureTimestamp);
		rPe.TG(signingAlgorithm);
		rPe.v(contentTypeOid);
		rPe.a(outputFormat);
		if (certificateIncludeMode == 0)
		{
			rPe.TW(false);
			rPe.Tm(false);
		}
		else if (certificateIncludeMode == 1)
		{
			rPe.TW(true);
			rPe.Tm(false);
		}
		else if (certificateIncludeMode == 2)
		{
			rPe.TW(true);
			rPe.Tm(true);
		}
		rPe.T(recipientCertificates);
		rPe.TE(alternatePadding);
		rPe.Tc(ss());
		rPe.Tb(sh());
		rPe.TN(sp());
		rPe.Tu(wrapDigestInfo);
		rPe.TH(signerFlag);
		rPe.TT(contentAlreadyEncoded);
		rPe.Ti(compressBeforeSign);
		rPe.To(this);
		rPe.X(recipientInfoType);
		RCD rCD = rPe.o(activeInput, true, processingFlag, true, includeInternalHeaders ? internalHeaders : "", useBase64, 0);
		try
		{
			WriteOutput(rCD, activeOutput, outputFormat, rPe.hx());
		}
		catch (IOException ex)
		{
			throw new RBi(ROY.y, "Unable to encrypt stream (" + RBi.U(ex, true) + ").");
		}
	}

	/// <summary>
	/// Uses inputMessageHeaders unless HasMimeHeaders finds a header block at the start, which Ie
	/// then reads off and uses instead. The first entry of certificates goes to RPD, whether or not
	/// it is one It counted. After parsing, encryptionAlgorithm is set from rPD.z(), and an RBi
	/// with code ROY.C is thrown when sK() is true.
	/// </summary>
	private void Decrypt()
	{
		string ii = inputMessageHeaders;
		if (HasMimeHeaders())
		{
			ii = Ie(activeInput);
		}
		It(certificates);
		if (!UsesCryptoApi())
		{
			RPD rPD = new RPD((ROl)this, base.r, activeOutput);
			rPD.Ju(useRandomFilling);
			rPD.w(true);
			rPD.JL(requireOaep);
			rPD.JE(requirePss);
			rPD.Y((iTs)certificates.s(0));
			rPD.JM(recipientCert);
			rPD.JY(recipientCertFile);
			rPD.v((ROO)this);
			rPD.L(ii, activeInput);
			v(rPD.z());
			if (rPD.sK())
			{
				throw new RBi(ROY.C, "Unable to decrypt message.");
			}
		}
	}

	/// <summary>
	/// Header text defaults to empty here, unlike Decrypt. On success the output headers,
	/// signatureTimestamp and signerCertificates are taken from the verifier. Any failure is
	/// rethrown as an RBi: an RBi with code ROY.B keeps that code, and every other failure gets
	/// ROY.k.
	/// </summary>
	private void Verify()
	{
		string ii = "";
		if (HasMimeHeaders())
		{
			ii = Ie(activeInput);
		}
		if (UsesCryptoApi())
		{
			return;
		}
		try
		{
			verifier = new RPD((ROl)this, base.r, activeOutput);
			verifier.Jx(true);
			verifier.JL(requireOaep);
			verifier.JE(requirePss);
			verifier.JO(signerCertificates);
			verifier.Js(detachedContent);
			verifier.v((ROO)this);
			verifier.h(processingFlag);
			verifier.L(ii, activeInput);
			outputMessageHeaders = verifier.se();
			signatureTimestamp = verifier.sp();
			signerCertificates = verifier.sI();
		}
		catch (Exception value)
		{
			if (value is RBi)
			{
				int num = ((RBi)value).U();
				if (num != ROY.B)
				{
					num = ROY.k;
				}
				throw new RBi(num, "Unable to verify signature: " + RBi.U(value));
			}
			throw new RBi(ROY.k, "Unable to verify signature: " + RBi.U(value));
		}
		finally
		{
			verifier = null;
		}
	}

	/// <summary>
	/// Uses the Decrypt and Verify setups on one RPD; signerCertificates is copied before the sK()
	/// check, so it is updated even when decryption then throws.
	/// </summary>
	private void DecryptAndVerify()
	{
		string ii = "";
		if (HasMimeHeaders())
		{
			ii = Ie(activeInput);
		}
		if (UsesCryptoApi())
		{
			return;
		}
		It(certificates);
		RPD rPD = new RPD((ROl)this, base.r, activeOutput);
		rPD.Ju(useRandomFilling);
		rPD.w(true);
		rPD.Jx(true);
		rPD.JL(requireOaep);
		rPD.JE(requirePss);
		rPD.Y((iTs)certificates.s(0));
		rPD.JM(recipientCert);
		rPD.JY(recipientCertFile);
		rPD.JO(signerCertificates);
		rPD.v((ROO)this);
		rPD.h(processingFlag);
		rPD.L(ii, activeInput);
		v(rPD.z());
		signerCertificates = rPD.sI();
		if (rPD.sK())
		{
			throw new RBi(ROY.C, "Unable to decrypt message.");
		}
	}

	/// <summary>
	/// Header text is empty unless a header block is found at the start; useAlgorithmOids is passed
	/// to RPY.
	/// </summary>
	private void InspectMessage()
	{
		string ii = "";
		if (HasMimeHeaders())
		{
			ii = Ie(activeInput);
		}
		RPY rPY = new RPY(this);
		rPY.T(useAlgorithmOids);
		rPY.B(ii, activeInput);
	}

	/// <summary>
	/// Sets up RPD without certificates or the OAEP/PSS requirements, calls c(true), and reads back
	/// only signerCertificates.
	/// </summary>
	private void ReadSignerInfo()
	{
		string ii = inputMessageHeaders;
		if (HasMimeHeaders())
		{
			ii = Ie(activeInput);
		}
		RPD rPD = new RPD((ROl)this, base.r, activeOutput);
		rPD.Jx(true);
		rPD.v((ROO)this);
		rPD.h(processingFlag);
		rPD.c(true);
		rPD.L(ii, activeInput);
		signerCertificates = rPD.sI();
	}

	private bool UsesCryptoApi()
	{
		if (!base.T())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Fails with error 10289 when the output would be an existing file and Overwrite is false.
	/// Input is the caller's stream if set, otherwise the input file, otherwise inputData in
	/// memory; output likewise falls back from the caller's stream to the output file to an
	/// in-memory RCQ. hW marks the streams it created as owned, and prepares the log file last.
	/// </summary>
	protected internal void hW()
	{
		if (outputStream == null && outputFile.Length > 0 && !overwrite && new RBz(outputFile).w())
		{
			throw new RBi(10289, "OutputFile already exists and Overwrite is False.");
		}
		inputStreamOwned = (outputStreamOwned = false);
		activeInput = inputStream;
		if (activeInput == null)
		{
			if (inputFile.Length > 0)
			{
				try
				{
					activeInput = (RCD)(Stream)new RCw((Stream)(RCD)new RCH(inputFile));
				}
				catch (FileNotFoundException innerException)
				{
					throw new RBi(innerException);
				}
			}
			else
			{
				activeInput = new RCj(inputData);
			}
			// Happens only when no caller input stream was set.
			if (detachedSignature && detachedSignatureData.Length != 0)
			{
				detachedContent = activeInput;
				activeInput = new RCj(detachedSignatureData);
			}
			inputStreamOwned = true;
		}
		activeOutput = outputStream;
		if (activeOutput == null)
		{
			if (outputFile.Length > 0)
			{
				try
				{
					activeOutput = (RCD)(Stream)new RCP((Stream)(RCD)new RCB(outputFile));
				}
				catch (FileNotFoundException innerException2)
				{
					throw new RBi(innerException2);
				}
			}
			else
			{
				activeOutput = new RCQ();
			}
			outputStreamOwned = true;
		}
		InitializeLogFile();
	}

	/// <summary>
	/// outputData is taken from the in-memory RCQ before the output is closed. Each stream is
	/// closed when hW opened it or the matching Close…AfterProcess setting is set. An IOException
	/// becomes RBi with code 0.
	/// </summary>
	protected internal void hs()
	{
		try
		{
			if (inputStreamOwned || closeInputStreamAfterProcess)
			{
				activeInput.tG();
				activeInput = null;
			}
			if (outputStreamOwned && activeOutput is RCQ)
			{
				outputData = ((RCQ)activeOutput).X();
			}
			if (detachedContent != null)
			{
				detachedContent.tG();
				detachedContent = null;
			}
			if (outputStreamOwned || closeOutputStreamAfterProcess)
			{
				activeOutput.tG();
				activeOutput = null;
			}
		}
		catch (IOException ex)
		{
			throw new RBi(0, "Error writing data (" + RBi.U(ex, true) + ").");
		}
	}

	/// <summary>
	/// Counts entries whose xx() is non-empty and throws ROY.H when there are none, so an empty
	/// collection also fails; the check is used for both recipient and signing collections.
	/// </summary>
	protected internal void It(RCi aa)
	{
		int num = 0;
		for (int i = 0; i < aa.T(); i++)
		{
			if (((iTs)aa.v(i)).xx().Length != 0)
			{
				num++;
			}
		}
		if (num == 0)
		{
			throw new RBi(ROY.H, "An encryption certificate was not specified.");
		}
	}

	/// <summary>
	/// Peeks at one read of up to 4096 bytes through an RPw wrapper. The result is true when
	/// RHH.lag occurs there and RPD.Y accepts the bytes before it; a marker beyond the first read
	/// gives false. The peeked bytes are handed back to the wrapper through L, and the wrapper
	/// replaces activeInput, so later readers read through it.
	/// </summary>
	private bool HasMimeHeaders()
	{
		try
		{
			bool flag = false;
			RPw rPw = new RPw(activeInput);
			byte[] ac = new byte[4096];
			int num = rPw.kP(ac);
			if (num > 0)
			{
				RBV rBV = new RBV(ac, 0, num);
				int num2 = rBV.z(RHH.lag);
				if (num2 >= 0 && RPD.Y(rBV.f(0, num2), true))
				{
					flag = true;
				}
				rPw.L(rBV.h());
			}
			activeInput = rPw;
			return flag;
		}
		catch (IOException ex)
		{
			throw new RBi(0, "Error reading data:" + RBi.U(ex));
		}
	}

	/// <summary>
	/// Reads one byte at a time through the first blank line, ending at LF LF or LF CR LF. For "A:
	/// b" CR LF CR LF "body", it consumes everything through the second LF and leaves "body"
	/// unread. The bytes are parsed by ifT.U and written back to text by ifT.D.
	/// </summary>
	public static string Ie(RCD aa)
	{
		try
		{
			RBV rBV = new RBV();
			int num = 0;
			while ((num = aa.tm()) > -1)
			{
				rBV.w((byte)num);
				if (num == 10)
				{
					num = aa.tm();
					rBV.w((byte)num);
					if (num == 13)
					{
						num = aa.tm();
						rBV.w((byte)num);
						if (num != 10)
						{
							continue;
						}
						break;
					}
					if (num == 10)
					{
						break;
					}
				}
			}
			RCi rCi = new RCi();
			ifT.U(rCi, rBV.K());
			return ifT.D(rCi);
		}
		catch (IOException ex)
		{
			throw new RBi(0, "Error reading data:" + RBi.U(ex));
		}
	}

	/// <summary>
	/// Only SMIME output with includeInternalHeaders set gets internal headers. Encryption without
	/// input headers adds text/plain ISO-8859-1 and 8bit. For a detached signature read from a file
	/// without a caller stream, ixl.se may supply the type and encoding. contentAlreadyEncoded is
	/// set when a detached signature's encoding comes from that file, InputContentTransferEncoding
	/// or the input headers.
	/// </summary>
	private void BuildInternalHeaders()
	{
		contentAlreadyEncoded = false;
		if (outputFormat == 0 && !includeInternalHeaders)
		{
			return;
		}
		if (outputFormat == 1 || outputFormat == 2)
		{
			return;
		}
		RCi rCi = new RCi();
		switch (currentOperation)
		{
		case 1:
			if (inputMessageHeaders.Length == 0)
			{
				rCi.Add(new iks("Content-Type", "text/plain; charset=\"iso-8859-1\""));
				rCi.Add(new iks("Content-Transfer-Encoding", "8bit"));
			}
			break;
		case 2:
		case 3:
			{
				string[] array = null;
				if (detachedSignature && inputStream == null && !RHz.Lx(inputFile))
				{
					array = ixl.se(inputFile);
				}
				if (detachedSignature)
				{
					if (array != null || !RHz.Lx(inputContentTransferEncoding) || inputMessageHeaders.Contains("Content-Transfer-Encoding"))
					{
						contentAlreadyEncoded = true;
					}
				}
				// Without input headers both headers are added, with 7bit as the default.
				// Otherwise only missing ones are added: input headers with just a Content-Type
				// get only Content-Transfer-Encoding: 8bit.
				if (RHz.Lx(inputMessageHeaders))
				{
					rCi.Add(new iks("Content-Type", (array == null) ? "text/plain; charset=\"iso-8859-1\"" : array[0]));
					rCi.Add(new iks("Content-Transfer-Encoding", (array == null) ? "7bit" : array[1]));
					break;
				}
				if (!inputMessageHeaders.Contains("Content-Transfer-Encoding"))
				{
					rCi.Add(new iks("Content-Transfer-Encoding", (array == null) ? "8bit" : array[1]));
				}
				if (array != null && !inputMessageHeaders.Contains("Content-Type"))
				{
					rCi.Add(new iks("Content-Type", array[0]));
				}
				break;
			}
		}
		if (rCi.T() > 0)
		{
			internalHeaders = ifT.D(rCi);
		}
	}
}
