/*
 * Drives XML signing and verification by chaining single-pass Rki helpers that share one RkY
 * holding SignedInfo, references, KeyInfo and the signature value. Signing (T) runs RkC to digest
 * the references, fills KeyInfo from the signing certificate, then runs RkB to sign and insert the
 * Signature element. Verifying (a) runs RkH to collect every Signature element. For each one it
 * parses the element into info, raises the SignatureInfo event, rechecks digests with RkC and
 * checks the signature value by certificate or MAC. Events go to the RVl owner when there is one.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace talvoria
{
	/// <summary>
	/// A signature.
	/// 
	/// This class implements creating, verifying and parsing signatures. The KeyInfo of
	/// the signature can optionally contain X509 data of the signing certificate.
	/// </summary>
	internal class Rkz : Rkm
	{
		const int StateIdle = 0;

		const int StateVerifying = 1;

		const int StateSigning = 2;

		const int NotSet = -1;

		const int RelationshipBefore = 0;

		const int RelationshipAfter = 1;

		const int RelationshipOther = 2;

		/// <summary>
		/// Set to 2 by T and to 1 by a and NS, and back to 0 when T or a finishes; these literals
		/// match StateSigning, StateVerifying and StateIdle.
		/// </summary>
		int state;

		/// <summary>
		/// Passed to RkB: 0 writes the signature before the matched node and 1 after it.
		/// </summary>
		int signatureRelationship;

		/// <summary>
		/// Used to check signature values; replaced by the certificate parsed from KeyInfo when
		/// info.n.t is set.
		/// </summary>
		iTs verificationCertificate;

		iTs signingCertificate;
		bool reserved;

		RVl eventSink;

		/// <summary>
		/// Shared with every helper pass; its t list holds the references and its ihs field the
		/// signature value text.
		/// </summary>
		RkY info = new RkY();

		/// <summary>
		/// Signature fragments found by RkH, verified in this order.
		/// </summary>
		RBP signatureElements = new RBP();

		RBx signatureXPath = new RBx();

		RBf macKey = new RBf();
        RCi extraReferences = new RCi();

        /// <summary>
        /// NS runs for its reset; an RBi thrown there is ignored so construction still completes.
        /// </summary>
        public Rkz(object owner, object context) : base(owner, context)
		{
			if (owner is RVl)
			{
				eventSink = (RVl)owner;
			}
			try
			{
				this.NS();
			}
			catch (RBi)
			{
			}
			reserved = false;
		}
        public RCi K()
        {
            return this.info.t;
        }
        public iTs X()
		{
			return this.verificationCertificate;
		}
		public void n(iTs value)
		{
			this.verificationCertificate = value;
		}
		public iTs f()
		{
			return signingCertificate;
		}
		public void h(iTs value)
		{
			signingCertificate = value;
		}
        public RCi v()
        {
            return extraReferences;
        }
		public byte[] n()
		{
			return macKey.h();
		}
		/// <summary>
		/// Named property access. For each name handled here, request.T() selects a read that
		/// returns the current value; otherwise the value from request.w() is stored and "" is
		/// returned. SignerCertCount and SignerCertEncoded are handled only as reads, an
		/// out-of-range index returns "", and everything else goes to base.QZ.
		/// </summary>
		protected internal override string QZ(RHB request)
		{
			if (request.w("SignatureID"))
			{
				if (request.T())
				{
					return this.q();
				}
				this.U(request.w());
			}
			else if (request.w("SignatureXML"))
			{
				if (request.T())
				{
					return this.w();
				}
				this.g(request.w());
			}
			else if (request.w("KeyInfoXML"))
			{
				if (request.T())
				{
					return this.info.n.N.f();
				}
				this.info.n.N.q(request.w());
			}
			else if (request.w("KeyName"))
			{
				if (request.T())
				{
					return this.info.n.J.f();
				}
				this.info.n.J.q(request.w());
			}
			else if (request.w("SignatureRelationship"))
			{
				if (request.T())
				{
					return this.signatureRelationship.ToString() ?? "";
				}
				this.signatureRelationship = request.D();
			}
			else
			{
				if (request.w("SignerCertCount") && request.T())
				{
					return this.info.n.f.s().ToString() ?? "";
				}
				if (request.w("SignerCertEncoded") && request.T())
				{
					int index = request.s();
					if (index < 0 || index >= this.info.n.f.s())
					{
						return "";
					}
					return this.info.n.f.L(index);
				}
				return base.QZ(request);
			}
			return "";
		}
		public override void FG(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.mC(code, message);
			}
		}
		public virtual void Gj(string signatureId, bool hasKeyInfo)
		{
			if (eventSink != null)
			{
				eventSink.mF(signatureId, hasKeyInfo);
			}
		}
		public override void ur(string message)
		{
			if (eventSink != null)
			{
				eventSink.EO(message);
			}
		}
		public override void rQ(long total, int start, int end, bool[] cancel)
		{
			if (eventSink != null)
			{
				eventSink.yS(total, start, end, cancel);
			}
		}
		public int J()
		{
			return base.U(this.info.B.f());
		}
		public string L()
		{
			return this.info.c.f();
		}
		public string q()
		{
			return this.info.q.f();
		}
		public string w()
		{
			return this.info.W.f();
		}
		public string g()
		{
			return this.signatureXPath.f();
		}
		/// <summary>
		/// B converts the number through o into ifo and stores that text in info.B, which J
		/// converts back with base.U.
		/// </summary>
		public void B(int value)
		{
			this.o(value, this.ifo);
			this.info.B.q(this.ifo.f());
		}
		public void f(string value)
		{
			this.info.c.q(value);
		}
		public void U(string value)
		{
			this.info.q.q(value);
		}
		public void g(string value)
		{
			this.info.W.q(value);
		}
		public void e(string value)
		{
			this.macKey.c(value);
		}
		public void s(string value)
		{
			this.signatureXPath.q(value);
		}
		public void p(byte[] value)
		{
			this.macKey.o(value);
		}
		/// <summary>
		/// Resets to verifying with relationship 0 and recreates any null field. It also empties
		/// the found signatures and the key, gives info base.q(), and sets the XPath to "/".
		/// </summary>
		public override void NS()
		{
			base.NS();
			this.state = 1;
			this.signatureRelationship = 0;
			if (this.info == null)
			{
				this.info = new RkY();
			}
			if (this.signatureElements == null)
			{
				this.signatureElements = new RBP();
			}
			if (this.macKey == null)
			{
				this.macKey = new RBf();
			}
			if (this.signatureXPath == null)
			{
				this.signatureXPath = new RBx();
			}
			this.signatureElements.e();
			this.macKey.a();
			this.e(2);
			this.info.Nd();
			this.info.q(base.q());
			this.signatureXPath.q("/");
		}
		/// <summary>
		/// Signs in three order-dependent steps. Digests fill each reference, ComputeSignedInfo
		/// fills KeyInfo and runs info.U(), and AppendSignature signs and inserts. With no
		/// references, a default reference (path "/", SHA1, C14N) is added for this run only and
		/// removed in finally.
		/// </summary>
		public void T()
		{
			this.state = 2;
			this.Y("Starting to sign XML.");
			bool addedDefaultReference = false;
			try
			{
				addedDefaultReference = (this.info.t.T() == 0);
				if (addedDefaultReference)
				{
					RVs reference = new RVs();
					this.info.t.Add(reference);
				}
				// When C is set or t is true, ms prepares text that is installed with base.f for
				// the passes and cleared again in finally.
				if (this.C != null || this.t)
				{
					RBx buffer = new RBx();
					this.ms(buffer);
					base.f(buffer.f());
				}
				this.p(0, 100, 0, 0);
				this.CalculateDigests();
                this.ComputeSignedInfo();
				this.AppendSignature();
				this.p(0, 100, 100, 0);
			}
			finally
			{
				this.Y("Finished signing XML.");
				this.state = 0;
				if (addedDefaultReference)
				{
					this.info.t.Clear();
				}
				this.mq(base.K());
				base.f("");
			}
		}
		/// <summary>
		/// Throws 606 when no Signature is found. Signatures are verified in turn and the first
		/// failure throws, leaving later ones unchecked.
		/// </summary>
		public void a()
		{
			this.state = 1;
			this.Y("Starting to verify signature(s).");
			this.s();
			try
			{
				if (this.C != null || this.t)
				{
					RBx buffer = new RBx();
					this.ms(buffer);
					base.f(buffer.f());
				}
				this.p(0, 100, 0, 0);
				this.FindSignatures();
				this.p(50, 95, 0, 0);
				for (int index = 0; index < this.signatureElements.s(); index++)
				{
					// Splits progress from 50 to 95 evenly. With 3 signatures, index 1 gets
					// 50+45*1/3 = 65 to 50+45*2/3 = 80.
					int start = 50 + 45 * index / this.signatureElements.s();
					int end = 50 + 45 * (index + 1) / this.signatureElements.s();
					this.Y(this.jD("Verifying signature {0}:", index));
					this.uk(start);
					this.uP(end);
					this.VerifySignature(this.signatureElements.L(index));
				}
				this.p(50, 95, 100, 0);
				this.p(0, 100, 100, 0);
			}
			finally
			{
				this.Y("Finished verify signature(s).");
				this.state = 0;
				this.mq(base.K());
				base.f("");
			}
		}
		void FindSignatures()
		{
			RkH finder = new RkH();
			this.mT(5);
			this.mp(45);
			finder.q(base.q());
			finder.Th(this);
			finder.Y(this.signatureElements);
			if (this.signatureElements.s() == 0)
			{
				throw new RBi(606, "Cannot find a valid signature in the XML document.");
			}
		}
		/// <summary>
		/// Clears the signing certificate and loads the fragment into info before parsing. info.I
		/// fills certificate from KeyInfo, which becomes the verification certificate only when
		/// info.n.t is set; otherwise a certificate set through n stays in use.
		/// </summary>
		void VerifySignature(string signatureXml)
		{
			int progressStart = ((Rmz)this).B();
			int progressEnd = ((Rmz)this).c();
			if (this.verificationCertificate == null)
			{
				this.verificationCertificate = new iTs();
			}
			iTs certificate = new iTs();
			this.info.v(true);
			this.h("");
			this.info.W.q(signatureXml);
			this.je(10, 0);
			this.info.I(this, certificate);
			this.je(30, 0);
			if (this.info.n.t)
			{
				this.verificationCertificate = certificate;
			}
			((Rmz)this).h("Firing SignatureInfo event.");
			this.Gj(this.q(), this.info.n.t);
			((Rmz)this).h("SignatureInfo event has returned. The current references are:");
			this.info.T();
			// The digest check gets 35 to 65 percent of this signature's range; for 65 to 80 that
			// is 70 to 74 with integer division.
			this.mT(progressStart + (progressEnd - progressStart) * 35 / 100);
			this.mp(progressStart + (progressEnd - progressStart) * 65 / 100);
			this.VerifyReferenceDigests();
			this.mT(progressStart);
			this.mp(progressEnd);
			this.VerifySignatureValue();
		}
        void VerifyReferenceDigests()
		{
			this.Y("Verifying digest value for all references.");
			RkC digester = new RkC();
			digester.q(base.q());
			digester.Th(this);
			digester.g(this.info, this.Y(), base.X());
			this.Y("Finished verifying digest value for all references.");
		}
		/// <summary>
		/// Canonicalizes the SignedInfo element from info.W and picks a method from info.c. Tj and
		/// TN use RmU in modes 2 and 0, TY uses RTY, TS takes the MAC path, and any other value
		/// fails with 602. The certificate paths need mv to accept the verification certificate, or
		/// they throw 611. The MAC path uses macKey only when it is non-empty and compares the
		/// encoded result with the stored signature text; a mismatch on any path throws 604.
		/// </summary>
		void VerifySignatureValue()
		{
			this.Y("Starting to verify signature value.");
			RmU verifier = new RmU(null, new object());
			RTY alternateVerifier = new RTY(null, new object());
			RmG macCalculator = new RmG(null, new object());
			RBx signedInfo = new RBx();
            RkG canonicalizer = new RkG();
			int algorithmKind = -1;
			this.je(70, 0);
			canonicalizer.q(base.q());
			canonicalizer.s(this.info.B.f(), "SignedInfo", this.Y(), base.X(), this.info.J.f());
            canonicalizer.s(this.info.W.f(), true);
			signedInfo.q(canonicalizer.J());
			if (Rmz.jM(this.info.c.f(), Rmz.Tj))
			{
				verifier.D(2);
				algorithmKind = 0;
			}
			else if (Rmz.jM(this.info.c.f(), Rmz.TN))
			{
				verifier.D(0);
				algorithmKind = 0;
			}
			else if (Rmz.jM(this.info.c.f(), Rmz.TY))
			{
				alternateVerifier.T(0);
				algorithmKind = 1;
			}
			else if (Rmz.jM(this.info.c.f(), TS))
			{
				algorithmKind = 2;
			}
			else
			{
				throw new RBi(602, this.jx("Signature algorithm '{0}' is not supported.", this.info.c.f()));
			}
			byte[] signedData = RHz.Hr(signedInfo.f());
			byte[] signatureBytes = RHz.v(this.info.ihs.f());
			if (algorithmKind == 0 || algorithmKind == 1)
			{
				if (!this.mv(this.verificationCertificate))
				{
					throw new RBi(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
				}
			}
			if (algorithmKind == 0)
			{
				verifier.WY(this.verificationCertificate);
				verifier.X(signatureBytes);
				verifier.v(signedData);
				if (!verifier.WM())
				{
					throw new RBi(604, "Failed to verify signature using SignerCert.");
				}
			}
			else if (algorithmKind == 1)
			{
				alternateVerifier.B(this.verificationCertificate);
				alternateVerifier.R(signatureBytes);
				alternateVerifier.f(signedData);
				if (!alternateVerifier.jj())
				{
					throw new RBi(604, "Failed to verify signature using SignerCert.");
				}
			}
			else
			{
				RBx macValue = new RBx();
				macCalculator.e(false);
				macCalculator.U(11);
				macCalculator.Y(signedData);
                if (this.macKey.w() > 0)
				{
                    macCalculator.g(this.macKey.h());
				}
				macCalculator.n();
                macValue.q(RHz.HD(RHz.w(macCalculator.v(), false)));
				if (!macValue.v(this.info.ihs.f()))
				{
					throw new RBi(604, "Failed to verify signature.");
				}
			}
			this.Y("Finished verifying signature value.");
			this.je(90, 0);
		}
        /// <summary>
        /// Runs the sign-side digest pass within progress 5 to 45.
        /// </summary>
        void CalculateDigests()
		{
			RkC digester = new RkC();
			this.mT(5);
			this.mp(45);
			digester.q(base.q());
			digester.Th(this);
			digester.s(this.info, this.Y(), base.X());
        }
        void ComputeSignedInfo()
		{
			this.p(50, 70, 0, 0);
			this.BuildKeyInfo();
            this.info.U();
            this.p(50, 70, 100, 0);
		}
		/// <summary>
		/// Acts only when a signing certificate is set. Its text has RHH.d removed, then goes to
		/// info.n.T when it contains &lt;X509Data&gt; and to info.n.h otherwise.
		/// </summary>
		void BuildKeyInfo()
		{
			if (this.signingCertificate != null)
			{
				RBx keyInfo = new RBx();
				keyInfo.h(this.signingCertificate.R(false));
				keyInfo.Jl(RHH.d, "");
				if (keyInfo.Ah("<X509Data>"))
				{
					this.info.n.T.q(keyInfo.f());
					return;
				}
				this.info.n.h.q(keyInfo.f());
			}
		}
		/// <summary>
		/// Sets uE(true) before RkB runs within progress 75 to 95; RkB throws if the XPath matches
		/// no node.
		/// </summary>
		void AppendSignature()
		{
			RkB appender = new RkB();
			this.mT(75);
			this.mp(95);
			this.uE(true);
			appender.q(base.q());
			appender.Th(this);
			appender.c(this, this.signatureXPath.f(), this.signatureRelationship, this.Y(), base.X(), this.info, this.signingCertificate, this.macKey);
		}
	}
}
