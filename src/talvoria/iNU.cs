namespace talvoria
{
    using System;

    /// <summary>
    /// The XML parser for HTTPTransferClient objects.
    /// </summary>
    internal sealed class iNU : iNz
    {
        /// <summary>
        /// No multistatus element has been entered yet.
        /// </summary>
        private const int StateStart = 0;

        /// <summary>
        /// Inside a multistatus element.
        /// </summary>
        private const int StateMultistatus = 1;

        /// <summary>
        /// Inside a response element.
        /// </summary>
        private const int StateResponse = 2;

        /// <summary>
        /// Inside a propstat element.
        /// </summary>
        private const int StatePropstat = 3;

        /// <summary>
        /// Inside a prop element.
        /// </summary>
        private const int StateProp = 4;

        private bool isCollection;
        private iNe client;
        private int state;
        private int skipDepth;
        private RCU currentText;
        private RCU propertyXml;
        private RBV responseXml;
        private RCU href = new RCU();
        private RCU status = new RCU();
        private RCU responseDescription = new RCU();
        private RCU displayName = new RCU();
        private RCU contentLanguage = new RCU();
        private RCU contentLength = new RCU();
        private RCU contentType = new RCU();
        private RCU lastModified = new RCU();
        private int firstPropertyIndex = -1;
        private RCi namespacePrefixes = new RCi();
        private RCi namespaceUris = new RCi();
        private RCi savedAttributes = new RCi();

        /// <summary>
        /// Creates a new instance of an XML processor for WebDAV packets.
        /// </summary>
        /// <param name="parent">The instance to use when parsing XML tags.</param>
        /// <param name="owner">User defined application object.</param>
        internal iNU(iNe parent, object owner) : base(null, owner)
        {
            client = parent;
            fn(false);
            this.fz(true);
        }

        /// <summary>
        /// Accumulates the body of the XML packet being parsed.
        /// </summary>
        /// <param name="text">The body packet.</param>
        public override void Si(string text)
        {
            if (text == null || text.Length == 0)
            {
                return;
            }

            for (int index = 0; index < text.Length; index++)
            {
                char ch = text[index];
                if (this.propertyXml != null)
                {
                    this.propertyXml.bO(ch);
                }

                if (this.responseXml != null)
                {
                    this.responseXml.w(ch);
                }

                base.Si(RHz.Nv(text, index, index + 1));
            }
        }


        /// <summary>
        /// Resets all values.
        /// </summary>
        public override void Nd()
        {
            base.Nd();
            state = 0;
        }

        /// <summary>
        /// Returns any attributes found on an XML tag as a string.
        /// </summary>
        /// <returns>A string representing all of the attributes found on an XML tag.</returns>
        private string BuildAttributes()
        {
            RCU output = new RCU();
            for (int index = 0; index < namespaceUris.T(); index++)
            {
                try
                {
                    output.bO("")
                        .bO((string) namespacePrefixes.v(index))
                        .bO("=\"")
                        .bO((string) namespaceUris.v(index))
                        .bO("\"");
                }
                catch (System.Exception)
                {
                }
            }

            for (int index = 0; index < env.T(); index++)
            {
                iNQ attribute = (iNQ) env.v(index);

                try
                {
                    output.bO(attribute.h()).bO("=\"").bO(attribute.D()).bO("\"");
                }
                catch (RBi error)
                {
                    this.GP(error);
                }
            }

            savedAttributes = (RCi) env.Clone();
            return output.p();
        }

        /// <summary>
        /// Performs event handling when an XML start tag is encountered.
        /// </summary>
        /// <param name="namespaceUri">The XML namespace URI that the tag is associated with.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="qualifiedName">The XML tag info that is currently being parsed.</param>
        /// <param name="isEmpty">If true, this is an empty tag such as &lt;this/&gt;.</param>
        public override void rC(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            this.currentText = null;

            if (skipDepth > 0 && state != 4)
            {
                skipDepth++;
                return;
            }

            string tagName = namespaceUri + localName;
            switch (state)
            {
            case 0:
                if (tagName.Equals("DAV:multistatus"))
                {
                    state = 1;
                }
                else
                {
                    skipDepth++;
                }

                break;
            case 1:
                if (tagName.Equals("DAV:response"))
                {
                    state = 2;
                    client.z();

                    this.responseXml = new RBV();
                    this.href = new RCU();

                    this.responseXml.q("<").q(qualifiedName).q(BuildAttributes()).q(">");
                }
                else
                {
                    skipDepth++;
                }

                break;
            case 2:
                if (tagName.Equals("DAV:href"))
                {
                    this.currentText = this.href;
                }
                else if (tagName.Equals("DAV:propstat"))
                {
                    state = 3;
                    firstPropertyIndex = client.ss();
                    this.status = new RCU();
                    return;
                }

                skipDepth++;
                break;
            case 3:
                if (tagName.Equals("DAV:status"))
                {
                    this.currentText = this.status;
                }
                else if (tagName.Equals("DAV:prop"))
                {
                    state = 4;
                    return;
                }
                else if (tagName.Equals("DAV:responsedescription"))
                {
                    this.currentText = this.responseDescription;
                }

                skipDepth++;
                break;
            case 4:
                if (skipDepth == 0)
                {
                    if (client.G)
                    {
                        if (tagName.Equals("DAV:displayname"))
                        {
                            this.currentText = new RCU();
                        }
                        else if (tagName.Equals("DAV:getcontentlanguage"))
                        {
                            this.currentText = new RCU();
                        }
                        else if (tagName.Equals("DAV:getcontentlength"))
                        {
                            this.currentText = new RCU();
                        }
                        else if (tagName.Equals("DAV:getcontenttype"))
                        {
                            this.currentText = new RCU();
                        }
                        else if (tagName.Equals("DAV:getlastmodified"))
                        {
                            this.currentText = new RCU();
                        }
                        else if (client.ekl.J(localName) >= 0)
                        {
                            this.currentText = new RCU();
                        }
                    }
                    else
                    {
                        this.propertyXml = new RCU();
                        this.propertyXml.bO("<").bO(qualifiedName).bO(BuildAttributes()).bO(isEmpty ? "/>" : ">");
                    }
                }

                skipDepth++;
                break;
            }
        }

        /// <summary>
        /// Performs event handling when an XML end tag is encountered.
        /// </summary>
        /// <param name="namespaceUri">The XML namespace URI that the tag is associated with.</param>
        /// <param name="localName">The local name of the tag.</param>
        /// <param name="qualifiedName">The XML tag info that is currently being parsed.</param>
        /// <param name="isEmpty">A value indicating whether the tag is an empty XML tag (ie. &lt;Tag /&gt;) when true or non-empty XML tag (ie. &lt;Tag&gt;) when false.</param>
        public override void rF(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (skipDepth > 0 && state != 4)
            {
                skipDepth--;
                return;
            }

            switch (state)
            {
            case 1:
                state = 0;
                break;
            case 2:
                state = 1;
                if (!client.G)
                {
                    client.R(this.href.p(), this.responseXml.K());
                }

                this.href = null;
                this.responseXml = null;
                break;
            case 3:
                state = 2;
                if (client.G)
                {
                    client.Y(this.href.p(), this.displayName.p(), this.contentLanguage.p(), this.contentLength.p(), this.contentType.p(),
                        this.lastModified.p(), this.isCollection);
                }
                else
                {
                    try
                    {
                        string statusCode = h(this.status.p());
                        string statusText = U(this.status.p());
                        if (!statusCode.Equals("200") && this.responseDescription.U > 0)
                        {
                            statusText = statusText + ": " + this.responseDescription.p();
                        }

                        if (firstPropertyIndex > -1 && this.status.U > 0)
                        {
                            for (int index = firstPropertyIndex; index < client.ss(); index++)
                            {
                                client.uv(index).w(statusText);
                            }
                        }
                    }
                    catch (RBi)
                    {
                    }
                }

                displayName = new RCU();
                contentLanguage = new RCU();
                contentLength = new RCU();
                contentType = new RCU();
                lastModified = new RCU();
                this.isCollection = false;

                if (client.ekl.s() > 0 && client.G)
                {
                    client.z();
                }

                firstPropertyIndex = -1;
                status = new RCU();
                break;
            case 4:
                if (skipDepth == 0)
                {
                    state = 3;
                }
                else
                {
                    skipDepth--;
                    if (skipDepth == 0)
                    {
                        string tagName = namespaceUri + localName;

                        try
                        {
                            if (client.G)
                            {
                                if (tagName.Equals("DAV:displayname"))
                                {
                                    this.displayName = this.currentText;
                                }
                                else if (tagName.Equals("DAV:getcontentlanguage"))
                                {
                                    this.contentLanguage = this.currentText;
                                }
                                else if (tagName.Equals("DAV:getcontentlength"))
                                {
                                    this.contentLength = this.currentText;
                                }
                                else if (tagName.Equals("DAV:getcontenttype"))
                                {
                                    this.contentType = this.currentText;
                                }
                                else if (tagName.Equals("DAV:getlastmodified"))
                                {
                                    this.lastModified = this.currentText;
                                }
                                else if (client.ekl.J(localName) >= 0)
                                {
                                    int count = client.ss();
                                    client.uN(count + 1);
                                    imT property = client.uv(count);
                                    property.J(localName);
                                    property.K(namespaceUri);
                                    property.a(this.currentText == null ? "" : this.currentText.p());
                                }
                            }
                            else
                            {
                                int count = client.ss();
                                client.uN(count + 1);
                                imT property = client.uv(count);
                                string attributes = "";

                                for (int index = 0; index < savedAttributes.T(); index++)
                                {
                                    if (index > 0)
                                    {
                                        attributes += " ";
                                    }

                                    iNQ attribute = (iNQ) savedAttributes.s(index);
                                    attributes =
                                        attributes + attribute.v() + ":" + attribute.h() + "=\"" + attribute.D() +
                                        "\"";
                                }

                                savedAttributes.Clear();

                                string prefix =
                                    qualifiedName.IndexOf(":", System.StringComparison.Ordinal) >= 0
                                        ? RHz.Nv(qualifiedName, 0,
                                            qualifiedName.IndexOf(":", System.StringComparison.Ordinal))
                                        : "";
                                property.L(attributes);
                                property.J(localName);
                                property.K(FindNamespace(prefix));
                                string xml = this.propertyXml.p();
                                int valueStart = xml.IndexOf(">", System.StringComparison.Ordinal) + 1;
                                int valueEnd = xml.LastIndexOf("<", System.StringComparison.Ordinal);
                                if (valueStart > 0 && valueEnd > valueStart)
                                {
                                    property.a(RHz.Nv(xml, valueStart, valueEnd));
                                }

                                propertyXml = null;
                            }
                        }
                        catch (RBi)
                        {
                        }
                    }
                    else if (skipDepth == 1 && client.G)
                    {
                        string closingTag = namespaceUri + localName;
                        if (closingTag.Equals("DAV:collection"))
                        {
                            this.isCollection = true;
                        }
                    }
                }

                break;
            }
        }

        /// <summary>
        /// Resolves the specified entity reference.
        /// </summary>
        /// <param name="name">The name to process.</param>
        /// <param name="output">The OutputStream to send processed string to.</param>
        public override void Gm(string name, RCU output)
        {
            output.c(0);

            if (name.Equals("lt"))
            {
                output.bO("<");
            }
            else if (name.Equals("gt"))
            {
                output.bO(">");
            }
            else if (name.Equals("amp"))
            {
                output.bO("&");
            }
            else if (name.Equals("apos"))
            {
                output.bO("'");
            }
            else if (name.Equals("quot"))
            {
                output.bO("\"");
            }
            else if (name.StartsWith("#", System.StringComparison.Ordinal))
            {
                try
                {
                    char ch = (char) int.Parse(RHz.IM(name, 1));
                    output.bO(ch);
                }
                catch (System.Exception)
                {
                }
            }

            if (output.U == 0)
            {
                output.bO("&" + name + ";");
            }
        }

        /// <summary>
        /// Gets the namespace declared for the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix used to locate the namespace.</param>
        /// <returns>The namespace, or an empty string if none is declared.</returns>
        private string FindNamespace(string prefix)
        {
            for (int index = 0; index < client.K().T(); index++)
            {
                iNC declaration = (iNC) client.K().s(index);
                if (declaration.B().Equals(prefix))
                {
                    return declaration.D();
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the status code of an HTTP request.
        /// </summary>
        /// <param name="statusLine">The text containing the request's status code, ie. 200</param>
        /// <returns>The HTTP request, ie. 200</returns>
        protected internal string h(string statusLine)
        {
            RCk tokens = new RCk(statusLine);
            try
            {
                tokens.v();
                return tokens.v();
            }
            catch (System.Exception)
            {
                return "200";
            }
        }

        /// <summary>
        /// Returns the status reason text of an HTTP request.
        /// </summary>
        /// <param name="statusLine">The text containing the request's status reason text, ie. OK</param>
        /// <returns>The HTTP status reason text.</returns>
        protected internal string U(string statusLine)
        {
            RCk tokens = new RCk(statusLine);
            try
            {
                tokens.v();
                string code = tokens.v();
                int start = statusLine.IndexOf(code, System.StringComparison.Ordinal) + code.Length + 1;
                if (start < statusLine.Length)
                {
                    return RHz.IM(statusLine, start);
                }

                return "OK";
            }
            catch (System.Exception)
            {
                return "OK";
            }
        }

        /// <summary>
        /// Handles event triggered when a namespace declaration is found on a tag.
        /// </summary>
        /// <param name="prefix">The namespace prefix.</param>
        /// <param name="namespaceUri">The namespace.</param>
        public override void GG(string prefix, string namespaceUri)
        {
            RCi declarations = client.K();
            bool known = false;
            for (int index = 0; index < declarations.T(); index++)
            {
                if (((iNC) declarations.s(index)).D().Equals(namespaceUri))
                {
                    known = true;
                }
            }

            if (!known)
            {
                client.K().Add(new iNC(namespaceUri, prefix));
            }

            int position = namespacePrefixes.IndexOf(prefix);

            if (position < 0)
            {
                namespacePrefixes.T(prefix);
                namespaceUris.T(namespaceUri);
            }
            else
            {
                namespaceUris.Y(namespaceUri, position);
            }
        }

        /// <summary>
        /// Handles event triggered when a namespace declaration goes out of scope.
        /// </summary>
        /// <param name="prefix">The namespace prefix.</param>
        public override void Sb(string prefix)
        {
            int position = namespacePrefixes.IndexOf(prefix);
            if (position > -1)
            {
                namespacePrefixes.ky(position);
                namespaceUris.ky(position);
            }
        }

        /// <summary>
        /// Called when character data has been received in processing of the XML packet.
        /// </summary>
        /// <param name="text">The value of the character data parsed.</param>
        public override void SH(string text)
        {
            if (this.currentText != null)
            {
                this.currentText.bO(text);
            }
        }

        /// <summary>
        /// Called when character data has been received in processing of the XML packet.
        /// </summary>
        /// <param name="type">The type of format the data was in.</param>
        /// <param name="text">The value of the character data parsed.</param>
        public override void GV(string type, string text)
        {
            if (this.currentText != null && type.Equals("CDATA"))
            {
                this.currentText.bO(text);
            }
        }
    }
}
