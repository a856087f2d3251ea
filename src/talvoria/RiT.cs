using System;
using System.Text;

namespace talvoria
{
    /// <summary>
    /// xml document that contains edi message(s).
    /// </summary>
    sealed class RiT : RiR, iPB
    {
        /// <summary>
        /// edi document to get the fields of the edi message
        /// </summary>
        private RiR innerConverter;

        /// <summary>
        /// number of segments read in the current transaction set
        /// </summary>
        private int segmentCount;

        /// <summary>
        /// number of transaction sets in the current functional group
        /// </summary>
        private int transactionSetCount;

        /// <summary>
        /// number of functional groups in the current interchange
        /// </summary>
        private int functionalGroupCount;

        /// <summary>
        /// xml element for Interchange
        /// </summary>
        private iCN interchangeHeader;

        /// <summary>
        /// xml element for FunctionalGroup
        /// </summary>
        private iCN functionalGroupHeader;

        /// <summary>
        /// xml element for TransactionSet
        /// </summary>
        private iCN transactionSetHeader;

        /// <summary>
        /// trailer element kept until it is asked for
        /// </summary>
        private iCN pendingElement;

        /// <summary>
        /// <code>true</code> if the delimiters given in the "Delimiters" attribute in the interchange header; <code>false</code> otherwise.
        /// </summary>
        private bool delimitersGiven;

        /// <summary>
        /// flag indicating the segment and element id are included in the xml document or not.
        /// </summary>
        private bool includeIds;

        /// <summary>
        /// flag indicating the indent spaces
        /// </summary>
        private bool indent;

        /// <summary>
        /// 1 writes descriptions as comments, 0 writes them as attributes
        /// </summary>
        private int commentMode;

        private bool hasIds;
        private bool hasQualifier;

        /// <summary>
        /// xml element produced by the last parse
        /// </summary>
        private iCN resultElement;

        /// <summary>
        /// error message
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// flag indicating whether the "Delimiters" attribute is written
        /// </summary>
        private bool writeDelimiters;

        private const int StateEnvelope = 0;
        private const int StateTransactionSet = 1;
        private const int StateSkipping = 2;

        private iNz parser;

        /// <summary>
        /// the flag of current status in document processing
        /// </summary>
        private int state;
        private int skipDepth;

        private string openTransactionSetTag = "";
        private string interchangeHeaderText = "";
        private string functionalGroupHeaderText = "";
        private string transactionSetHeaderText = "";

        /// <summary>  
        ///  Initializes a new, empty instance of the RiT class.
        /// </summary>
        public RiT() : base()
        {
            InitNames();
            X(false);

            segmentCount = 0;
            this.transactionSetCount = 0;
            functionalGroupCount = 0;
            delimitersGiven = false;
            includeIds = true;
            indent = true;
            commentMode = 0;
            hasIds = false;
            hasQualifier = false;
            writeDelimiters = true;
        }

        /// <summary>
        /// Initialize a new instance of the RiT class with.
        /// </summary>
        /// <param name="autoSGE">
        /// flag to control to parse the segment and element id and to output segment that contains the segment and element id.
        /// </param>
        public RiT(bool autoSGE) : base()
        {
            InitNames();
            X(autoSGE);

            segmentCount = 0;
            this.transactionSetCount = 0;
            functionalGroupCount = 0;
            delimitersGiven = false;
            includeIds = autoSGE;
            indent = true;
            commentMode = 0;
            hasIds = false;
            hasQualifier = false;
            writeDelimiters = true;
        }

        /// <summary>
        /// Initialize the data for this instance of the RiT class with.
        /// </summary>
        /// <param name="sim">
        /// flag to control to parse the segment and element id and to output segment that contains the segment and element id.
        /// </param>
        public void X(bool sim)
        {
            base.Oi();
            this.OV();
            this.innerConverter = null;
            interchangeHeader = null;
            this.functionalGroupHeader = null;
            transactionSetHeader = null;
            pendingElement = null;

            includeIds = sim;
            indent = true;
            commentMode = 0;
            hasIds = false;
            hasQualifier = false;
            resultElement = null;
            errorMessage = null;

            parser = null;
            state = 0;
            skipDepth = 0;
        }

        /// <summary>
        /// Gets flag that indicates whether the document contains segment and element id or not.
        /// </summary>
        public bool K()
        {
            return includeIds;
        }

        /// <summary>
        /// Sets flag that indicates whether the document contains segment and element id or not. 
        /// </summary>
        public void K(bool addSegmentId)
        {
            includeIds = addSegmentId;
        }

        /// <summary>
        /// Gets flag that indicates indent.
        /// </summary>
        public bool B()
        {
            return indent;
        }

        /// <summary>
        /// sets flag that indicates indent.
        /// </summary>
        public void I(bool value)
        {
            indent = value;
        }

        /// <summary>
        /// Sets the flag on this document and on the inner converter.
        /// </summary>
        public override void VH(bool b)
        {
            // The flag is forwarded to the inner converter only when it actually changes.
            if (b != this.g())
            {
                base.VH(b);

                if (this.innerConverter != null)
                {
                    this.innerConverter.VH(b);
                }
            }
        }

        /// <summary>
        /// Gets the comment mode.
        /// </summary>
        public int v()
        {
            return commentMode;
        }

        /// <summary>
        /// Sets the comment mode.
        /// </summary>
        public void g(int mode)
        {
            commentMode = mode;
        }

        /// <summary>
        /// Gets flag that indicates the document has segment and element id or not.
        /// </summary>
        public bool T()
        {
            return hasIds;
        }

        /// <summary>
        /// Sets flag that indicates whether the document has segment and element id or not.
        /// </summary>
        public void D(bool b)
        {
            hasIds = b;
        }

        /// <summary>
        /// Gets flag that indicates whether the document has element qualifier or not.
        /// </summary>
        public bool L()
        {
            return hasQualifier;
        }

        /// <summary>
        /// Sets flag that indicates whether the document has element qualifier or not.
        /// </summary>
        public void n(bool b)
        {
            hasQualifier = b;
        }

        /// <summary>
        /// Gets the interchange header xml.
        /// </summary>
        public string f()
        {
            return interchangeHeaderText;
        }

        /// <summary>
        /// Sets the interchange header xml.
        /// </summary>
        public void J(string s)
        {
            interchangeHeaderText = s;
        }

        /// <summary>
        /// Gets the functional group header xml.
        /// </summary>
        public string xy()
        {
            return functionalGroupHeaderText;
        }

        /// <summary>
        /// Sets the functional group header xml.
        /// </summary>
        public void o(string s)
        {
            functionalGroupHeaderText = s;
        }

        /// <summary>
        /// Gets the transaction set header xml.
        /// </summary>
        public string xx()
        {
            return transactionSetHeaderText;
        }

        /// <summary>
        /// Sets the transaction set header xml.
        /// </summary>
        public void f(string s)
        {
            transactionSetHeaderText = s;
        }

        /// <summary>
        /// Gets flag that indicates whether the delimiters were given in the interchange.
        /// </summary>
        public bool xP()
        {
            return delimitersGiven;
        }

        public void a(int value)
        {
            if (this.innerConverter != null && this.innerConverter.OG() == 1)
            {
                ((RsC)this.innerConverter).a(value);
            }
        }

        public int xA()
        {
            if (this.innerConverter != null && this.innerConverter.OG() == 1)
            {
                return ((RsC)this.innerConverter).q();
            }
            // Without an RsC converter the value is reported as 1.
            return 1;
        }

        public void p(string value)
        {
            if (this.innerConverter != null && this.innerConverter.OG() == 1)
            {
                ((RsC)this.innerConverter).e(value);
            }
        }

        /// <summary>
        /// Sets flag that indicates whether the "Delimiters" attribute is written.
        /// </summary>
        public void R(bool b)
        {
            writeDelimiters = b;
        }

        /// <summary>
        /// Gets the destination edi type.
        /// </summary>
        public override int OG()
        {
            return 2;
        }

        /// <summary>
        /// Initializes the matrix of separators.
        /// </summary>
        /// <param name="sm">
        /// the matrix of existing separators
        /// </param>
        public override void Vk(Rsj sm)
        {
            // All five separators are cleared, since xml carries none of its own until a
            // Delimiters attribute supplies them.
            sm.c('\0');
            sm.X('\0');
            sm.o('\0');
            sm.B('\0');
            sm.f('\0');
        }

        public override string VP(iCN cd)
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.VP(cd);
            }
            return "";
        }

        public override string Vd(iCN cd)
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.Vd(cd);
            }
            return "";
        }

        public override string VS(iCN cd)
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.VS(cd);
            }
            return "";
        }

        public override string Vm(iCN cd)
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.Vm(cd);
            }
            return "";
        }

        public override string Ob()
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.Ob();
            }
            return base.Ob();
        }

        protected internal override void Vj(string source)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.Vj(source);
            }
            base.Vj(source);
        }

        public override RTk VV(string id)
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.VV(id);
            }
            return null;
        }

        public override string VZ(iCN cd)
        {
            if (this.innerConverter != null)
            {
                return this.innerConverter.VZ(cd);
            }
            return base.VZ(cd);
        }

        public override bool OH()
        {
            if (this.innerConverter == null)
            {
                return base.OH();
            }
            return this.innerConverter.OH();
        }

        /// <summary>
        /// Gets the inner edi data converter.
        /// </summary>
        public override RiR Oj()
        {
            return this.innerConverter;
        }

        public override void VG(iCN xmlName)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.VG(xmlName);
            }
        }

        public override iCN VA(RiG sd, string name)
        {
            return this.s(name, null);
        }

        public override string Ox()
        {
            return "";
        }

        /// <summary>
        /// Transmits the information of the interchange header segment.
        /// </summary>
        public override void Vu(iCN fhs)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.Vu(fhs);
            }
            fhs.n(this.e());
        }

        /// <summary>
        /// Transmits the information of the functional group header segment.
        /// </summary>
        public override void Vx(iCN fts)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.Vx(fts);
            }
            fts.n(a());
        }

        public override void Ql(RTf td, string name, iCN ts)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.Ql(td, name, ts);
            }
            ts.n(base.v());
        }

        public override void Vi(iCN ts)
        {
        }

        /// <summary>
        /// Transmits the information of the interchange trailer.
        /// </summary>
        public override void EZ(iCN header, iCN trailer, int count)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.EZ(header, trailer, count);
            }
            trailer.n(n());
        }

        /// <summary>
        /// Transmits the information of the functional group trailer.
        /// </summary>
        public override void QC(iCN header, iCN trailer, int count)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.QC(header, trailer, count);
            }
            trailer.n(base.B());
        }

        /// <summary>
        ///  Transmits the information of the TransactionSet trailer.
        /// </summary>
        public override void rE(RTf td, iCN header, iCN trailer, int count)
        {
            if (this.innerConverter != null)
            {
                this.innerConverter.rE(td, header, trailer, count);
            }
            trailer.n(this.c());
        }

        /// <summary>
        /// Resets all the attributes of this instance to the defaults state.
        /// </summary>
        public override void OV()
        {
            base.OV();

            openTransactionSetTag = "";
            interchangeHeaderText = "";
            transactionSetHeaderText = "";
            functionalGroupHeaderText = "";

            segmentCount = 0;
            this.transactionSetCount = 0;
            functionalGroupCount = 0;
            delimitersGiven = false;
            includeIds = true;
            indent = true;
            commentMode = 0;
            hasIds = false;
            hasQualifier = false;

            resultElement = null;
            errorMessage = null;

            parser = null;
            state = 0;
            skipDepth = 0;
        }

        /// <summary>
        /// Sets the converter for the given edi type.
        /// </summary>
        /// <param name="type">
        /// the edi type
        /// </param>
        public void v(int type)
        {
            if (type == 0)
            {
                // Only the type 0 and type 1 converters receive this document's flag from VH; the
                // others keep their own default.
                this.innerConverter = new RTw(includeIds);
                this.innerConverter.VH(this.g());

                RTw x12 = (RTw)this.innerConverter;
                x12.X(false);
                x12.I(indent);
                return;
            }
            if (type == 7)
            {
                this.innerConverter = new RsY();
                return;
            }
            if (type == 1)
            {
                this.innerConverter = new RsC();
                this.innerConverter.VH(this.g());
                return;
            }
            if (type == 3)
            {
                this.innerConverter = new RTx();
                return;
            }
            if (type == 4)
            {
                this.innerConverter = new RTN();
                return;
            }
            if (type == 5)
            {
                this.innerConverter = new Rix();
                return;
            }
            this.innerConverter = null;
        }

        /// <summary>
        /// Parses the given xml and returns the resulting element.
        /// </summary>
        /// <param name="xml">
        /// the xml text to parse
        /// </param>
        /// <param name="error">
        /// receives the error message in its first item, if any
        /// </param>
        /// <returns>
        /// the XML element or null if an error occurred.
        /// </returns>
        public iCN s(string xml, string[] error)
        {
            // The result and error are cleared first so a parse that produces nothing returns null
            // instead of a stale element.
            resultElement = null;
            errorMessage = null;
            Parse(xml);
            if (errorMessage != null)
            {
                // The error is reported only when the caller passes an array with at least one
                // slot; the method still returns null.
                if (error != null && error.Length != 0)
                {
                    error[0] = errorMessage;
                }
                return null;
            }
            return resultElement;
        }

        /// <summary>
        /// Writes the given node and its elements as xml into the buffer.
        /// </summary>
        /// <param name="node">
        /// A node of the document
        /// </param>
        /// <param name="inv">
        /// The line separator.
        /// </param>
        /// <param name="ampm">
        /// <code>true</code> to write all elements; <code>false</code> otherwise.
        /// </param>
        /// <param name="root">
        /// <code>true</code> if it's element text; <code>false</code> otherwise.
        /// </param>
        /// <param name="ms">
        /// The string buffer to hold the xml
        /// </param>
        public void g(iCN node, string inv, bool ampm, bool root, StringBuilder ms)
        {
            bool metaAdded = false;
            string name = node.D();
            string tag = name;
            if (base.J(name) || n(name))
            {
                ms.Append('<');
                ms.Append(name);
                ms.Append('>');
                return;
            }
            else if (this.D(name))
            {
                //generate a tag for TransactionSet - closing..
                if (openTransactionSetTag.Length > 0)
                {
                    ms.Append("</");
                    ms.Append(openTransactionSetTag);
                    ms.Append('>');
                    ms.Append(inv);
                }
                openTransactionSetTag = "";
                ms.Append('<');
                ms.Append(name);
                ms.Append('>');
                return;
            }
            else if (K(name))
            {
                ms.Append('<');
                ms.Append(name);
                AppendDelimiters(ms);
                if (!Rim.q(this.U()))
                {
                    ms.Append(" xmlns=\"");
                    ms.Append(this.U());
                    ms.Append("\"");
                }
                ms.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                // When the converter reports that the interchange header is not needed, no Meta
                // element is opened for it.
                if (this.innerConverter != null && !this.innerConverter.OZ())
                {
                    return;
                }
                ms.Append(inv);
                ms.Append('<');
                ms.Append("Meta");
                ms.Append('>');
                ms.Append(inv);
                metaAdded = true;
            }
            else if (I(name))
            {
                ms.Append('<');
                ms.Append(name);
                ms.Append('>');
                ms.Append(inv);
                ms.Append('<');
                ms.Append("Meta");
                ms.Append('>');
                ms.Append(inv);
                metaAdded = true;
            }
            else if (g(name))
            {
                ms.Append('<');
                ms.Append(name);
                ms.Append('>');
                ms.Append(inv);

                // The wrapper name comes from the first definition up the parent chain whose kind
                // is 0, or TX-NoSchema when none is found.
                openTransactionSetTag = this.GetTransactionSetTag(node.p());
                if (openTransactionSetTag.Length > 0)
                {
                    ms.Append('<');
                    ms.Append(openTransactionSetTag);
                    ms.Append(" ");
                    ms.Append("type");
                    ms.Append("=\"");
                    ms.Append("TransactionSet");
                    ms.Append("\">");
                    ms.Append(inv);
                }

                ms.Append('<');
                ms.Append("Meta");
                ms.Append('>');
                ms.Append(inv);
                metaAdded = true;
            }
            else
            {
                RTk ns = node.p();
                if (ns != null && commentMode == 1)
                {
                    AppendComment(ns.J(), inv, ms);
                }

                tag = Rim.Y(name, 'S');
                if (Rim.q(node.J()) && !tag.Equals(name))
                {
                    node.c(name);
                }

                ms.Append('<');
                ms.Append(tag);
                ms.Append(" ");
                ms.Append("type");
                ms.Append("=\"");
                ms.Append("Segment");
                ms.Append("\"");

                if (!Rim.q(node.J()))
                {
                    ms.Append(" ");
                    ms.Append("SegmentName");
                    ms.Append("=\"");
                    ms.Append(node.J());
                    ms.Append("\"");
                }

                if (ns != null && commentMode == 0)
                {
                    AppendDescription(ns.J(), ms);
                }

                ms.Append('>');
                ms.Append(inv);
            }
            string[] lastName = new string[1];
            int count;
            {
                count = ampm ? node.M() : node.a();
                for (int index = 0; index < count; index++)
                {
                    //          The segment element
                    iBQ element = node.s(index);
                    int repeats = ampm ? element.p() : element.X();

                    if (element.D())
                    {
                        if (repeats > 0)
                        {
                            for (int repeat = 0; repeat < repeats; repeat++)
                            {
                                AppendComposite(ms, element, repeat, inv, lastName, ampm, root);
                            }
                        }
                        else
                        {
                            AppendComposite(ms, element, -1, inv, lastName, ampm, root);
                        }
                    }
                    else
                    {
                        if (repeats > 0)
                        {
                            for (int repeat = 0; repeat < repeats; repeat++)
                            {
                                AppendElement(ms, element, repeat, inv, lastName, root);
                            }
                        }
                        else
                        {
                            AppendElement(ms, element, -1, inv, lastName, root);
                        }
                    }
                }
            }

            // When a Meta element was opened only Meta is closed here; the envelope element itself
            // stays open for later content.
            if (metaAdded)
            {
                ms.Append("</");
                ms.Append("Meta");
                ms.Append('>');
            }
            else
            {
                ms.Append("</");
                ms.Append(tag);
                ms.Append('>');
            }
        }

        /// <summary>
        /// Gets the xml elment.
        /// </summary>
        /// <param name="name">
        /// the xml element name.
        /// </param>
        /// <returns>
        /// the xml element or generated one if it's not there.
        /// </returns>
        private iCN TakeElement(string name)
        {
            // The pending element is consumed on every call; it is reused only if its name
            // matches, otherwise a bare element with that name is made so the trailer is always
            // produced even when absent from the xml.
            iCN element = pendingElement;
            pendingElement = null;

            if ((element == null) || (!Rim.U(element.D(), name)))
            {
                element = new iCN();
                element.n(name);
            }
            return element;
        }

        /// <summary>
        /// Initialize the xml element names.
        /// </summary>
        private void InitNames()
        {
            base.G = new string[] {"Interchange", "FunctionalGroup", "TransactionSet", "/TransactionSet", "/FunctionalGroup", "/Interchange" };
        }

        /// <summary>
        /// Appends a comment into the XML buffer.
        /// </summary>
        /// <param name="comment">
        /// The comment buffer
        /// </param>
        /// <param name="inv">
        /// The line separator.
        /// </param>
        /// <param name="ms">
        /// the xml element buffer.
        /// </param>
        private void AppendComment(string comment, string inv, StringBuilder ms)
        {
            if (comment == null || comment.Length <= 0)
            {
                return;
            }

            ms.Append("<!--");
            p(comment, ms);
            ms.Append("-->");
            ms.Append(inv);
        }

        /// <summary>
        /// Appends an element code and its value into the XML buffer.
        /// </summary>
        /// <param name="code">
        /// element code
        /// </param>
        /// <param name="value">
        /// element value
        /// </param>
        /// <param name="text">
        /// <code>true</code> if it's element text; <code>false</code> otherwise.
        /// </param>
        /// <param name="ms">
        /// the xml element buffer.
        /// </param>
        private void AppendCodeValue(string code, string value, bool text, StringBuilder ms)
        {
            if (commentMode == 1)
            {
                AppendComment(value, "", ms);
            }

            if (text)
            {
                if (code == null || code.Length == 0)
                {
                    ms.Append("<");
                    ms.Append("Code");
                    ms.Append("/>");
                }
                else
                {
                    ms.Append("<");
                    ms.Append("Code");
                    ms.Append(">");
                    ms.Append(code);
                    ms.Append("</");
                    ms.Append("Code");
                    ms.Append(">");
                }

                if (value == null || value.Length == 0)
                {
                    ms.Append("<");
                    ms.Append("Value");
                    ms.Append("/>");
                    return;
                }
                ms.Append("<");
                ms.Append("Value");
                ms.Append(">");
                p(value, ms);
                ms.Append("</");
                ms.Append("Value");
                ms.Append(">");
                return;
            }
            ms.Append(code);
        }

        /// <summary>
        /// Appends a description attribute into the XML buffer.
        /// </summary>
        /// <param name="comment">
        /// The comment buffer
        /// </param>
        /// <param name="ms">
        /// the xml element buffer.
        /// </param>
        private void AppendDescription(string comment, StringBuilder ms)
        {
            if (comment == null || comment.Length <= 0)
            {
                return;
            }

            ms.Append(" ");
            ms.Append("desc");
            ms.Append("=\"");
            p(comment, ms);
            ms.Append("\"");
        }

        /// <summary>
        /// Converts the xml node of a segment to its element.
        /// </summary>
        /// <param name="ts">
        /// The xml node of the segment
        /// </param>
        /// <returns>
        /// the element for the segement 
        /// </returns>
        private iCN ToElement(iNB ts)
        {
            iCN segment = new iCN();
            segment.n(StripPrefix(ts.J()));

            // There is attribute that holds its original segment name.
            string segmentName = ts.a("SegmentName");
            if (!Rim.q(segmentName))
            {
                segment.n(segmentName);
            }

            iBQ previous = null;
            string previousName = "";
            bool previousComposite = false;
            bool isNew = true;
            for (iNB child = ts.tv(); child != null; child = child.tB())
            {
                iBQ element = null;
                string childName = StripPrefix(child.J());
                // A child counts as composite when it says so in its type attribute, or when it
                // has children other than exactly a Code followed by a Value pair, which is the
                // shape AppendCodeValue writes for coded simple elements.
                bool composite = Rim.p(child.a("type"), "Composite") || (child.tR() > 0 && !(child.tR() == 2 && "Code".Equals(child.ra(0).J()) && "Value".Equals(child.ra(1).J())));
                bool noRepeat = Rim.p(child.a("repeat"), "false");

                isNew = true;
                // Consecutive children with the same name and the same composite kind are merged
                // into one element as repetitions, unless the child carries repeat="false", which
                // forces a new element.
                if (!noRepeat && previous != null && previousName.Equals(childName) && previousComposite == composite)
                {
                    element = previous;
                    element.jp();
                    isNew = false;
                }
                else
                {
                    element = new iBQ();
                    element.B(childName);

                    previous = element;
                    previousName = childName;
                    previousComposite = composite;
                }

                if (composite)
                {
                    for (int index = 0; index < child.tR(); index++)
                    {
                        iNB componentNode = child.ra(index);

                        //              Retrieve the data associated with the current segment element.
                        iBD component = new iBD();
                        component.c(StripPrefix(componentNode.J()));

                        if (Rim.p(componentNode.a("type"), "Composite") || (componentNode.tR() > 0 && !(componentNode.tR() == 2 && "Code".Equals(componentNode.ra(0).J()) && "Value".Equals(componentNode.ra(1).J()))))
                        {
                            //                Place the element information in the component.
                            for (int subIndex = 0; subIndex < componentNode.tR(); subIndex++)
                            {
                                iNB subNode = componentNode.ra(subIndex);
                                iBD subComponent = new iBD();
                                subComponent.c(StripPrefix(subNode.J()));
                                subComponent.L(subNode.aa());
                                component.TE(subComponent);
                            }
                        }
                        else
                        {
                            //                Place the information of the element in the 
                            //                current element association.
                            if (componentNode.tR() <= 0)
                            {
                                component.L(componentNode.aa());
                            }
                            else
                            {
                                // A Code/Value pair is read back through its first child, so the
                                // code rather than the description becomes the element value.
                                component.L(componentNode.ra(0).aa());
                            }
                        }

                        //              Place the element association in the element.
                        element.v(component);
                    }
                }
                else
                {
                    //              Handle the situation where the segment element is not 
                    //              a composite element.
                    if (child.tR() <= 0)
                    {
                        element.J(child.aa());
                    }
                    else
                    {
                        element.J(child.ra(0).aa());
                    }
                }

                //          Place the current element in the segment.
                if (isNew)
                {
                    segment.An(element);
                }
            }
            return segment;
        }

        /// <summary>
        /// Writes a composite element into the XML buffer.
        /// </summary>
        /// <param name="ms">
        /// the xml element buffer.
        /// </param>
        /// <param name="cd">
        /// the composite element
        /// </param>
        /// <param name="idx">
        /// index of the repetition, or -1.
        /// </param>
        /// <param name="inv">
        /// The line separator.
        /// </param>
        /// <param name="rootName">
        /// name of the last written element
        /// </param>
        /// <param name="ampm">
        /// <code>true</code> to write all components; <code>false</code> otherwise.
        /// </param>
        /// <param name="text">
        /// <code>true</code> if it's element text; <code>false</code> otherwise.
        /// </param>
        private void AppendComposite(StringBuilder ms, iBQ cd, int idx, string inv, string[] rootName, bool ampm, bool text)
        {
            RsQ definition = cd.w();
            cd.e(hasIds);
            StringBuilder content, subContent;

            string name = Rim.I(cd.c());

            if (definition != null && commentMode == 1)
            {
                AppendComment(definition.J(), inv, ms);
            }

            ms.Append("<");
            ms.Append(name);
            ms.Append(" ");
            ms.Append("type");
            ms.Append("=\"");
            ms.Append("Composite");
            ms.Append("\"");
            // A second consecutive element with the same name would be merged as a repetition on
            // reading; repeat="false" on its first or only occurrence keeps it a separate element.
            if (!Rim.U(rootName[0], name))
            {
                rootName[0] = name;
            }
            else if ((idx == -1) || (idx == 0))
            {
                ms.Append(" ");
                ms.Append("repeat");
                ms.Append("=\"");
                ms.Append("false");
                ms.Append("\"");
            }

            if (definition != null && commentMode == 0)
            {
                AppendDescription(definition.J(), ms);
            }

            ms.Append(">");
            ms.Append(inv);

            if (idx != -1)
            {
                cd.I(idx);
            }

            int componentCount = ampm ? cd.q() : cd.o();
            int position = 0;
            for (; position < componentCount; position++)
            {
                iBD component = cd.U(position);
                component.o(hasIds);
                string componentName = Rim.I(component.Y());
                if (componentName.Length <= 0)
                {
                    // Components without a name are named after the parent and their 1-based
                    // position, for example a composite C001 gets C001.1, C001.2.
                    componentName = name + "." + (position + 1).ToString();
                }

                RsQ componentDefinition = component.p();
                bool isComposite = componentDefinition != null && componentDefinition.w();
                if (componentDefinition != null && commentMode == 1)
                {
                    AppendComment(componentDefinition.J(), inv, ms);
                }

                ms.Append("<");
                ms.Append(componentName);

                if (componentDefinition != null && commentMode == 0)
                {
                    AppendDescription(componentDefinition.J(), ms);
                }

                if (isComposite)
                {
                    ms.Append(" ");
                    ms.Append("type");
                    ms.Append("=\"");
                    ms.Append("Composite");
                    ms.Append("\"");
                }
                ms.Append(">");

                content = new StringBuilder();
                if (!isComposite)
                {
                    p(component.s(), content);
                    if (componentDefinition != null && (commentMode == 1 || text))
                    {
                        string description = ((RGN)componentDefinition).o(component.s());
                        if (((RGN)componentDefinition).q())
                        {
                            AppendCodeValue(content.ToString(), description, text, ms);
                            content = null;
                        }
                    }
                }
                else
                {
                    int subCount = ampm ? component.q() : component.h();
                    if (subCount > 0)
                    {
                        ms.Append(inv);
                    }
                    for (int subPosition = 0; subPosition < subCount; subPosition++)
                    {
                        iBD subComponent = component.a(subPosition);
                        subComponent.o(hasIds);
                        string subName = Rim.I(subComponent.Y());
                        if (subName.Length <= 0)
                        {
                            subName = componentName + "." + (subPosition + 1).ToString();
                        }

                        RGN subDefinition = (RGN)subComponent.p();
                        if (subDefinition != null && commentMode == 1)
                        {
                            AppendComment(((RsQ)subDefinition).J(), inv, ms);
                        }

                        ms.Append("<");
                        ms.Append(subName);
                        if (subDefinition != null && commentMode == 0)
                        {
                            AppendDescription(((RsQ)subDefinition).J(), ms);
                        }
                        ms.Append(">");

                        subContent = new StringBuilder();
                        p(subComponent.s(), subContent);
                        if (subDefinition != null && (commentMode == 1 || text))
                        {
                            string description = subDefinition.o(subComponent.s());
                            if (subDefinition.q())
                            {
                                AppendCodeValue(subContent.ToString(), description, text, ms);
                                subContent = null;
                            }
                        }
                        if (subContent != null)
                        {
                            ms.Append(subContent.ToString());
                        }

                        ms.Append("</");
                        ms.Append(subName);
                        ms.Append(">");
                        ms.Append(inv);
                    }
                }

                if (content != null)
                {
                    ms.Append(content.ToString());
                }

                ms.Append("</");
                ms.Append(componentName);
                ms.Append(">");
                ms.Append(inv);
            }

            ms.Append("</");
            ms.Append(name);
            ms.Append(">");
            ms.Append(inv);
        }

        /// <summary>
        /// Writes a simple element into the XML buffer.
        /// </summary>
        /// <param name="ms">
        /// the xml element buffer.
        /// </param>
        /// <param name="cd">
        /// the element
        /// </param>
        /// <param name="idx">
        /// index of one repeated element, or -1.
        /// </param>
        /// <param name="inv">
        /// The line separator.
        /// </param>
        /// <param name="rootName">
        /// name of the last written element
        /// </param>
        /// <param name="text">
        /// <code>true</code> if it's element text; <code>false</code> otherwise.
        /// </param>
        private void AppendElement(StringBuilder ms, iBQ cd, int idx, string inv, string[] rootName, bool text)
        {
            if (idx != -1)
            {
                cd.I(idx);
            }
            RGN fld = (RGN)cd.w();
            if (fld != null && commentMode == 1)
            {
                AppendComment(((RsQ)fld).J(), inv, ms);
            }

            cd.e(hasIds);
            string name = Rim.I(cd.c());

            ms.Append("<");
            ms.Append(name);
            // Same rule as for composites: a repeated name that is not a repetition is marked
            // repeat="false" so ToElement keeps it separate.
            if (!name.Equals(rootName[0]))
            {
                rootName[0] = name;
            }
            else if (idx == -1 || idx == 0)
            {
                ms.Append(" ");
                ms.Append("repeat");
                ms.Append("=\"");
                ms.Append("false");
                ms.Append("\"");
            }

            if (fld != null && commentMode == 0)
            {
                AppendDescription(((RsQ)fld).J(), ms);
            }

            StringBuilder sb = new StringBuilder();
            p(cd.B(), sb);
            if (sb.Length <= 0)
            {
                //no content for the element
                if (text && fld != null && fld.q())
                {
                    ms.Append(">");
                    AppendCodeValue("", "", text, ms);
                    ms.Append("</");
                    ms.Append(name);
                    ms.Append(">");
                }
                else
                {
                    // An empty value is written as xsi:nil when the definition allows it and its
                    // second check is above zero, otherwise as a self-closing element.
                    ms.Append(fld != null && ((RsQ)fld).L() && fld.L() > 0 ? " xsi:nil=\"true\"/>" : "/>");
                }
            }
            else
            {
                ms.Append(">");
                if (fld != null && (commentMode == 1 || text) && !fld.w())
                {
                    RGN ns = fld;
                    string description = ns.o(cd.B());
                    if (ns.q())
                    {
                        AppendCodeValue(sb.ToString(), description, text, ms);
                        sb = null;
                    }
                }
                if (sb != null)
                {
                    ms.Append(sb.ToString());
                }
                ms.Append("</");
                ms.Append(name);
                ms.Append(">");
            }
            ms.Append(inv);
        }

        /// <summary>
        /// Adds the "Delimiters" attribute inside the current element.
        /// </summary>
        /// <param name="ms">
        /// the xml element buffer.
        /// </param>
        private void AppendDelimiters(StringBuilder ms)
        {
            if (!writeDelimiters)
            {
                return;
            }
            Rsj sm = this.h();
            if (sm != null && !sm.J())
            {
                // innerConverter is dereferenced here, so the Delimiters attribute needs a
                // converter to be set once separators exist.
                char base1 = this.innerConverter.OG() == 0 || this.innerConverter.OG() == 7 ? ' ' : sm.e();
                char base2 = sm.v();
                if (base2 == 0)
                {
                    base2 = ' ';
                }
                // Format is the first two separators, a dot, then two more characters where a
                // missing one becomes a space, and an optional last character; for types 0 and 7
                // the first of those is always a space.
                string str = sm.D().ToString() + sm.M().ToString() + "." + base1.ToString() + base2.ToString();
                char base3 = sm.T();
                if (base3 != 0)
                {
                    str += base3.ToString();
                }
                ms.Append(" ");
                ms.Append("Delimiters");
                ms.Append("=\"");
                p(str, ms);
                ms.Append("\"");
                return;
            }
        }

        private string GetTransactionSetTag(RGV fd)
        {
            for (; fd != null; fd = fd.f())
            {
                if (fd.L() == 0)
                {
                    return lW((RTf)fd);
                }
            }
            return "TX-NoSchema";
        }

        /// <summary>
        /// Gets the xml element name.
        /// </summary>
        /// <param name="s">
        /// an xml element name
        /// </param>
        /// <returns>
        /// the xml element name without its namespace prefix.
        /// </returns>
        private string StripPrefix(string s)
        {
            // A colon at index 0 is not treated as a prefix separator, so the name is kept
            // unchanged.
            int i = s.IndexOf(':');
            if (i > 0)
            {
                return RHz.IM(s, i + 1);
            }
            return s;
        }

        /// <summary>
        /// Appends the string to the buffer, replacing the special characters with entity notations.
        /// </summary>
        /// <param name="s">
        /// a string
        /// </param>
        /// <param name="sb">
        /// the buffer receiving the string
        /// </param>
        public static void p(string s, StringBuilder sb)
        {
            int lastNew = 0;
            int i = 0;
            int len = s.Length;
            for (i = 0; i < len; i++)
            {
                char ch = s[i];
                if (ch == '<')
                {
                    if (i > lastNew)
                    {
                        sb.Append(RHz.Nv(s, lastNew, i));
                    }
                    sb.Append("&lt;");
                    lastNew = i + 1;
                }
                else if (ch == '>')
                {
                    if (i > lastNew)
                    {
                        sb.Append(RHz.Nv(s, lastNew, i));
                    }
                    sb.Append("&gt;");
                    lastNew = i + 1;
                }
                else if (ch == '&')
                {
                    if (i > lastNew)
                    {
                        sb.Append(RHz.Nv(s, lastNew, i));
                    }
                    sb.Append("&amp;");
                    lastNew = i + 1;
                }
                else if (ch == '\'')
                {
                    if (i > lastNew)
                    {
                        sb.Append(RHz.Nv(s, lastNew, i));
                    }
                    sb.Append("&apos;");
                    lastNew = i + 1;
                }
                else if (ch == '\"')
                {
                    if (i > lastNew)
                    {
                        sb.Append(RHz.Nv(s, lastNew, i));
                    }
                    sb.Append("&quot;");
                    lastNew = i + 1;
                }
                else if (ch <= 0x1f && ch >= 0x00)
                {
                    if (i > lastNew)
                    {
                        sb.Append(RHz.Nv(s, lastNew, i));
                    }
                    sb.Append("&#x" + RHz.Hy(ch) + ";");
                    lastNew = i + 1;
                }
            }
            // When nothing needed escaping the string is appended whole, avoiding the substring
            // copies.
            if (lastNew == 0)
            {
                sb.Append(s);
                return;
            }
            if (i > lastNew)
            {
                sb.Append(RHz.Nv(s, lastNew, i));
            }
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            int lastAmp = 0;
            int i = 0;
            for (; i < s.Length; i++)
            {
                if (s[i] == '&')
                {
                    int ei = s.IndexOf(";", i, System.StringComparison.Ordinal);
                    // Only the five predefined entities are decoded; other references, including
                    // numeric ones written by p, are left as they stand.
                    if (ei > i)
                    {
                        string str = RHz.Nv(s, i, ei + 1);
                        if (str.Equals("&lt;"))
                        {
                            if (i > lastAmp)
                            {
                                sb.Append(RHz.Nv(s, lastAmp, i));
                            }
                            sb.Append("<");
                            i = ei;
                            lastAmp = ei + 1;
                        }
                        else if (str.Equals("&gt;"))
                        {
                            if (i > lastAmp)
                            {
                                sb.Append(RHz.Nv(s, lastAmp, i));
                            }
                            sb.Append(">");
                            i = ei;
                            lastAmp = ei + 1;
                        }
                        else if (str.Equals("&amp;"))
                        {
                            if (i > lastAmp)
                            {
                                sb.Append(RHz.Nv(s, lastAmp, i));
                            }
                            sb.Append("&");
                            i = ei;
                            lastAmp = ei + 1;
                        }
                        else if (str.Equals("&apos;"))
                        {
                            if (i > lastAmp)
                            {
                                sb.Append(RHz.Nv(s, lastAmp, i));
                            }
                            sb.Append("'");
                            i = ei;
                            lastAmp = ei + 1;
                        }
                        else if (str.Equals("&quot;"))
                        {
                            if (i > lastAmp)
                            {
                                sb.Append(RHz.Nv(s, lastAmp, i));
                            }
                            sb.Append("\"");
                            i = ei;
                            lastAmp = ei + 1;
                        }
                    }
                }
            }
            if (lastAmp == 0)
            {
                return s;
            }
            if (i > lastAmp)
            {
                sb.Append(RHz.Nv(s, lastAmp, i));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the xml element name of a transaction set. 
        /// </summary>
        /// <param name="td">
        /// the transaction set definition
        /// </param>
        /// <returns>
        /// the xml element name
        /// </returns>
        public static string lW(RTf td)
        {
            // For example a definition whose B() gives 850 produces TX-850.
            return "TX-" + td.B();
        }

        private void Parse(string s)
        {
            // The parser is created once and reused for later calls; OV and X clear it so settings
            // such as hasQualifier are taken again.
            if (parser == null)
            {
                parser = new iNz(this, new object());
                parser.fn(true);
                parser.fz(false);
                parser.c(hasQualifier);
                parser.fw(false);
            }

            parser.fI(s);
        }

        /// <summary>
        /// Process a 'implicit element start' event for this document.
        /// </summary>
        /// <param name="uri">
        /// The element's Namespace URI
        /// </param>
        /// <param name="name">
        /// The element's name
        /// </param>
        /// <param name="qName">
        /// The element's qualified name
        /// </param>
        /// <param name="atts">
        /// The element's attribute flag
        /// </param> 
        public void yP(string uri, string name, string qName, bool atts)
        {
            if (state == StateSkipping)
            {
                //skip the nested elements of a segment
                skipDepth++;
                return;
            }

            switch (state)
            {
                case StateEnvelope:
                    name = this.StripPrefix(name);

                    if (name.Equals("Interchange"))
                    {
                        delimitersGiven = false;
                        string delimiters = parser.ff("Delimiters");

                        // "UNA" is three characters, so a Delimiters value of at least five
                        // characters is accepted and prefixed with "UNA" to be read as a service
                        // string advice; shorter values leave delimitersGiven false and the
                        // existing separators untouched.
                        if (delimiters.Length >= 8 - "UNA".Length)
                        {
                            Rsj sm = this.h();
                            RsC.q("UNA" + delimiters, sm);
                            Vb(sm);
                            delimitersGiven = true;
                        }

                        // A converter that reports the header is not needed is reused without
                        // reading a header; otherwise the header comes from the stored header text
                        // when it is set, else it is handled when its Meta element ends.
                        bool exists = this.innerConverter != null && !this.innerConverter.OZ();
                        if (exists || interchangeHeaderText.Length > 0)
                        {
                            iNB header = null;
                            if (!exists)
                            {
                                header = ParseFragment(interchangeHeaderText, hasQualifier);
                            }

                            this.BeginInterchange(header, exists);

                            if (header != null)
                            {
                                header.at();
                            }
                        }
                        return;
                    }
                    else if (functionalGroupHeaderText.Length > 0 && name.Equals("FunctionalGroup"))
                    {
                        iNB header = ParseFragment(functionalGroupHeaderText, hasQualifier);
                        this.BeginFunctionalGroup(header);
                        header.at();
                        return;
                    }
                    else if (transactionSetHeaderText.Length > 0 && Rim.p(parser.ff("type"), "TransactionSet"))
                    {
                        iNB header = ParseFragment(transactionSetHeaderText, hasQualifier);
                        this.BeginTransactionSet(header, parser.Fq());
                        header.at();
                        // Once a transaction set starts, later elements are treated as loops or
                        // segments until its end event.
                        state = StateTransactionSet;
                        return;
                    }
                    break;

                case StateTransactionSet:

                    string type = parser.ff("type");
                    // An element without a type attribute whose name contains Loop is treated as a
                    // loop, so it is stepped into rather than read as a segment.
                    if (type.Length == 0 && name.Contains("Loop"))
                    {
                        type = "Loop";
                    }

                    if (!Rim.p(type, "Loop"))
                    {
                        // An explicit type other than Loop or Segment stops with an error message
                        // that s reports, and no result is returned.
                        if (type.Length > 0 && !Rim.p(type, "Segment"))
                        {
                            errorMessage = "Invalid type value (" + type + "), it must be TransactionSet, Loop, or Segment.";

                            return;
                        }
                        state = StateSkipping;
                        skipDepth = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Process a 'implicit element end' event for this document.
        /// </summary>
        /// <param name="uri">
        /// The element's Namespace URI
        /// </param>
        /// <param name="name">
        /// The element's name
        /// </param>
        /// <param name="qName">
        /// The element's qualified name
        /// </param>
        /// <param name="atts">
        /// The element's attribute flag
        /// </param>
        public void yk(string uri, string name, string qName, bool atts)
        {
            int previousDepth;
            if (state == StateSkipping)
            {
                previousDepth = skipDepth;
                --skipDepth;
                if (previousDepth > 0)
                {
                    return;
                }
            }

            switch (state)
            {
                case StateEnvelope:

                    name = this.StripPrefix(name);
                    if (Rim.p(name, "Meta"))
                    {
                        //Interchange & FunctionalGroup & TransactionSet
                        iNB parent = parser.Fq().tg();
                        if (parent != null)
                        {
                            name = this.StripPrefix(parent.J());
                            if (name.Equals("Interchange"))
                            {
                                this.BeginInterchange(parser.Fq(), this.innerConverter != null && !this.innerConverter.OZ());
                            }
                            else if (name.Equals("FunctionalGroup"))
                            {
                                this.BeginFunctionalGroup(parser.Fq());
                            }
                            else if (Rim.p(parent.a("type"), "TransactionSet"))
                            {
                                BeginTransactionSet(parser.Fq(), parent);
                                state = StateTransactionSet;
                            }
                            else
                            {
                                resultElement = ToElement(parser.Fq());
                            }
                        }
                        else
                        {
                            resultElement = ToElement(parser.Fq());
                        }

                        parser.fB(true);
                        return;
                    }
                    else if (Rim.p(parser.Fq().a("type"), "Segment"))
                    {
                        //Segment
                        iCN segment = ToElement(parser.Fq());
                        // A functional group or interchange trailer segment is kept pending until
                        // its enclosing element closes, so TakeElement can reuse it and have its
                        // count filled in.
                        if (name.Equals(base.B()) || name.Equals(n()))
                        {
                            pendingElement = segment;
                            return;
                        }
                        else if (this.innerConverter != null && this.innerConverter.OG() == 0 && name.Equals("TA1"))
                        {
                            //TA1 - the last segment of the interchange header.
                            resultElement = segment;
                            return;
                        }
                        // Any other segment at envelope level, outside a transaction set, is
                        // rejected as incomplete input.
                        throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
                    }
                    else if (name.Equals("TransactionSet"))
                    {
                        parser.fB(true);
                        return;
                    }
                    else if (name.Equals("FunctionalGroup"))
                    {
                        resultElement = this.TakeElement(base.B());
                        this.innerConverter.QC(this.functionalGroupHeader, resultElement, this.transactionSetCount);

                        parser.fB(true);
                        this.functionalGroupHeader = null;
                        return;
                    }
                    else if (name.Equals("Interchange"))
                    {
                        resultElement = this.TakeElement(n());
                        // When the interchange had no functional groups, the trailer count falls
                        // back to the number of transaction sets read directly under the
                        // interchange.
                        this.innerConverter.EZ(interchangeHeader, resultElement, functionalGroupCount == 0 ? this.transactionSetCount : functionalGroupCount);

                        parser.fB(true);
                        interchangeHeader = null;
                        return;
                    }
                    break;

                case StateTransactionSet:
                    if (Rim.p(parser.Fq().a("type"), "TransactionSet"))
                    {
                        resultElement = this.TakeElement(this.c());
                        // The count passed is the segments read inside the transaction set plus 2,
                        // so the header and trailer segments are included; for example 10 body
                        // segments give a count of 12.
                        this.innerConverter.rE(null, transactionSetHeader, resultElement, segmentCount + 2);
                        state = StateEnvelope;
                        transactionSetHeader = null;
                    }

                    parser.fB(true);
                    return;

                case StateSkipping:

                    iCN element = ToElement(parser.Fq());
                    // Trailer segments met inside a transaction set are held in pendingElement for
                    // TakeElement instead of being returned, and they are not counted in
                    // segmentCount.
                    if (element.D().Equals(this.c()) || element.D().Equals(base.B()) || element.D().Equals(n()))
                    {
                        pendingElement = element;
                    }
                    else
                    {
                        resultElement = element;
                        // Only non-trailer segments are counted, which keeps the trailer count
                        // consistent with the plus 2 used when the transaction set closes.
                        segmentCount++;
                    }

                    state = StateTransactionSet;
                    parser.fB(true);
                    break;
            }
        }

        /// <summary>
        /// Process a 'implicit element attribute' event for this document. 
        /// </summary>
        /// <param name="name">
        /// The attribute's name
        /// </param>
        public void EF(string name)
        {
            //No-op
        }

        /// <summary>
        /// Process a 'step into element' event for this document. 
        /// </summary>
        /// <param name="name">
        /// The element's name
        /// </param>
        public void Et(string name)
        {
            //No-op
        }

        /// <summary>
        /// Process a 'step out of element' event for this document. 
        /// </summary>
        /// <param name="name">
        /// The element's name
        /// </param>
        public void EW(string name)
        {
            //No-op
        }

        /// <summary>
        /// Process a 'specified character' event for this document.
        /// </summary>
        /// <param name="code">
        /// The code
        /// </param>
        /// <param name="c">
        /// The character
        /// </param> 
        public void FG(int code, string c)
        {
            //No-op
        }

        public void Sb(string str, string[] stra)
        {
            //No-op
        }

        /// <summary>
        /// Process a 'processing instruction' event for this document.
        /// </summary>
        /// <param name="target">
        /// The processing instruction's target
        /// </param>
        public void EA(string target)
        {
            //No-op
        }

        /// <summary>
        /// Process a 'plain text chunk' event for this document.
        /// </summary>
        /// <param name="text">
        /// The text being handled
        /// </param>
        public void EN(string text)
        {
            //No-op, ignore
        }

        /// <summary>
        /// Process a 'implicit comment' event for this document.
        /// </summary>
        /// <param name="text">
        /// The comment being handled
        /// </param>
        public void Ey(string text)
        {
            //No-op, ignore
        }

        /// <summary>
        /// Emits a warning; an empty body.
        /// </summary>
        /// <param name="field">
        /// which field
        /// </param>
        /// <param name="msg">
        /// message
        /// </param>
        public void SH(string field, string msg)
        {

        }

        /// <summary>
        /// Emits a warning; an empty body.
        /// </summary>
        /// <param name="field">
        /// which field
        /// </param>
        /// <param name="rule">
        /// no this rule
        /// </param>
        public void Sj(string field, string rule)
        {

        }

        /// <summary>
        /// Starts an interchange: chooses the converter from the header segment and builds the header element.
        /// </summary>
        /// <param name="fake">
        /// xml node of the interchange header
        /// </param>
        /// <param name="exist">
        /// <code>true</code> if a converter already exists; <code>false</code> otherwise.
        /// </param>
        private void BeginInterchange(iNB fake, bool exist)
        {
            if (!exist && fake != null)
            {
                string nm = "";
                iNB st = fake.ra(0);

                if (st == null)
                {
                    if (this.innerConverter != null && this.innerConverter.OG() == 5)
                    {
                        nm = "FHS";
                    }
                    else
                    {
                        throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
                    }
                }
                else
                {
                    nm = this.StripPrefix(st.J());
                }

                // The converter is chosen from the first segment name of the header: ISA gives
                // type 0, DXS 7, UNB 1, STX 3, FHS 5; any other name clears the converter.
                if (nm.StartsWith("ISA", System.StringComparison.Ordinal))
                {
                    this.v(0);
                    base.G = this.innerConverter.Y();

                    // For types 0 and 7 the fifth separator taken from the Delimiters attribute is
                    // cleared before the separators are applied.
                    if (delimitersGiven)
                    {
                        Rsj sm = new Rsj();
                        sm.Gx(this.h());
                        sm.f('\0');
                        Vb(sm);
                    }
                }
                else if (nm.StartsWith("DXS", System.StringComparison.Ordinal))
                {
                    this.v(7);
                    base.G = this.innerConverter.Y();

                    if (delimitersGiven)
                    {
                        Rsj sm = new Rsj();
                        sm.Gx(this.h());
                        sm.f('\0');
                        Vb(sm);
                    }
                }
                else if (nm.StartsWith("UNB", System.StringComparison.Ordinal))
                {
                    this.v(1);
                    base.G = this.innerConverter.Y();
                }
                else if (nm.StartsWith("STX", System.StringComparison.Ordinal))
                {
                    this.v(3);
                    base.G = this.innerConverter.Y();
                }
                else if (nm.StartsWith("FHS", System.StringComparison.Ordinal))
                {
                    this.v(5);
                    base.G = this.innerConverter.Y();
                }
                else
                {
                    this.v(-1);
                }

                // If the header does not start with the converter's own header segment name, no
                // interchange is begun and interchangeHeader stays null, so later group or
                // transaction set starts throw.
                if (this.innerConverter == null || !nm.StartsWith(this.innerConverter.e(), System.StringComparison.Ordinal))
                {
                    return;
                }
            }
            else if (exist)
            {
                base.G = this.innerConverter.Y();
            }
            else
            {
                return;
            }

            this.interchangeHeader = (fake == null) ? new iCN() : ToElement(fake);
            this.interchangeHeader.n(this.innerConverter.e());
            pendingElement = null;

            if (this.innerConverter is RsC)
            {
                iBQ el = this.interchangeHeader.s(0);

                if (el != null && el.D())
                {
                    // For an RsC converter, the second component of the first header element, when
                    // present, is passed to the converter.
                    string value = el.U(1).s();
                    if (!RHz.Lx(value))
                    {
                        ((RsC)this.innerConverter).a(Rim.f(value));
                    }
                }
            }

            // All counters restart with each interchange.
            functionalGroupCount = this.transactionSetCount = segmentCount = 0;
            resultElement = interchangeHeader;
        }

        private void BeginFunctionalGroup(iNB fake)
        {
            // A functional group outside a begun interchange is rejected.
            if (interchangeHeader == null)
            {
                throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
            }

            if (fake != null)
            {
                iNB st = fake.ra(0);
                if (st == null)
                {
                    throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
                }

                string nm = this.StripPrefix(st.J());
                // A group header not starting with the converter's group segment name is ignored
                // without error and does not count as a group.
                if (this.innerConverter != null && nm.StartsWith(this.innerConverter.a(), System.StringComparison.Ordinal))
                {
                    this.functionalGroupHeader = ToElement(fake);
                    this.functionalGroupHeader.n(this.innerConverter.a());

                    pendingElement = null;
                    functionalGroupCount++;

                    // Transaction set and segment counts restart for each group.
                    this.transactionSetCount = segmentCount = 0;
                    resultElement = this.functionalGroupHeader;
                }
            }
        }

        private void BeginTransactionSet(iNB xmlName, iNB tsp)
        {
            if (interchangeHeader == null)
            {
                throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
            }

            // When no group header is open, the ancestors are searched; a FunctionalGroup ancestor
            // means the group header was never read, which is invalid input.
            if (this.functionalGroupHeader == null && tsp != null)
            {
                do
                {
                    if ("FunctionalGroup".Equals(this.StripPrefix(tsp.J())))
                    {
                        throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
                    }
                    tsp = tsp.tg();
                }
                while (tsp != null);
            }

            if (this.innerConverter != null && xmlName != null)
            {
                transactionSetHeader = ToElement(xmlName);
                transactionSetHeader.n(this.innerConverter.v());

                pendingElement = null;
                this.transactionSetCount++;

                segmentCount = 0;
                resultElement = transactionSetHeader;
            }
        }

        private static iNB ParseFragment(string m, bool val)
        {
            iNz fragmentParser = new iNz(null, new object());
            fragmentParser.fn(true);
            fragmentParser.fz(false);
            fragmentParser.c(val);
            fragmentParser.fI(m);
            // The result is the first child of the fragment's root, taken as the header xml node.
            return fragmentParser.BI("/[1]");
        }
    }
}
