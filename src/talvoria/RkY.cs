namespace talvoria
{
    internal sealed class RkY : Rmz
    {
        /// <summary>
        /// Id attribute of the Signature element; U writes it back only when it is non-empty.
        /// </summary>
        public RBx q = new RBx();
        /// <summary>
        /// Canonicalization method; defaults to TW.
        /// </summary>
        public RBx B = new RBx();

        public RBx c = new RBx();

        /// <summary>
        /// SignatureValue text; when it is non-empty, U passes true to n.p.
        /// </summary>
        public RBx ihs = new RBx();

        public RBx W = new RBx();

        public RBx J = new RBx();

        public RCi t = new RCi();

        public Rkk n = new Rkk();

        
        /// <summary>
        /// Scratch buffer shared by w and h; each call overwrites it.
        /// </summary>
        private RBx nameBuffer = new RBx();    

        public RkY()
        {
            Nd();
        }

        public override void Nd()
        {
            v(false);
        }

        /// <summary>
        /// keepXMLSignatures leaves n untouched, so its state survives the reset.
        /// </summary>
        public void v(bool keepXMLSignatures)
        {
            this.q.w();
            this.B.q(TW);
            this.c.q(TN);
            this.ihs.w();
            this.W.w();
            this.t.Clear();
            this.J.w();

            if (!keepXMLSignatures)
            {
                this.n.Nd();
            }
        }

        public void I(Rkm setting, iTs verifyCert) //ds:Signature
        {
            iNz _parser = new iNz(null, new object());
            h("Parsing signature element:");
            h(this.W.f());
            // The parser is given fn(true) and W before any field is read.
            _parser.fn(true);
            _parser.fI(this.W.f());

            q(_parser, "/Signature", "id", this.q);
            q(_parser, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", this.B);
            q(_parser, "/Signature/SignedInfo/CanonicalizationMethod/InclusiveNamespaces", "PrefixList", this.J);
            q(_parser, "/Signature/SignedInfo/SignatureMethod", "Algorithm", this.c);
            I(_parser, "/Signature/SignatureValue", this.ihs);
            this.e(_parser);

            // The two method values read from attributes are passed through e and B, with their
            // own holders as output, before they are logged and used.
            e(this.B.f(), this.B);
            B(this.c.f(), this.c);

            h("Finished parsing signature element:");
            h(jC("SignatureId            =", this.q.f()));
            h(jC("CanonicalizationMethod =", this.B.f()));
            h(jC("SignatureMethod        =", this.c.f()));
            h(jC("SignatureValue         =", this.ihs.f()));
            T();

            // The last argument is false only when the signature method matches TS, the method Rkj
            // handles through its HMAC path.
            this.n.B(
                setting,
                _parser,
                this.W.f(),
                "/Signature",
                verifyCert,
                !Rmz.jM(this.c.f(), TS));
        }

        public void U()
        {
            RBx signature = new RBx();
            RBx tmpSignId = new RBx();
            RBx tmpCan = new RBx();
            RBx tmpSign = new RBx();
            RBx tmpKeyInfo = new RBx();

            // The Id attribute is emitted only for a non-empty id.
            if (this.q.n() > 0)
            {
                tmpSignId.q(this.jx("Id=\"{0}\"", this.q.f()));
            }

            K(this.B.f(), tmpCan);
            I(this.c.f(), tmpSign);
            // KeyInfo text is built here and appended after SignatureValue at the end.
            n.p(tmpKeyInfo, this.ihs.n() > 0);

            // Signature element
            signature.f(this.B("<ds:Signature {0}xmlns:ds=\"{1}\">", tmpSignId.f(), this.E));

            signature.f("<ds:SignedInfo>");
            signature.f(this.jx("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", tmpCan.f()));
            signature.f(this.jx("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", tmpSign.f()));
            for (int i = 0; i < this.t.T(); i++)
            {
                RVs reference = (RVs)this.t.s(i);
                RBP transforms = new RBP();
                RBP inclusiveNamespaces = new RBP();
                RBx tmpReferenceDigestAlgorith = new RBx();

                // Transforms and prefix lists are split on commas; each transform is mapped
                // through v before output, and the digest method through R.
                this.s(reference.B(), ",", transforms);
                this.e(reference.J(), ",", inclusiveNamespaces);
                for (int j = 0; j < transforms.s(); j++)
                {
                    RBx tmpTransform = new RBx();
                    v(transforms.L(j), tmpTransform);
                    transforms.L(j, tmpTransform.f());
                }

                this.R(reference.v(), tmpReferenceDigestAlgorith);

                // URI rules: an empty URI gives URI="", a reference where g() holds is written as
                // it is, and any other is written as a fragment, so "body" becomes "#body".
                if (((RHH)this).T(reference.L()) > 0)
                {
                    if (reference.g())
                    {
                        signature.f(this.jx("<ds:Reference URI=\"{0}\">", reference.L()));
                    }
                    else
                    {
                        signature.f(this.jx("<ds:Reference URI=\"#{0}\">", reference.L()));
                    }
                }
                else
                {
                    signature.f("<ds:Reference URI=\"\">");
                }
                signature.f("<ds:Transforms>");
                // The enveloped-signature transform is written first for every reference, and a
                // listed copy of it is skipped below, so it appears once.
                signature.f(this.jx("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", "http://www.w3.org/2000/09/xmldsig#enveloped-signature"));
                for (int j = 0; j < transforms.s(); j++)
                {
                    if (!Rmz.jM(transforms.L(j), "http://www.w3.org/2000/09/xmldsig#enveloped-signature"))
                    {
                        signature.f(this.jx("<ds:Transform Algorithm=\"{0}\">", transforms.L(j)));
                        // Prefix lists pair with transforms by position, and only when both lists
                        // have the same count; an entry that is empty after s() writes no
                        // InclusiveNamespaces.
                        if (transforms.s() == inclusiveNamespaces.s())
                        {
                            RBx tmpInclusiveNamespaces = new RBx();
                            tmpInclusiveNamespaces.q(inclusiveNamespaces.L(j));
                            tmpInclusiveNamespaces.s();
                            if (tmpInclusiveNamespaces.n() > 0)
                            {
                                signature.f(this.jx("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", inclusiveNamespaces.L(j)));
                            }
                        }
                        signature.f("</ds:Transform>");
                    }
                }
                signature.f("</ds:Transforms>");
                signature.f(this.jx("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", tmpReferenceDigestAlgorith.f()));
                signature.f(this.jx("<ds:DigestValue>{0}</ds:DigestValue>", reference.q()));
                signature.f("</ds:Reference>");
            }
            signature.f("</ds:SignedInfo>");
            signature.f(this.jx("<ds:SignatureValue>{0}</ds:SignatureValue>", this.ihs.f()));
            signature.f(tmpKeyInfo.f());
            signature.f("</ds:Signature>");
            this.W.q(signature.f());
        }

        public void T()
        {
            h(jD("{0} references in the signature:", this.t.T()));
            for (int i = 0; i < this.t.T(); i++)
            {
                RVs verifySignReference = (RVs)this.t.s(i);
                h(jD("Reference {0}:", i));
                h(jC("XMLElement      =", verifySignReference.e()));
                h(jC("URI             =", verifySignReference.L()));
                h(jC("DigestAlgorithm =", verifySignReference.v()));
                h(jC("DigestValue     =", verifySignReference.q()));
                h(jC("Transforms      =", verifySignReference.B()));
            }
        }
        private void e(iNz _parser)
        {
            string xPath = "/Signature/SignedInfo";

            // Nothing is added to t when SignedInfo is absent.
            if (_parser.Bo(xPath))
            {
                _parser.Bj(xPath);
                int nodes = _parser.Fg();
                for (int i = 0; i < nodes; i++)
                {
                    // The parser is pointed at SignedInfo again on each pass, because the body
                    // passes it other paths before w reads child i.
                    _parser.Bj(xPath);
                    // Only Reference children are used, compared by local name so that prefixed
                    // names also match.
                    if (Rmz.jM(w(_parser, i), "Reference"))
                    {
                        RVs reference = new RVs();
                        RBx xPathReference = new RBx();
                        RBx tempStr = new RBx();
                        RBx xPathDigestMethod = new RBx();
                        RBx xPathDigestValue = new RBx();
                        RBx strByPath = new RBx();
                        RBx strByAlgorithm = new RBx();
                        RBx strTansform = new RBx();
                        RBx strInclusiveNamespaces = new RBx();
                        // Child positions are 0-based here and 1-based in the path built by h.
                        xPathReference.q(h(xPath, "/", i));
                        q(_parser, xPathReference.f(), "URI", tempStr);
                        q(_parser, this.jC(xPathReference.f(), "/DigestMethod"), "Algorithm", xPathDigestMethod);
                        I(_parser, this.jC(xPathReference.f(), "/DigestValue"), xPathDigestValue);
                        // The digest method is converted in place by D.
                        this.D(xPathDigestMethod.f(), xPathDigestMethod);
                        string xPathTransforms = this.jC(xPathReference.f(), "/Transforms");
                        if (_parser.Bo(xPathTransforms))
                        {
                            _parser.Bj(xPathTransforms);
                            int children = _parser.Fg();
                            for (int j = 0; j < children; j++)
                            {
                                _parser.Bj(this.jC(xPathReference.f(), "/Transforms"));
                                if (Rmz.jM(w(_parser, j), "Transform"))
                                {
                                    RBx xPathTransform = new RBx();
                                    xPathTransform.q(h(xPathReference.f(), "/Transforms/", j));
                                    _parser.Bj(xPathTransform.f());
                                    q(_parser, xPathTransform.f(), "Algorithm", strTansform);
                                    // Each transform's Algorithm goes through M before it is
                                    // joined.
                                    M(strTansform.f(), strTansform);

                                    if (j > 0)
                                    {
                                        strByPath.f(",");
                                        strByAlgorithm.f(",");
                                    }
                                    strByPath.f(strTansform.f());

                                    // Every Transform adds an entry to strByAlgorithm, even one
                                    // without a PrefixList, because the holder is cleared first;
                                    // this keeps prefix lists aligned by position with transforms
                                    // for U.
                                    xPathTransform.f("/InclusiveNamespaces");
                                    strInclusiveNamespaces.w();
                                    q(_parser, xPathTransform.f(), "PrefixList", strInclusiveNamespaces);
                                    strByAlgorithm.f(strInclusiveNamespaces.f());
                                }
                            }
                        }
                        reference.T(tempStr.f());
                        reference.p(xPathDigestMethod.f());
                        reference.v(xPathDigestValue.f());
                        reference.s(strByPath.f());
                        reference.q(strByAlgorithm.f());
                        this.t.Add(reference);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the local name of child index. For "ds:Reference" the colon is at 2, so the text
        /// from position 3 on, "Reference", is kept; a name without a colon is returned whole.
        /// </summary>
        private string w(iNz _parser, int index)
        {
            iNB node = (iNB)_parser.bY().s(index);
            this.nameBuffer.q(node.J()); 
            int locationOfblank = this.nameBuffer.Ac(":");
            if ( locationOfblank >= 0 )
            {
                this.nameBuffer.R(locationOfblank + 1);//Get the name of index(XML node)
            }
            return this.nameBuffer.f();
        }

        /// <summary>
        /// Builds base + slash + "[" + (index + 1) + "]"; for example, index 0 with base
        /// "/Signature/SignedInfo" and slash "/" gives "/Signature/SignedInfo/[1]".
        /// </summary>
        private string h(string xpathBase, string slash, int index)
        {
            this.nameBuffer.q(xpathBase);
            this.nameBuffer.f(slash);
            this.nameBuffer.f("[");
            this.nameBuffer.o(index + 1);
            this.nameBuffer.f("]");
            return this.nameBuffer.f();
        }
    }
}
