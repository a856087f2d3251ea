/*
 * Streams the document through the Rki pass and, at the node picked by the signature XPath and
 * relationship, computes the signature value and writes the Signature element. c sets all inputs
 * and runs the pass, and AP watches each node. ComputeSignature signs through Rkj and stores the
 * value in the shared RkY. Vy and EN hand output and completion to the owning Rks, and c throws if
 * the pass ends without a match.
 */
namespace talvoria
{
	/// <summary>
	/// Append a signature element to the XML document.
	/// </summary>
	internal sealed class RkB : Rki
	{
		Rks owner;
		RkY info;
		iTs certificate;
		bool found;
		int relationship;
		bool firstFlag;
		bool secondFlag;
		RBx xpath = new RBx();
		RBf macKey = new RBf();
		public RkB() : base(null, new object())
		{
			this.found = false;
			this.firstFlag = false;
			this.secondFlag = true;
			macKey.a();
			relationship = 0;
		}
		/// <summary>
		/// The found check can only fail after z() has walked the whole document. Progress is
		/// reported as 0 before the walk and 100 after it.
		/// </summary>
		public void c(Rks signatureOwner, string signatureXPath, int signatureRelationship, bool firstOption, bool secondOption, RkY signatureInfo, iTs signingCertificate, RBf key)
		{
			owner = signatureOwner;
			this.certificate = signingCertificate;
			info = signatureInfo;
			this.found = false;
			relationship = signatureRelationship;
			this.firstFlag = firstOption;
			this.secondFlag = secondOption;
			macKey.q(key.h(), key.w());
			h(signatureXPath);
			this.e(2);
			xpath.q(signatureXPath);
			Y("Starting to append Signature XML element.");
			((Rmz)this).h(this.jx("XPath: {0}", signatureXPath));
			this.je(0, 0);
			this.z();
			this.je(100, 0);
			Y("Append of Signature XML element done.");
			if (!this.found)
			{
				throw new RBi(x, "Invalid SignatureXPath value.");
			}
		}
		/// <summary>
		/// Signs at most once, on the first matching node of type 2, the type RkH treats as an
		/// element's closing tag. With an empty or "/" XPath, the match is the first such node
		/// where B() is 1, and the signature goes out before that node. Otherwise the node must
		/// pass L().a(): relationship 0 writes the signature before passing the node on, and
		/// relationship 1 writes it after. Nodes after the match pass through unchanged.
		/// </summary>
		protected internal override void AP(int nodeType, string rawText, string namespaceUri, string elementName, string localName)
		{
			jy(RHz.Hr(rawText).Length, 0);
			if (!this.found)
			{
				if (xpath.n() == 0 || xpath.v("/"))
				{
					if (nodeType == 2 && this.B() == 1)
					{
						this.found = true;
						((Rmz)this).h("XPath found, appending signature element.");
						this.ComputeSignature();
						((Rmz)this).h(this.jx("Signature element: {0}", info.W.f()));
						this.Vy(0, info.W.f());
					}
				}
				else if (nodeType == 2 && this.L().a())
				{
					this.found = true;
					((Rmz)this).h("XPath found, appending signature element.");
					this.ComputeSignature();
					((Rmz)this).h(this.jx("Signature element: {0}", info.W.f()));
					if (relationship == 0)
					{
						this.Vy(0, info.W.f());
						base.AP(nodeType, rawText, namespaceUri, elementName, localName);
						return;
					}
					if (relationship == 1)
					{
						base.AP(nodeType, rawText, namespaceUri, elementName, localName);
						this.Vy(0, info.W.f());
					}
					return;
				}
			}
			base.AP(nodeType, rawText, namespaceUri, elementName, localName);
		}
		/// <summary>
		/// Builds the text to sign from info.W. If namespaces are in scope it wraps that text in a
		/// doc element declaring them, so the signer sees the inherited declarations. For example,
		/// the name xmlns:a with value urn:x gives &lt;doc xmlns:a="urn:x" &gt;...&lt;/doc&gt;. The
		/// source's uE state is switched off while signing and restored afterwards. The value is
		/// stored in info.ihs and info.U() runs before the element is emitted.
		/// </summary>
		void ComputeSignature()
		{
			RBP namespaceNames = new RBP();
			RBx document = new RBx();
			Rmj scope = this.L();
			this.je(40, 0);
			this.D(namespaceNames);
			scope.T(namespaceNames);
			RBx signatureValue;
			Rkx source;
			bool previousState;
			if (namespaceNames.s() > 0)
			{
				document.f("<doc ");
				for (int index = 0; index < namespaceNames.s(); index++)
				{
					string name = namespaceNames.L(index);
					string value = v(name, true);
					document.f(this.B("{0}=\"{1}\" ", name, value));
				}
				document.f(">");
				document.f(info.W.f());
				document.f("</doc>");
			}
			else
			{
				document.f(info.W.f());
			}
			signatureValue = new RBx();
			Rkj signer = new Rkj();
			source = q();
			previousState = false;
			if (source != null)
			{
				previousState = source.EQ();
				source.uE(false);
			}
			signer.q(source);
			signer.U(document.f(), info.B.f(), this.firstFlag, this.secondFlag, info.c.f(), this.certificate, macKey, signatureValue);
			info.ihs.q(signatureValue.f());
			info.U();
			this.je(80, 0);
			if (source != null)
			{
				source.uE(previousState);
			}
		}
		/// <summary>
		/// Finishes this pass, then the owner's.
		/// </summary>
		protected internal override void EN()
		{
			base.EN();
			owner.EN();
		}
		/// <summary>
		/// Writes nothing itself; the text is forwarded so it lands in the owner's output.
		/// </summary>
		protected internal override void Vy(int position, string text)
		{
			owner.Vy(position, text);
		}
	}
}
