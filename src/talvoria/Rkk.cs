using System;

namespace talvoria
{

    /// <summary>
    /// Rkk holds each part of a KeyInfo element in its own buffer. B fills the buffers from XML and
    /// can load a certificate from the key data. p writes the buffers back out as a KeyInfo
    /// element.
    /// </summary>
    internal sealed class Rkk : Rmz
    {
        /// <summary>
        /// B sets this to true only after the key data has been loaded into the certificate, and to
        /// false after a failed load. Nd clears it. B leaves it unchanged when no certificate is
        /// passed, or when requireKey is false and there is no key data.
        /// </summary>
        public Boolean t;

        /// <summary>
        /// Holds the KeyInfo Id attribute. When it is set, p writes the opening tag with an Id.
        /// </summary>
        public RBx ign = new RBx();

        public RBx J = new RBx();

        /// <summary>
        /// Holds the KeyValue content. p writes it back inside &lt;KeyValue&gt;, and B uses it for
        /// the certificate only when T.n() is zero.
        /// </summary>
        public RBx h = new RBx();

        /// <summary>
        /// Holds the X509Data content. After B runs, T holds the whole &lt;X509Data&gt; element,
        /// because B re-wraps it.
        /// </summary>
        public RBx T = new RBx();

        /// <summary>
        /// Holds the RetrievalMethod Type attribute.
        /// </summary>
        public RBx l = new RBx();

        /// <summary>
        /// Holds the RetrievalMethod URI attribute.
        /// </summary>
        public RBx i = new RBx();

        /// <summary>
        /// Holds the transform names from RetrievalMethod/Transforms joined with commas. B builds
        /// this string and p splits it again.
        /// </summary>
        public RBx X = new RBx();

        /// <summary>
        /// Holds pre-built KeyInfo markup. When N.n() is positive, p emits it as it stands instead
        /// of building from the other fields.
        /// </summary>
        public RBx N = new RBx();

        /// <summary>
        /// p appends K after X509Data. Neither B nor Nd writes to it.
        /// </summary>
        public RBx K = new RBx();

        /// <summary>
        /// Holds one entry per X509Certificate element found by B, in document order.
        /// </summary>
        public RBP f = new RBP();

        public Rkk()
            : base()
        {
            // Runs the same reset that Nd performs, so a new object starts with empty buffers and
            // t false.
            Nd();
        }

        public override void Nd()
        {
            ign.w();
            J.w();
            h.w();
            T.w();
            l.w();
            this.i.w();
            X.w();
            this.N.w();
            f.e();
            this.t = false;
        }

        /// <summary>
        /// Fills the fields from the KeyInfo under path in xml. Then, when certificate is given, it
        /// loads the certificate from X509Data or KeyValue. owner may be null and receives error
        /// 611 on failure. Rkf.f passes a null owner, a null certificate and requireKey false, so
        /// that call only fills the fields.
        /// </summary>
        public void B(Rkm owner, iNz reader, string xml, string path, iTs certificate, bool requireKey)
        {
            String certificatePath;
            int transformCount;
            h("Parsing KeyInfo element:");
            h(xml);
            // The reader is configured and loaded with xml before any path query runs against it.
            reader.fn(true);
            reader.fI(xml);
            // PGPData is rejected with error 602 before any field is filled, so a KeyInfo that
            // holds it leaves the object as it was.
            if (reader.Bo(B("{0}{1}", path, "/KeyInfo/PGPData")))
            {
                throw new RBi(602, "PGPData format is not supported.");
            }
            // Each helper gets a path under KeyInfo and the buffer it fills. The two
            // RetrievalMethod lookups read URI into i and Type into l.
            q(reader, B("{0}{1}", path, "/KeyInfo"), "id", this.ign);
            I(reader, B("{0}{1}", path, "/KeyInfo/KeyName"), this.J);
            q(reader, B("{0}{1}", path, "/KeyInfo/RetrievalMethod"), "URI", this.i);
            q(reader, B("{0}{1}", path, "/KeyInfo/RetrievalMethod"), "Type", this.l);
            f(reader, B("{0}{1}", path, "/KeyInfo/X509Data"), this.T);
            f(reader, B("{0}{1}", path, "/KeyInfo/KeyValue"), this.h);
            // T is re-wrapped in an <X509Data> element. This lets p write T as it stands and gives
            // the certificate load the full element.
            if (this.T.n() > 0)
            {
                this.T.q(this.jx("<X509Data>{0}</X509Data>", this.T.f()));
            }
            // f is emptied before collecting, so certificates from an earlier call do not linger.
            f.e();
            certificatePath = B("{0}{1}", path, "/KeyInfo/X509Data/X509Certificate");
            // The indexed path is 1-based, and the loop stops at the first missing index. With two
            // certificates the loop reads [1] and [2], then [3] is absent and ends it.
            if (reader.Bo(certificatePath))
            {
                int certificateIndex = 1;
                certificatePath = o("{0}{1}[{2}]", path, "/KeyInfo/X509Data/X509Certificate", certificateIndex);
                while (reader.Bo(certificatePath))
                {
                    reader.Bj(certificatePath);
                    f.p(reader.FY());
                    certificateIndex++;
                    certificatePath = o("{0}{1}[{2}]", path, "/KeyInfo/X509Data/X509Certificate", certificateIndex);
                }
            }

            // transformCount is -1 when there is no Transforms element, so the loop below runs
            // zero times.
            transformCount = -1;
            if (reader.Bo(B("{0}{1}", path, "/KeyInfo/RetrievalMethod/Transforms")))
            {
                reader.Bj(B("{0}{1}", path, "/KeyInfo/RetrievalMethod/Transforms"));
                transformCount = reader.Fg();
            }

            RBx transformPath = new RBx();
            transformPath.q(B("{0}{1}", path, "/KeyInfo/RetrievalMethod/Transforms"));
            // prefixLength is taken once so that each iteration rebuilds the path from the
            // Transforms prefix. Index 0 gives ".../Transforms/[1]" and index 1 gives
            // ".../Transforms/[2]".
            int prefixLength = transformPath.n();
            for (int index = 0; index < transformCount; index++)
            {
                transformPath.Gf(prefixLength);
                transformPath.f(this.jD("/[{0}]", (index + 1)));
                reader.Bj(transformPath.f());
                // Each Transform's Algorithm attribute is passed through v, and the results are
                // joined with commas. Transforms yielding a and b leave "a,b" in X.
                String algorithm = reader.ff("Algorithm");
                RBx transformName = new RBx();
                v(algorithm, transformName);
                if (this.X.n() > 0)
                {
                    this.X.f(",");
                }

                this.X.f(transformName.f());
            }
            // The certificate is loaded only when one was passed. T wins over h when both hold
            // content.
            if (certificate != null)
            {
                if (this.T.n() > 0 || this.h.n() > 0)
                {
                    RBx keyData = new RBx();
                    if (this.T.n() > 0)
                    {
                        keyData.f(this.T.f());
                    }
                    else
                    {
                        keyData.f(this.h.f());
                    }

                    // Any exception from decoding or loading reports 611 through owner when owner
                    // is not null, sets t to false and returns.
                    try
                    {
                        certificate.g(RHz.Hf(keyData.f()));
                        certificate.I(17);
                        certificate.X("*");
                    }
                    catch (Exception ex)
                    {
                        if (owner != null)
                        {
                            owner.FG(611, "Failed to parse certificate: " + RBi.U(ex));
                        }

                        this.t = false;
                        return;
                    }

                    this.t = true;
                    return;
                }
                else if (requireKey)
                {
                    if (owner != null)
                    {
                        owner.FG(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
                    }

                    this.t = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Appends a KeyInfo element to output. When N holds markup, that markup replaces
        /// everything else, and clear true empties N so the next call builds from the fields. Rkf.D
        /// passes true.
        /// </summary>
        public void p(RBx output, Boolean clear)
        {
            if (this.N.n() > 0)
            {
                output.Aq(this.N);
                if (clear == true)
                {
                    this.N.w();
                }
                return;
            }

            RBx header = new RBx();
            RBx footer = new RBx();
            RBx body = new RBx();
            // With ign set, the opening tag goes into body rather than header, so a KeyInfo with
            // only an Id is still written. Without ign, the opening tag sits in header and is
            // written only when some child content reaches body.
            if (this.ign.n() > 0)
            {
                body.f(B("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", Rmz.E, this.ign.f()));
            }
            else
            {
                header.f(this.jx("<KeyInfo xmlns=\"{0}\">", Rmz.E));
            }

            if (this.J.n() > 0)
            {
                body.f(this.jx("<KeyName>{0}</KeyName>", this.J.f()));
            }

            if (this.h.n() > 0)
            {
                body.f(this.jx("<KeyValue>{0}</KeyValue>", this.h.f()));
            }

            // RetrievalMethod is written when any of URI, Type or transforms is present. Without
            // transforms it is closed as an empty element with "/>". Otherwise it gets Transform
            // children.
            if (this.i.n() > 0 || this.l.n() > 0 || this.X.n() > 0)
            {
                body.f("<RetrievalMethod");
                if (this.i.n() > 0)
                {
                    body.f(this.jx(" URI=\"{0}\"", this.i.f()));
                }

                if (this.l.n() > 0)
                {
                    body.f(this.jx(" Type=\"{0}\"", this.l.f()));
                }

                if (this.X.n() > 0)
                {
                    body.f(">");
                    RBP transforms = new RBP();
                    // X is split on commas back into the names B joined. Each name passes through
                    // v again before it goes into an Algorithm attribute.
                    s(this.X.f(), ",", transforms);
                    if (transforms.s() > 0)
                    {
                        body.f("<Transforms>");
                        for (int index = 0; index < transforms.s(); index++)
                        {
                            RBx algorithm = new RBx();
                            v(transforms.L(index), algorithm);
                            body.f(this.jx("<Transform Algorithm=\"{0}\"></Transform>", algorithm.f()));
                        }

                        body.f("</Transforms>");
                    }

                    body.f("</RetrievalMethod>");
                }
                else
                {
                    body.f("/>");
                }
            }

            // T already holds the whole <X509Data> element from B, so no wrapper is added here.
            if (this.T.n() > 0)
            {
                body.f(this.T.f());
            }

            if (this.K.n() > 0)
            {
                body.f(this.K.f());
            }

            footer.f("</KeyInfo>");
            // Nothing is written when body.n() is zero, so a KeyInfo with no Id and no content
            // produces no output.
            if (body.n() > 0)
            {
                output.f(header.f());
                output.f(body.f());
                output.f(footer.f());
            }
        }
    }

    internal sealed class Rkf : Rmz, ICloneable
    {
        /// <summary>
        /// True for EncryptedKey and false for EncryptedData. f sets it, and D, B and Clone read
        /// it.
        /// </summary>
        public Boolean I;

        /// <summary>
        /// Holds the Id attribute. Rke finds EncryptedData by this value, and keys reference it.
        /// </summary>
        public RBx u = new RBx();

        /// <summary>
        /// Holds the DigestMethod Algorithm, which f reads only for keys.
        /// </summary>
        public RBx O = new RBx();

        /// <summary>
        /// Holds the EncryptionMethod Algorithm.
        /// </summary>
        public RBx q = new RBx();

        /// <summary>
        /// Holds the Type attribute.
        /// </summary>
        public RBx H = new RBx();

        /// <summary>
        /// Holds the KeyInfo parsed from under this element.
        /// </summary>
        public Rkk k = new Rkk();

        /// <summary>
        /// Holds the CipherValue text.
        /// </summary>
        public RBx W = new RBx();

        /// <summary>
        /// Holds the MimeType attribute, which f reads only for EncryptedData.
        /// </summary>
        public RBx igo = new RBx();

        /// <summary>
        /// Holds the MGF Algorithm, which f reads only for keys.
        /// </summary>
        public RBx igp = new RBx();

        /// <summary>
        /// Holds the OAEPparams text, which f reads only for keys.
        /// </summary>
        public RBx t = new RBx();

        /// <summary>
        /// Holds the ReferenceList DataReference URIs, with any leading '#' removed.
        /// </summary>
        public RBP V = new RBP();

        /// <summary>
        /// Clone copies n, but the parsing shown here never sets it.
        /// </summary>
        public RBx n = new RBx();

        public Rkf() : base()
        {
            Nd();
        }

        /// <summary>
        /// Resets the parsed state, including the nested KeyInfo through k.Nd, so the object can be
        /// reused by f.
        /// </summary>
        public override void Nd()
        {
            this.u.w();
            this.q.w();
            this.O.w();
            this.H.w();
            W.w();
            n.w();
            k.Nd();
            this.igp.w();
            this.t.w();
            V.e();
            this.I = false;
        }

        /// <summary>
        /// Parses xml as one EncryptedKey when isKey is true, or one EncryptedData otherwise.
        /// pathFormat holds the root element with a {0} slot that takes child suffixes.
        /// "/EncryptedKey{0}" with "/EncryptionMethod" becomes "/EncryptedKey/EncryptionMethod",
        /// and with "" becomes the element itself.
        /// </summary>
        public void f(String xml, Boolean isKey)
        {
            this.I = isKey;
            RBx pathFormat = new RBx();
            if (isKey == true)
            {
                pathFormat.q("/EncryptedKey{0}");
            }
            else
            {
                pathFormat.q("/EncryptedData{0}");
            }

            // Each call builds its own reader. All paths are absolute, so the element must sit at
            // the root of xml.
            iNz reader = new iNz(null, new object());
            reader.fn(true);
            reader.fI(xml);
            q(reader, this.jx(pathFormat.f(), ""), "Id", this.u);
            q(reader, this.jx(pathFormat.f(), ""), "Type", this.H);
            if (isKey == false)
            {
                q(reader, this.jx(pathFormat.f(), ""), "MimeType", this.igo);
            }
            q(reader, this.jx(pathFormat.f(), "/EncryptionMethod"), "Algorithm", this.q);
            // Digest, MGF and OAEPparams are read only for keys, matching the key branch of D that
            // writes them.
            if (isKey == true)
            {
                q(reader, this.jx(pathFormat.f(), "/EncryptionMethod/DigestMethod"), "Algorithm", this.O);
                q(reader, this.jx(pathFormat.f(), "/EncryptionMethod/MGF"), "Algorithm", this.igp);
                I(reader, this.jx(pathFormat.f(), "/EncryptionMethod/OAEPparams"), this.t);
            }

            // KeyInfo is parsed with no owner, no certificate and requireKey false. Only k's
            // fields are filled, and k.t is not touched.
            k.B(null, reader, xml, this.jx(pathFormat.f(), ""), null, false);
            I(reader, this.jx(pathFormat.f(), "/CipherData/CipherValue"), this.W);
            // The ReferenceList path is fixed to the EncryptedKey root and is checked only when
            // isKey is true.
            if (isKey == true && reader.Bo("/EncryptedKey/ReferenceList/DataReference"))
            {
                reader.Bj("/EncryptedKey/ReferenceList");
                // The Fg result is used as the child count, and children are addressed 1-based
                // through "/[n]".
                int count = reader.Fg();
                for (int index = 0; index < count; index++)
                {
                    RBx uri = new RBx();
                    q(reader, this.jD("/EncryptedKey/ReferenceList/[{0}]", (index + 1)), "URI", uri);
                    // Empty URIs are skipped. A URI starting with '#' goes through R(1) before it
                    // is stored. B writes the '#' back, and Rke.FindEncryptedKey compares the
                    // stored entries against an EncryptedData Id.
                    if (uri.n() > 0)
                    {
                        if (uri.Az(0) == '#')
                        {
                            uri.R(1);
                        }

                        V.p(uri.f());
                    }
                }
            }
        }

        /// <summary>
        /// Writes from the opening tag through "&lt;CipherData&gt;&lt;CipherValue&gt;", leaving the
        /// element open so a caller can add cipher text before B closes it. For EncryptedData with
        /// Id d1 and no Type, the output starts "&lt;EncryptedData Id=\"d1\" " followed by the
        /// xmlns attribute.
        /// </summary>
        public void D(RBx output)
        {
            RBx elementName = new RBx();
            if (this.I == true)
            {
                elementName.q("EncryptedKey");
            }
            else
            {
                elementName.q("EncryptedData");
            }

            RBx idAttribute = new RBx();
            if (this.u.n() > 0)
            {
                idAttribute.q(this.jx("Id=\"{0}\" ", this.u.f()));
            }

            RBx typeAttribute = new RBx();
            if (this.H.n() > 0)
            {
                typeAttribute.q(this.jx("Type=\"{0}\"", this.H.f()));
            }

            // idAttribute ends in a space, so the namespace attribute follows it directly. Without
            // an Id, the format still leaves one space after the element name.
            output.f(B("<{0} {1}", elementName.f(), idAttribute.f()));
            if (typeAttribute.n() == 0)
            {
                output.f(this.jx("xmlns='{0}'", "http://www.w3.org/2001/04/xmlenc#"));
            }
            else
            {
                output.f(B("xmlns='{0}' {1}", "http://www.w3.org/2001/04/xmlenc#", typeAttribute.f()));
            }

            if (this.I == false && this.igo.n() > 0)
            {
                output.f(this.jx(" MimeType=\"{0}\"", this.igo.f()));
            }

            output.f(" >");
            // The key branch writes a full EncryptionMethod with optional children. The data
            // branch writes only the Algorithm attribute as a self-closed element.
            if (this.q.n() > 0)
            {
                if (this.I == true)
                {
                    RBx algorithm;
                    algorithm = new RBx();
                    algorithm.q(this.q.f());
                    // When q matches cj, the written algorithm is swapped to cY if the digest is Z
                    // or the sha512 identifier, or if an MGF other than X is set. The stored q
                    // stays unchanged.
                    if (Rmz.jM(algorithm.f(), Rmz.cj))
                    {
                        if (Rmz.jM(this.O.f(), Rmz.Z) || Rmz.jM(this.O.f(), "http://www.w3.org/2001/04/xmlenc#sha512"))
                        {
                            algorithm.q(Rmz.cY);
                        }

                        if (this.igp.n() > 0 && !Rmz.jM(this.igp.f(), Rmz.X))
                        {
                            algorithm.q(Rmz.cY);
                        }
                    }

                    output.f(this.jx("<EncryptionMethod Algorithm=\"{0}\">", algorithm.f()));
                    // DigestMethod is left out when O is empty or equals Tc. MGF is left out when
                    // igp is empty or equals X.
                    if (this.O.n() > 0 && !Rmz.jM(this.O.f(), Rmz.Tc))
                    {
                        output.f(B("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", Rmz.E, this.O.f()));
                    }

                    if (this.igp.n() > 0 && !Rmz.jM(this.igp.f(), Rmz.X))
                    {
                        RBx mgf = new RBx();
                        mgf.q(B("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", "http://www.w3.org/2009/xmlenc11#", this.igp.f()));
                        output.f(mgf.f());
                    }

                    if (this.t.n() > 0)
                    {
                        output.f(this.jx("<OAEPparams>{0}</OAEPparams>", this.t.f()));
                    }

                    output.f("</EncryptionMethod>");
                }
                else
                {
                    output.f(this.jx("<EncryptionMethod Algorithm='{0}'/>", this.q.f()));
                }
            }

            RBx keyInfo = new RBx();
            // Passing clear true means a pre-built N in k is written once and then emptied.
            this.k.p(keyInfo, true);
            output.f(keyInfo.f());
            output.f("<CipherData><CipherValue>");
        }

        /// <summary>
        /// Closes what D opened. ReferenceList is written only for keys that have V entries, and
        /// each URI gets a '#' prefix again.
        /// </summary>
        public void B(RBx output)
        {
            RBx elementName = new RBx();
            if (this.I == true)
            {
                elementName.q("EncryptedKey");
            }
            else
            {
                elementName.q("EncryptedData");
            }

            output.f("</CipherValue></CipherData>");
            if (this.I && this.V.s() > 0)
            {
                output.f("<ReferenceList>");
                for (int index = 0; index < this.V.s(); index++)
                {
                    output.f(this.jx("<DataReference URI=\"#{0}\" />", this.V.L(index)));
                }

                output.f("</ReferenceList>");
            }

            output.f(this.jx("</{0}>", elementName.f()));
        }

        /// <summary>
        /// Writes the full element as D, then the cipher text in W, then B.
        /// </summary>
        public void o(RBx output)
        {
            this.D(output);
            output.f(this.W.f());
            B(output);
        }

        /// <summary>
        /// Copies each string field through q and re-adds V entry by entry into the copy's own
        /// list. It also copies the nine RBx fields of k and k.t.
        /// </summary>
        public Object Clone()
        {
            Rkf copy;
            copy = new Rkf();
            copy.u.q(this.u.f());
            copy.q.q(this.q.f());
            copy.O.q(this.O.f());
            copy.igp.q(this.igp.f());
            copy.t.q(this.t.f());
            copy.H.q(this.H.f());
            copy.igo.q(this.igo.f());
            copy.W.q(this.W.f());
            for (int index = 0; index < this.V.s(); index++)
            {
                copy.V.p(this.V.L(index));
            }

            copy.n.q(this.n.f());
            copy.I = this.I;
            copy.k.ign.q(this.k.ign.f());
            copy.k.J.q(this.k.J.f());
            copy.k.h.q(this.k.h.f());
            copy.k.T.q(this.k.T.f());
            copy.k.l.q(this.k.l.f());
            copy.k.i.q(this.k.i.f());
            copy.k.X.q(this.k.X.f());
            copy.k.N.q(this.k.N.f());
            copy.k.K.q(this.k.K.f());
            copy.k.t = this.k.t;
            return copy;
        }
    }

    /// <summary>
    /// RkN collects every EncryptedData and EncryptedKey element of a document as a raw markup
    /// string. It does this through AP callbacks that run while z() parses.
    /// </summary>
    internal sealed class RkN : Rki
    {
        /// <summary>
        /// True between the opening and closing EncryptedData tags, and used to decide which nodes
        /// go into currentData.
        /// </summary>
        private Boolean inEncryptedData;

        private Boolean inEncryptedKey;

        private RBP encryptedDataList = new RBP();

        private RBP encryptedKeyList = new RBP();

        /// <summary>
        /// Holds the markup of the EncryptedData being collected until its closing tag arrives.
        /// </summary>
        private RBx currentData = new RBx();

        private RBx currentKey = new RBx();

        public RkN() : base(null, new object())
        {
        }

        /// <summary>
        /// Resets the scan state and empties both caller lists. It then runs z() to drive AP and
        /// copies the found strings into the caller's lists, in the order their closing tags were
        /// met.
        /// </summary>
        public void o(RBP encryptedData, RBP encryptedKeys)
        {
            ((Rmz)this).h("Finding all <EncryptedData> and <EncryptedKey> elements.");
            currentData.w();
            currentKey.w();
            encryptedDataList.e();
            this.encryptedKeyList.e();
            this.inEncryptedData = false;
            this.inEncryptedKey = false;
            encryptedData.e();
            encryptedKeys.e();
            je(0, 0);
            z();

            je(100, 0);
            ((Rmz)this).h(jD("Found {0} <EncryptedData> elements.", encryptedDataList.s()));
            for (int index = 0; index < encryptedDataList.s(); index++)
            {
                encryptedData.p(encryptedDataList.L(index));
                ((Rmz)this).h(jD("Encrypted Data {0}:", index));
                ((Rmz)this).h(encryptedDataList.L(index));
            }

            ((Rmz)this).h(jD("Found {0} <EncryptedKey> elements.", this.encryptedKeyList.s()));
            for (int index = 0; index < this.encryptedKeyList.s(); index++)
            {
                encryptedKeys.p(this.encryptedKeyList.L(index));
                ((Rmz)this).h(jD("Encrypted Key {0}:", index));
                ((Rmz)this).h(this.encryptedKeyList.L(index));
            }

            ((Rmz)this).h("Finished finding all <EncryptedData> and <EncryptedKey> elements.");
        }

        /// <summary>
        /// Rebuilds markup from each node's rawText. nodeType 2 is handled as a closing tag, 1 as
        /// an opening tag, and 0 as text, which is checked against a CipherValue parent.
        /// </summary>
        protected internal override void AP(int nodeType, String rawText, String prefix, String elementName, String namespaceUri)
        {
            jy(RHz.Hr(rawText).Length, 0);
            if (nodeType == 2)
            {
                // The closing EncryptedData tag completes the current string, stores it and clears
                // the buffer for the next element.
                if (f(elementName, "EncryptedData", "http://www.w3.org/2001/04/xmlenc#"))
                {
                    this.inEncryptedData = false;
                    currentData.f(rawText);
                    encryptedDataList.p(currentData.f());
                    currentData.w();
                    return;
                }

                if (f(elementName, "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#"))
                {
                    this.inEncryptedKey = false;
                    currentKey.f(rawText);
                    this.encryptedKeyList.p(currentKey.f());
                    currentKey.w();
                    // When an EncryptedKey is nested inside EncryptedData, its closing tag is
                    // copied into the data buffer as well, so the data string keeps the nested
                    // key.
                    if (this.inEncryptedData)
                    {
                        currentData.f(rawText);
                    }
                    return;
                }
            }

            if (nodeType == 1)
            {
                Boolean isData = f(elementName, "EncryptedData", "http://www.w3.org/2001/04/xmlenc#");
                Boolean isKey = f(elementName, "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#");
                if (isData)
                {
                    this.inEncryptedData = true;
                    currentData.f(rawText);
                }

                if (isKey)
                {
                    this.inEncryptedKey = true;
                    currentKey.f(rawText);
                    if (this.inEncryptedData)
                    {
                        currentData.f(rawText);
                    }
                }

                // The opening tags of the two elements have already been appended, and returning
                // here keeps the code below from adding them a second time.
                if (isData || isKey)
                {
                    return;
                }
            }
            Rmj parent = L();
            String parentName = (parent == null) ? "" : parent.T();
            // Text of EncryptedData's own CipherValue is left out of the data string. Text inside
            // a nested EncryptedKey, and all key text, is kept. An Rkf parsed from a data string
            // therefore gets an empty W, and Rke reads that cipher text during its own pass.
            Boolean isCipherText = this.inEncryptedData && !this.inEncryptedKey && nodeType == 0 && f(parentName, "CipherValue", "http://www.w3.org/2001/04/xmlenc#");
            if (this.inEncryptedData && !isCipherText)
            {
                currentData.f(rawText);
            }

            if (this.inEncryptedKey)
            {
                currentKey.f(rawText);
            }
        }
    }

    /// <summary>
    /// Rkw is a listener with no-op defaults. Rke calls um, uV and QW when an EncryptedData begins,
    /// Vy for each decrypted piece and EN at the end. Subclasses override what they need.
    /// </summary>
    internal class Rkw : Rkm, RVk
    {
        public Rkw(object owner, object context) : base(owner, context)
        {
        }

        public virtual void QW(String id, int type, String mimeType)
        {
        }

        public virtual void um(String algorithm)
        {
        }

        /// <summary>
        /// By default EG returns Rmz.cW.
        /// </summary>
        public virtual String EG()
        {
            return Rmz.cW;
        }

        public virtual void uG(Boolean value)
        {
        }

        public virtual Boolean EV()
        {
            return false;
        }

        public virtual void uV(String keyName)
        {
        }

        public virtual String Eu()
        {
            return "";
        }

        public virtual void uu(String value)
        {
        }

        public virtual String Ex()
        {
            return "";
        }
    }

    /// <summary>
    /// RkP holds the algorithm string f and the grouping tests that RkO and RkU share.
    /// </summary>
    internal class RkP : Rmz
    {
        protected internal RBx f = new RBx();

        public RkP(object owner, object context) : base(owner, context)
        {

        }

        /// <summary>
        /// True for cm, cG, ci or any identifier J accepts. RkO and RkU take their aes branch when
        /// T is true.
        /// </summary>
        protected internal Boolean T()
        {
            return Rmz.jM(f.f(), Rmz.cm) || Rmz.jM(f.f(), Rmz.cG) || Rmz.jM(f.f(), Rmz.ci) || J();
        }

        /// <summary>
        /// J is a narrower group: cu, cH and cL. When it holds, both classes configure aes with
        /// JO(true), JG(128) and L(6), and use a 12-byte IV.
        /// </summary>
        protected internal Boolean J()
        {
            return Rmz.jM(f.f(), Rmz.cu) || Rmz.jM(f.f(), Rmz.cH) || Rmz.jM(f.f(), Rmz.cL);
        }
    }

    /// <summary>
    /// RkO decrypts one cipher stream. a sets up the cipher and key, c feeds encoded text pieces,
    /// and J finishes. The leading ivLength bytes are taken as the IV before anything is decrypted.
    /// Plaintext goes to owner.Vy, or into output for p and e. L is a separate stream-to-stream
    /// path.
    /// </summary>
    internal sealed class RkO : RkP
    {

        /// <summary>
        /// These are the two states ProcessPending switches on. ReadingIv lasts until ivBuffer is
        /// full.
        /// </summary>
        private const int ReadingIv = 0;

        private const int Decrypting = 1;

        private Rki owner;

        private RTj tripleDes;

        private RTQ aes;

        private RmQ otherCipher;

        /// <summary>
        /// Set by a: 16 for the T group, 12 for the J group and 8 otherwise.
        /// </summary>
        private int ivLength;

        private int state;

        /// <summary>
        /// Holds decoded bytes waiting for ProcessPending.
        /// </summary>
        private RBf pendingData = new RBf();

        /// <summary>
        /// Collects IV bytes across calls until ivLength bytes are reached.
        /// </summary>
        private RBf ivBuffer = new RBf();

        /// <summary>
        /// Filled only when q().Ek() is 3, and logged by J.
        /// </summary>
        private RBx decryptedText = new RBx();

        private RBV output = new RBV();

        public RkO() : base(null, new object())
        {
        }

        /// <summary>
        /// Must run before c, L or J. The T group gets aes with a 128-bit key, raised to 192 when
        /// jt matches cG and to 256 when jt matches ci. co gets tripleDes, and any other identifier
        /// falls to otherCipher. Both non-aes ciphers use an 8-byte IV.
        /// </summary>
        public void a(Rki source, RBf key, String algorithm)
        {
            owner = source;
            output.B();
            if (source != null)
            {
                q(source.q());
            }
            f.q(algorithm);
            ivBuffer.a();
            decryptedText.w();
            h("Starting to decrypt data.");
            h(jx("Algorithm: {0}.", algorithm));
            // state is reset to ReadingIv so that each new stream reads its own IV.
            state = ReadingIv;
            if (T())
            {
                aes = new RTQ(null, new object());
                int keySize = 128;
                if (jt(f.f(), Rmz.cG))
                {
                    keySize = 192;
                }

                if (jt(f.f(), Rmz.ci))
                {
                    keySize = 256;
                }

                aes.w(keySize);
                aes.J(key.h());
                ivLength = 16;
                // base.J() calls the group test in RkP. A plain J() in this class would call the
                // finishing method instead.
                if (base.J())
                {
                    ivLength = 12;
                    aes.JO(true);
                    aes.JG(128);
                    aes.L(6);
                }
            }
            else if (jM(f.f(), Rmz.co))
            {
                tripleDes = new RTj(null, new object());
                tripleDes.J(key.h());
                ivLength = 8;
            }
            else
            {
                otherCipher = new RmQ(null, new object());
                otherCipher.J(key.h());
                ivLength = 8;
            }
        }

        /// <summary>
        /// Each call appends the bytes decoded from data to pendingData and processes them with
        /// last false, so cipher value text may arrive in several pieces. The cipher receives last
        /// true only from J.
        /// </summary>
        public void c(string data)
        {
            ixQ decoder = new ixQ(null, ((RHH)this).r);
            decoder.L(RHz.Hf(data));
            decoder.c(1);
            decoder.R();
            pendingData.g(decoder.X());
            ProcessPending(false);
        }

        /// <summary>
        /// This is the stream form. Exactly ivLength leading bytes are read from source with kP,
        /// and fewer throws RBi. The chosen cipher's Jb, Jh and nI handle the rest. state and
        /// pendingData are not used.
        /// </summary>
        public void L(RCD source, RCD destination)
        {
            byte[] iv = new Byte[ivLength];
            if (source.kP(iv) != iv.Length)
            {
                throw new RBi("Cannot read IV");
            }

            if (T())
            {
                aes.T(iv);
                aes.Jb(source);
                aes.Jh(destination);
                aes.nI();
            }
            else if (jM(f.f(), Rmz.co))
            {
                tripleDes.T(iv);
                tripleDes.Jb(source);
                tripleDes.Jh(destination);
                tripleDes.nI();
            }
            else
            {
                otherCipher.T(iv);
                otherCipher.Jb(source);
                otherCipher.Jh(destination);
                otherCipher.nI();
            }
        }

        /// <summary>
        /// Flushes with last true even when nothing is pending, so the cipher gets its final call.
        /// It must follow a and every c call.
        /// </summary>
        public void J()
        {
            ProcessPending(true);
            h("Decrypting finished.");
            mU(jx("Decrypt result: {0}", decryptedText.f()));
        }

        /// <summary>
        /// Reads output, which DecryptChunk fills only when a got a null source.
        /// </summary>
        public String p()
        {
            return output.q();
        }

        public byte[] e()
        {
            return output.h();
        }

        /// <summary>
        /// The whole of pendingData is taken as chunk on each call. In ReadingIv, ivBytes is the
        /// smaller of the chunk size and the bytes still missing from the IV. With ivLength 16, a
        /// first chunk of 10 gives ivBytes 10 and the state stays ReadingIv. A next chunk of 40
        /// gives ivBytes 6, which completes the IV, sets it and decrypts what follows in chunk.
        /// </summary>
        private void ProcessPending(bool last)
        {
            int count = pendingData.w();
            RBf chunk = new RBf();
            chunk.q(pendingData.h(), count);
            jB(pendingData, count);
            switch (state)
            {
            case ReadingIv:
                {
                    int ivBytes = chunk.w() > ivLength - ivBuffer.w() ? ivLength - ivBuffer.w() : chunk.w();
                    if (ivBytes > 0)
                    {

                        ivBuffer.U(chunk.h(), ivBytes);

                        jB(chunk, ivBytes);
                    }

                    // If the data ends before the IV is complete, nothing is decrypted and the
                    // last-flag call never reaches the cipher.
                    if (ivBuffer.w() == ivLength)
                    {
                        SetIv(ivBuffer.h());
                        state = Decrypting;
                        DecryptChunk(chunk.h(), last);
                    }
                }
                break;

            case Decrypting:
                {
                    DecryptChunk(chunk.h(), last);
                }
                break;
            }
        }

        private void SetIv(byte[] iv)
        {
            if (T())
            {
                aes.T(iv);
            }
            else if (jM(f.f(), Rmz.co))
            {
                tripleDes.T(iv);
            }
            else
            {
                otherCipher.T(iv);
            }
        }

        /// <summary>
        /// Uses the same selection order as a, so the branch matches the cipher object a created. A
        /// zero-length plaintext is skipped.
        /// </summary>
        private void DecryptChunk(byte[] data, Boolean last)
        {
            byte[] plain = null;
            if (T())
            {
                plain = aes.B(data, last);
            }
            else if (jM(f.f(), Rmz.co))
            {
                plain = tripleDes.B(data, last);
            }
            else
            {
                plain = otherCipher.B(data, last);
            }

            if (plain.Length > 0)
            {
                LogDecrypted(plain);
                // With an owner set, text goes to owner.Vy with type 0. Rke passes itself as
                // owner, so the plaintext reaches Rke.Vy.
                if (owner != null)
                {
                    owner.Vy(0, RHz.HB(plain));
                }
                else
                {
                    output.U(plain);
                }
            }
        }

        private void LogDecrypted(byte[] data)
        {
            if (q() != null && q().Ek() == 3)
            {
                decryptedText.f(RHz.HB(data));
            }
        }
    }
    /// <summary>
    /// Rke decrypts EncryptedData elements in place while z() parses. Each element is matched to an
    /// Rkf from the lists and to an optional EncryptedKey, whose wrapped key is unwrapped with the
    /// certificate. CipherValue text is fed to a single RkO. Markup inside the encrypted elements
    /// is withheld from base.AP, and plaintext reaches the listener through Vy.
    /// </summary>
    internal sealed class Rke : Rki
    {
        private Rkw listener;

        /// <summary>
        /// The Rkf entries for EncryptedData, searched by FindEncryptedData in list order.
        /// </summary>
        private RCi encryptedDataList;

        private RCi encryptedKeyList;

        /// <summary>
        /// Used directly when no EncryptedKey matches.
        /// </summary>
        private RBf symmetricKey;

        private iTs certificate;

        /// <summary>
        /// Starts at -1, so the first fallback in FindEncryptedData picks entry 0.
        /// </summary>
        private int dataIndex;

        /// <summary>
        /// Starts at -1, so the first fallback in FindEncryptedKey picks entry 0.
        /// </summary>
        private int keyIndex;

        private Boolean inEncryptedKey;

        private Boolean inEncryptedData;

        private Boolean inCipherValue;

        private RkO decryptor = new RkO();

        private RBx decryptedXml = new RBx();

        public Rke() : base(null, new object())
        {
        }

        /// <summary>
        /// Stores the inputs, resets the counters, flags and log buffer, then parses with z(),
        /// which calls AP for each node.
        /// </summary>
        public void I(Rkw handler, RCi encryptedData, RCi encryptedKeys, RBf key, iTs cert)
        {
            listener = handler;
            encryptedDataList = encryptedData;
            encryptedKeyList = encryptedKeys;
            symmetricKey = key;
            certificate = cert;
            dataIndex = -1;
            keyIndex = -1;
            inEncryptedKey = false;
            inEncryptedData = false;
            inCipherValue = false;
            decryptedXml.w();

            ((Rmz)this).h("Starting to decrypt EncryptedData content.");
            z();
            ((Rmz)this).h("EncryptedData content decrypted.");
            LogDecryptedXml();
        }

        private void LogDecryptedXml()
        {
            decryptedXml.w();
            mU("Decrypted XML:");
            mU(decryptedXml.f());
        }

        /// <summary>
        /// Flags are set on opening tags before consumed is computed, and cleared on closing tags
        /// after it. As a result, both tags of an EncryptedData or EncryptedKey, and everything
        /// between them, are withheld from base.AP.
        /// </summary>
        protected internal override void AP(int nodeType, String rawText, String prefix, String elementName,
                    String namespaceUri)
        {
            Boolean consumed = false;
            if (nodeType == 1)
            {
                if (f(elementName, "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#"))
                {
                    inEncryptedKey = true;
                }

                if (f(elementName, "EncryptedData", "http://www.w3.org/2001/04/xmlenc#"))
                {
                    inEncryptedData = true;
                    ((Rmz)this).h("Found EncryptedData element start tag, starting to decrypt.");
                    StartDecryption();
                }

                // CipherValue counts only inside EncryptedData and outside EncryptedKey, so a
                // nested key's wrapped value never reaches the decryptor.
                if (f(elementName, "CipherValue", "http://www.w3.org/2001/04/xmlenc#") && inEncryptedData &&
                            !inEncryptedKey)
                {
                    inCipherValue = true;
                }
            }

            // Each text piece is passed to decryptor.c as it arrives.
            if (((nodeType == 0) && inCipherValue))
            {
                DecryptCipherValue(rawText);
            }

            if ((inEncryptedKey || inEncryptedData))
            {
                consumed = true;
            }

            if (nodeType == 2)
            {
                if (f(elementName, "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#"))
                {
                    inEncryptedKey = false;
                }

                // The closing EncryptedData tag finishes the decryptor, flushing the last bytes
                // before anything after the element is handled.
                if (f(elementName, "EncryptedData", "http://www.w3.org/2001/04/xmlenc#"))
                {
                    inEncryptedData = false;
                    FinishDecryption();
                    ((Rmz)this).h("Found EncryptedData element end tag, decrypt succeeded.");
                }

                if (f(elementName, "CipherValue", "http://www.w3.org/2001/04/xmlenc#") && inEncryptedData &&
                            !inEncryptedKey)
                {
                    inCipherValue = false;
                }
            }

            if (!consumed)
            {
                base.AP(nodeType, rawText, prefix, elementName, namespaceUri);
            }
        }

        /// <summary>
        /// Runs at the EncryptedData opening tag. It finds the Rkf by the current element's Id and
        /// the key by that Rkf's Id. It then reports the algorithm, key name and data attributes to
        /// the listener and sets up the decryptor with symmetricKey or with the unwrapped key.
        /// </summary>
        private void StartDecryption()
        {
            RBx id = new RBx();
            Rkf data;
            Rkf key;
            String algorithm;
            RBx digestAlgorithm;

            id.q(ff("Id"));
            data = FindEncryptedData(id.f());
            // The key lookup uses the Id stored in the matched Rkf's u, not the attribute read
            // just above.
            key = FindEncryptedKey(data.u.f());
            algorithm = T(data.q.f());
            digestAlgorithm = new RBx();
            if (key != null)
            {
                D(key.O.f(), digestAlgorithm);
            }

            ((Rmz)this).h(jx("Algorithm: {0}", algorithm));
            ((Rmz)this).h(jx("DigestMethod Algorithm: {0}", digestAlgorithm.f()));
            listener.um(algorithm);
            // The KeyName from the EncryptedKey's KeyInfo is preferred. The data's own KeyName is
            // used only when no key was found and J has content.
            if (key != null)
            {
                listener.uV(key.k.J.f());
            }
            else if (data.k.J.n() > 0)
            {
                listener.uV(data.k.J.f());
            }

            listener.QW(data.u.f(), p(data.H.f()), data.igo.f());
            if (key == null)
            {
                decryptor.a(this, symmetricKey, algorithm);
            }
            else
            {
                RBf unwrappedKey = new RBf();
                RBf wrappedKey = new RBf();
                Boolean useOaep = false;
                wrappedKey.c(key.W.f());
                wrappedKey.p();
                // OAEP is chosen when the key algorithm compares equal to cj or cY through K.
                // Otherwise useOaep stays false.
                if (K(Rmz.cj, key.q.f()) == 0 ||
                            K(Rmz.cY, key.q.f()) == 0)
                {
                    ((Rmz)this).h("Using OAEP.");
                    useOaep = true;
                }

                RmU rsa = new RmU(null, new object());
                ((Rmz)this).h("Starting to decrypt SymmetricKey using input Cert. Algorithm: RSA.");
                rsa.s(useOaep);
                if (useOaep)
                {
                    RBx mgfName = new RBx();
                    L(key.igp.f(), mgfName);
                    // A missing MGF defaults to Rmz.X.
                    if (mgfName.n() == 0)
                    {
                        L(Rmz.X, mgfName);
                    }

                    rsa.e(mgfName.f());
                    // The OAEPparams text passes through iE and RVi.T before it reaches rsa. This
                    // step is skipped when the text is empty.
                    if (key.t.n() > 0)
                    {
                        RBx encodedParams = new RBx();
                        RBx oaepParams = new RBx();
                        encodedParams.f(key.t.f());
                        encodedParams.iE();
                        RVi.T(encodedParams.X(), encodedParams.n(), oaepParams);
                        rsa.M(oaepParams.f());
                    }
                }

                rsa.v(wrappedKey.h());
                // The digest comes from DigestMethod, or "SHA1" when DigestMethod is empty.
                if (digestAlgorithm.n() > 0)
                {
                    rsa.D(((Rmz)this).v(digestAlgorithm.f()));
                }
                else
                {
                    rsa.D(((Rmz)this).v("SHA1"));
                }

                rsa.z(certificate);
                rsa.Wq();
                unwrappedKey.o(rsa.p());
                ((Rmz)this).h("SymmetricKey decrypted.");
                decryptor.a(this, unwrappedKey, algorithm);
            }
        }

        private void FinishDecryption()
        {
            decryptor.J();
        }

        private void DecryptCipherValue(String cipherValue)
        {

            decryptor.c(cipherValue);
        }

        /// <summary>
        /// An Id match comes first: the id must have a positive T(id) and K must compare it equal.
        /// A match also moves dataIndex, so later fallbacks continue after it. Otherwise the next
        /// entry after dataIndex is taken. Three elements without an Id get entries 0, 1 and 2, and
        /// a fourth gets null.
        /// </summary>
        private Rkf FindEncryptedData(String id)
        {
            for (int index = 0; index < encryptedDataList.T(); index++)
            {
                Rkf candidate = (Rkf)encryptedDataList.s(index);
                if ((((RHH)this).T(id) > 0) && (K(id, candidate.u.f()) == 0))
                {
                    dataIndex = index;
                    return candidate;
                }
            }
            if (dataIndex + 1 < encryptedDataList.T())
            {
                dataIndex++;
                return (Rkf)encryptedDataList.s(dataIndex);
            }
            return null;
        }

        /// <summary>
        /// An empty dataId walks the key list in order through keyIndex. Otherwise the first key
        /// whose V contains dataId is returned. V is stored without '#'. With no match the result
        /// is null and symmetricKey is used.
        /// </summary>
        private Rkf FindEncryptedKey(String dataId)
        {
            if (((RHH)this).T(dataId) == 0)
            {
                if (keyIndex + 1 < encryptedKeyList.T())
                {
                    keyIndex++;
                    return (Rkf)encryptedKeyList.s(keyIndex);
                }
                return null;
            }

            for (int index = 0; index < encryptedKeyList.T(); index++)
            {
                Rkf candidate = (Rkf)encryptedKeyList.s(index);
                if (candidate.V.J(dataId) != -1)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// EN is forwarded to the listener after the base handling.
        /// </summary>
        protected internal override void EN()
        {
            base.EN();
            listener.EN();
        }

        /// <summary>
        /// RkO routes all decrypted text here through owner. The text is logged when Ek is 3 and
        /// then passed on with its type unchanged.
        /// </summary>
        protected internal override void Vy(int type, string text)
        {
            if ((q() != null) && (q().Ek() == 3))
            {
                decryptedXml.f(text);
            }

            listener.Vy(type, text);
        }
    }

    /// <summary>
    /// RkU encrypts into encoded text. U sets up the cipher and a fresh IV, q and D feed plaintext,
    /// n finishes, and h returns the result when there is no owner. The IV is queued in pending so
    /// it leads the output, the layout RkO reads back.
    /// </summary>
    internal sealed class RkU : RkP
    {
        private Rki owner;

        private RTj tripleDes;

        private RTQ aes;

        private RmQ otherCipher;

        /// <summary>
        /// Holds the IV, then cipher bytes not yet encoded. Between calls fewer than three bytes
        /// are left over.
        /// </summary>
        private RBf pending = new RBf();

        private RBx encryptedText = new RBx();

        private RBx output = new RBx();
        public RkU() : base(null, new object())
        {
        }

        /// <summary>
        /// Must run before the other calls. It uses the same cipher choice and key sizes as RkO.a.
        /// </summary>
        public void U(Rki source, RBf key, String algorithm)
        {
            RBx iv = new RBx();
            owner = source;
            f.q(algorithm);
            GenerateIv(algorithm, iv);
            output.w();
            encryptedText.w();
            if (source != null)
            {
                base.q(source.q());
            }

            h("Starting to encrypt data.");
            h(jx("Algorithm: {0}.", algorithm));
            if (T())
            {
                aes = new RTQ(null, new object());
                int keySize = 128;
                if (jt(f.f(), cG))
                {
                    keySize = 192;
                }

                if (jt(f.f(), ci))
                {
                    keySize = 256;
                }

                aes.w(keySize);
                aes.J(key.h());
                aes.T(iv.X());
                if (J())
                {
                    aes.JO(true);
                    aes.JG(128);
                    aes.L(6);
                }
            }
            else if (jM(f.f(), co))
            {
                tripleDes = new RTj(null, new object());
                tripleDes.J(key.h());
                tripleDes.T(iv.X());
            }
            else
            {
                otherCipher = new RmQ(null, new object());
                otherCipher.J(key.h());
                otherCipher.T(iv.X());
            }

            // The IV bytes are queued ahead of the first cipher output.
            pending.q(iv.X(), iv.n());
        }

        public void q(String text)
        {
            EncryptChunk(RHz.Hf(text), false);
        }

        public void D(byte[] data)
        {
            EncryptChunk(data, false);
        }

        /// <summary>
        /// This is the stream form. With writeIv true, the cipher's n() is written to destination
        /// ahead of the encrypted data. RkO.L reads ivLength leading bytes from its source before
        /// decrypting.
        /// </summary>
        public void T(RCD source, RCD destination, bool writeIv)
        {
            if (T())
            {
                if (writeIv == true)
                {
                    destination.PC(aes.n());
                }

                aes.Jb(source);
                aes.Jh(destination);
                aes.nu();
            }
            else if (jM(f.f(), co))
            {
                if (writeIv == true)
                {
                    destination.PC(tripleDes.n());
                }

                tripleDes.Jb(source);
                tripleDes.Jh(destination);
                tripleDes.nu();
            }
            else
            {
                if (writeIv == true)
                {
                    destination.PC(otherCipher.n());
                }

                otherCipher.Jb(source);
                otherCipher.Jh(destination);
                otherCipher.nu();
            }
        }

        /// <summary>
        /// The final call passes RHH.kzw with last true to flush the cipher and pending. It then
        /// logs and clears encryptedText.
        /// </summary>
        public void n()
        {
            EncryptChunk(RHH.kzw, true);
            h("Encrypting finished.");
            mU(jx("Encrypt result: {0}", encryptedText.f()));
            encryptedText.w();
        }

        /// <summary>
        /// Runs output through ixQ and stores the result back into output before returning it.
        /// output holds content only when U got a null source.
        /// </summary>
        public String h()
        {
            ixQ encoder = new ixQ(null, ((RHH)this).r);
            encoder.c(1);
            encoder.L(output.X());
            encoder.R();
            encoder.h();
            output.h(encoder.z());
            return output.f();
        }

        private void EncryptChunk(byte[] data, Boolean last)
        {
            byte[] encrypted = null;
            if (T())
            {
                encrypted = aes.o(data, last);
            }
            else if (jM(f.f(), co))
            {
                encrypted = tripleDes.o(data, last);
            }
            else
            {
                encrypted = otherCipher.o(data, last);
            }


            // Nothing is emitted when the cipher returns no bytes, so pending bytes, including the
            // IV, wait for a later call.
            if (encrypted.Length > 0)
            {
                pending.g(encrypted);
                // count is rounded down to a multiple of three, so each encoded piece covers whole
                // three-byte groups. With 20 pending bytes, 18 are encoded and 2 wait. On the last
                // call everything is taken.
                int count = pending.w() / 3 * 3;
                RBx encoded = new RBx();
                RBf chunk = new RBf();
                if (last == true)
                {
                    count = pending.w();
                }

                chunk.q(pending.h(), count);
                encoded.q(RHz.HD(RHz.w(chunk.h(), false)));
                jB(pending, count);
                LogEncrypted(encoded.f());
                if (owner != null)
                {
                    owner.Vy(0, encoded.f());
                }
                else
                {
                    output.f(encoded.f());
                }
            }
        }

        private void LogEncrypted(String text)
        {
            if ((q() != null) && (q().Ek() == 3))
            {
                encryptedText.f(text);
            }
        }

        /// <summary>
        /// The IV size is 128 bits for the T group, 64 for co or cW, and 96 for the J group. The J
        /// check comes last so it overrides the 128 from T. Dividing by 8 gives 16, 8 or 12 bytes.
        /// The T and J tests read f, which U sets before calling this.
        /// </summary>
        private void GenerateIv(String algorithm, RBx iv)
        {
            int ivBits = 0;
            if (T())
            {
                ivBits = 128;
            }

            if (jM(algorithm, co) ||
                        jM(algorithm, cW))
            {
                ivBits = 64;
            }

            if (J())
            {
                ivBits = 96;
            }

            ivBits /= 8;
            iv.w();
            RVi.B(iv, ivBits);
        }
    }
}
