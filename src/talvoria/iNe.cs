namespace talvoria
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// An object used to communicate with servers using the WebDAV (Distributed Authoring and Versioning) protocol.
    /// </summary>
    internal sealed class iNe : ikk
    {
        /// <summary>
        /// The XML declaration that starts each WebDAV request packet.
        /// </summary>
        protected internal const string ejp = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

        /// <summary>
        /// An XML element name used to represent the value propfind.
        /// </summary>
        private const string PropfindElement = "propfind";

        /// <summary>
        /// An XML element name used to represent the value propertyupdate.
        /// </summary>
        private const string PropertyUpdateElement = "propertyupdate";

        /// <summary>
        /// An XML element name used to represent the value prop.
        /// </summary>
        private const string PropElement = "prop";

        /// <summary>
        /// An XML element name used to represent the value lockinfo.
        /// </summary>
        private const string LockInfoElement = "lockinfo";

        /// <summary>
        /// An XML element name used to represent the value lockscope.
        /// </summary>
        private const string LockScopeElement = "lockscope";

        /// <summary>
        /// An XML element name used to represent the value locktype.
        /// </summary>
        private const string LockTypeElement = "locktype";

        /// <summary>
        /// An XML element name used to represent the value owner.
        /// </summary>
        private const string OwnerElement = "owner";

        /// <summary>
        /// An XML element name used to represent the value href.
        /// </summary>
        private const string HrefElement = "href";

        /// <summary>
        /// An XML element name used to represent the value propname.
        /// </summary>
        private const string PropNameElement = "propname";

        /// <summary>
        /// An XML element name used to represent the value allprop.
        /// </summary>
        private const string AllPropElement = "allprop";

        /// <summary>
        /// Fundamental XML Namespace used in XML processing.
        /// </summary>
        protected internal const string ejw = "DAV:";

        /// <summary>
        /// An XML element name used to represent the value xmlns.
        /// </summary>
        private const string XmlnsAttribute = "xmlns";

        /// <summary>
        /// An XML element name used to represent the value exclusive.
        /// </summary>
        private const string ExclusiveScope = "exclusive";

        /// <summary>
        /// An XML element name used to represent the value shared.
        /// </summary>
        private const string SharedScope = "shared";

        /// <summary>
        /// An XML element name used to represent the value write.
        /// </summary>
        private const string WriteLockType = "write";

        /// <summary>
        /// Error code for a server error response.
        /// </summary>
        public const int t = 471;

        public const int ejl = 472;

        public const int ejm = 473;

        public const int U = 474;

        public const int r = 475;

        /// <summary>
        /// One or more locktoken values was not found in the WebDAV server response.
        /// </summary>
        public const int ejn = 476;

        /// <summary>
        /// Patching of WebDAV property values can't be done without specifying any values to be updated.
        /// </summary>
        public const int ejo = 477;

        /// <summary>
        /// Error code for an unknown response from a WebDAV server.
        /// </summary>
        public const int y = 9999;

        /// <summary>
        /// No value specified for a WebDAV propfind depth.
        /// </summary>
        private const int DepthNotSet = 0;

        /// <summary>
        /// Propfind depth that requests only the resource info about the collection itself.
        /// </summary>
        private const int DepthResource = 1;

        /// <summary>
        /// Propfind depth that requests all the resource info for the collection and its first level of children.
        /// </summary>
        private const int DepthChildren = 2;

        private const int OverwriteResource = 0;

        private const int KeepResource = 1;

        /// <summary>
        /// Set to 1 while a PROPFIND or PROPPATCH request is running, so that the response body is parsed.
        /// </summary>
        private int parseResponse;

        /// <summary>
        /// Header text used in DAV methods.
        /// </summary>
        private string otherHeaders = "";

        /// <summary>
        /// Holds the XML values when a XML document is saved in a string.
        /// </summary>
        private string requestBody = "";

        /// <summary>
        /// The LOCK token used for LOCK, UNLOCK, PUT, and DELETE methods.
        /// </summary>
        private string lockToken = "";

        /// <summary>
        /// LOCK scope.
        /// </summary>
        private string lockScope = "";

        /// <summary>
        /// LOCK type.
        /// </summary>
        private string lockType = "write";

        /// <summary>
        /// LOCK Owner data.
        /// </summary>
        private string lockOwner = "";

        /// <summary>
        /// LOCK Timeout data.
        /// </summary>
        private string lockTimeout = "";

        /// <summary>
        /// True while a collection listing is in progress.
        /// </summary>
        public bool G;

        /// <summary>
        /// Stores the value determining WebDAV depth info for propfind.
        /// </summary>
        private int depth;

        /// <summary>
        /// The instance responsible for parsing the WebDAV response packets.
        /// </summary>
        private iNU responseParser;

        /// <summary>
        /// The namespace declarations sent with requests.
        /// </summary>
        protected internal RCi eki = new RCi();

        /// <summary>
        /// The collection of propfind properties.
        /// </summary>
        private RCi properties = new RCi();

        /// <summary>
        /// The WebDAV collection of resources.
        /// </summary>
        private RCi resources = new RCi();

        /// <summary>
        /// The additional property names requested when listing a collection.
        /// </summary>
        public RBP ekl = new RBP();

        /// <summary>
        /// The maximum number of resources to list in a WebDAV PROPFIND listing.
        /// </summary>
        private int maxResources = -1;

        /// <summary>
        /// The data sent with PUT and POST requests.
        /// </summary>
        protected internal string ekn = "";

        /// <summary>
        /// The WebDAV Source request parameter.
        /// </summary>
        private string source = "";

        /// <summary>
        /// The WebDAV Target request parameter.
        /// </summary>
        private string target = "";
        private bool overwrite;

        /// <summary>
        /// The listener that receives this instance's events.
        /// </summary>
        private iPj listener;

        /// <summary>
        /// Creates an instance of a the HTTPTransferClient class.
        /// </summary>
        /// <param name="handler">User defined event handler for this class.</param>
        /// <param name="owner">Client application's encapsulating object.</param>
        public iNe(object handler, object owner) : base(handler, owner)
        {
            if (handler is iPj)
            {
                listener = (iPj) handler;
            }

            try
            {
                tC();
            }
            catch (RBi)
            {
            }

            EX(0L);
            responseParser = new iNU(this, owner);
        }

        /// <summary>
        /// Cleans up instance variables.
        /// </summary>
        /// <param name="disposing">Passed on to the base implementation.</param>
        public override void kt(bool disposing)
        {
            if (responseParser != null)
            {
                responseParser.Dispose();
            }

            base.kt(disposing);
        }

        /// <summary>
        /// Sets the header text used for WebDAV requests.
        /// </summary>
        /// <param name="value">The value to be set.</param>
        public override void kA(string value)
        {
            otherHeaders = RHz.f(value);
        }

        /// <summary>
        /// Sets the header text of the underlying transfer.
        /// </summary>
        /// <param name="value">The value to be set.</param>
        protected internal void v(string value)
        {
            base.kA(value);
        }

        /// <summary>
        /// Gets the header text used for WebDAV requests.
        /// </summary>
        /// <returns>The value that was set.</returns>
        public override string tN()
        {
            return otherHeaders;
        }

        /// <summary>
        /// Sets the WebDAV Depth request header.
        /// </summary>
        /// <param name="value">Value set.</param>
        public void e(int value)
        {
            depth = value;
        }

        /// <summary>
        /// Gets the depth value.
        /// </summary>
        /// <returns>Value previously set for this property.</returns>
        public int s()
        {
            return depth;
        }

        /// <summary>
        /// Writes the Depth request header for the current depth value.
        /// </summary>
        /// <param name="output">The header text being built.</param>
        private void WriteDepthHeader(RCU output)
        {
            switch (depth)
            {
            case 1:
                output.bO("Depth: 0\r\n");
                break;
            case 2:
                output.bO("Depth: 1\r\n");
                break;
            case 3:
                output.bO("Depth: infinity\r\n");
                break;
            }
        }

        /// <summary>
        /// Gets the requested resource source name.
        /// </summary>
        /// <returns>Value previously set for this property.</returns>
        public override string WE()
        {
            return source;
        }

        /// <summary>
        /// Sets the WebDAV source.
        /// </summary>
        /// <param name="value">The source value.</param>
        public override void PP(string value)
        {
            source = RHz.L(value);
        }

        /// <summary>
        /// Gets the requested resource target name.
        /// </summary>
        /// <returns>Value previously set for this property.</returns>
        public override string WQ()
        {
            return target;
        }

        /// <summary>
        /// Sets the WebDAV target.
        /// </summary>
        /// <param name="value">The target value.</param>
        public override void Pd(string value)
        {
            target = RHz.L(value);
        }

        /// <summary>
        /// Gets the data sent with PUT and POST requests.
        /// </summary>
        /// <returns>The data to be sent.</returns>
        public override string Wm()
        {
            return ekn;
        }

        /// <summary>
        /// Sets the data sent with PUT and POST requests.
        /// </summary>
        /// <param name="value">The value to be set.</param>
        public override void kx(string value)
        {
            lock (((RHH) this).r)
            {
                ekn = RHz.L(value);
            }
        }

        /// <summary>
        /// Sets the dveSourceReader for this input formatted stream. 
        /// </summary>
        /// <param name="reader">The source reader input stream.</param>
        public override void PE(RCD reader)
        {
            base.PE(reader);
            if (reader != null)
            {
                ekn = "";
            }
        }

        /// <summary>
        /// Sets the data source input stream for this component. 
        /// </summary>
        /// <param name="stream">The input stream representing the source data this component will use for command processing.</param>
        public override void PO(RCD stream)
        {
            base.PO(stream);
            if (base.l != null)
            {
                ekn = "";
            }
        }

        /// <summary>
        /// Sets the token in use for LOCK, PUT, DELETE, and UNLOCK methods.
        /// </summary>
        /// <param name="value">The token value used for the LOCK, PUT, DELETE, or UNLOCK methods.</param>
        public void c(string value)
        {
            lockToken = value != null ? value : "";
        }

        /// <summary>
        /// Gets the token in used for LOCK, PUT, DELETE, and UNLOCK methods.
        /// </summary>
        /// <returns>The token used.</returns>
        public string e()
        {
            return lockToken;
        }

        /// <summary>
        /// Sets the scope in use when creating WebDAV locks.
        /// </summary>
        /// <param name="value">The scope to use when creating WebDAV locks.</param>
        public void D(string value)
        {
            lockScope = value != null ? value : "";
        }

        /// <summary>
        /// Gets the scope in use when creating WebDAV locks.
        /// </summary>
        /// <returns>The WebDAV scope currently in use.</returns>
        public string f()
        {
            return lockScope;
        }

        /// <summary>
        /// Sets the type in use when creating WebDAV locks.
        /// </summary>
        /// <param name="value">The type value used for the LOCK method.</param>
        public void R(string value)
        {
            lockType = value != null ? value : "";
        }

        /// <summary>
        /// Gets the type in use when creating WebDAV locks.
        /// </summary>
        /// <returns>The lock type.</returns>
        public string w()
        {
            return lockType;
        }

        /// <summary>
        /// Sets the owner in use.
        /// </summary>
        /// <param name="value">The owner value used for the LOCK method.</param>
        public void o(string value)
        {
            lockOwner = value != null ? value : "";
        }

        /// <summary>
        /// Gets the WebDAV lock owner.
        /// </summary>
        /// <returns>The owner set for this instance.</returns>
        public string I()
        {
            return lockOwner;
        }

        /// <summary>
        /// Sets the timeout in seconds.
        /// </summary>
        /// <param name="seconds">The seconds to wait before giving up. Specify -1 for an infinite timeout value.</param>
        public void M(int seconds)
        {
            lockTimeout = seconds == 0 ? "" : seconds == -1 ? "Infinite" : "Second-" + seconds.ToString();
        }

        /// <summary>
        /// Gets the timeout currently set.
        /// </summary>
        /// <returns>How long to wait before timing out. -1 is returned for infinite timeout.</returns>
        public int p()
        {
            if (lockTimeout.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("second-",
                System.StringComparison.Ordinal))
            {
                return (int) long.Parse(RHz.IM(lockTimeout, "second-".Length));
            }
            else if (lockTimeout.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("infinite"))
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the collection of namespace declarations.
        /// </summary>
        /// <returns>The namespace declarations as a list.</returns>
        public RCi K()
        {
            return eki;
        }

        /// <summary>
        /// Size of the namespace declaration collection.
        /// </summary>
        /// <returns>Number of namespace declarations.</returns>
        public int Y()
        {
            return eki.T();
        }

        /// <summary>
        /// Appends the specified namespace declaration to the collection.
        /// </summary>
        /// <param name="declaration">The namespace declaration to be appended.</param>
        public void J(iNC declaration)
        {
            eki.Add(declaration);
        }

        /// <summary>
        /// Deletes the namespace declarations with the specified prefix.
        /// </summary>
        /// <param name="prefix">The value to be deleted.</param>
        public void z(string prefix)
        {
            for (int index = 0; index < eki.T(); index++)
            {
                if (((iNC) eki.v(index)).B().Equals(prefix))
                {
                    eki.ky(index);
                }
            }
        }

        /// <summary>
        /// Adds the DAV namespace declaration to the collection of namespace declarations, if a namespace declaration is not already present.
        /// </summary>
        protected internal void o()
        {
            for (int index = 0; index < eki.T(); index++)
            {
                iNC declaration = (iNC) eki.s(index);
                if ("DAV:".Equals(declaration.D()))
                {
                    return;
                }
            }

            eki.Add(new iNC("DAV:", "xmlns"));
        }

        /// <summary>
        /// Returns all namespace declarations as a string of XML attributes for a request packet.
        /// </summary>
        /// <returns>All declarations appended to one another, each preceded by a space.</returns>
        protected internal string J()
        {
            RCU output = new RCU();
            o();
            try
            {
                for (int index = 0; index < eki.T(); index++)
                {
                    iNC declaration = (iNC) eki.v(index);
                    output.bO(" " + declaration.ToString());
                }
            }
            catch (RBi)
            {
            }

            return output.p();
        }

        /// <summary>
        /// Retrieves the value of a DAVProperty at a specified index.
        /// </summary>
        /// <param name="index">The index of the DAVProperty value to retrieve.</param>
        /// <returns>The value at the specified index.</returns>
        public imT uv(int index)
        {
            uu(index);
            return (imT) properties.v(index);
        }

        /// <summary>
        /// Makes sure a DAVProperty exists at the specified index.
        /// </summary>
        /// <param name="index">The index of the DAVProperty value to retrieve.</param>
        internal void uu(int index)
        {
            if (index < 0 || index >= properties.T())
            {
                throw new RBi(202, "Invalid DAVPropertyIndex.");
            }

            if (properties.v(index) == null)
            {
                properties.Y(new imm(), index);
            }
        }

        /// <summary>
        /// Clears all DAVProperty values.
        /// </summary>
        internal void z()
        {
            properties.Clear();
        }

        /// <summary>
        /// Gets the collection of DAVProperty values.
        /// </summary>
        /// <returns>This instance's collection of DAVProperty values as a list.</returns>
        public RCi sG()
        {
            return properties;
        }

        /// <summary>
        /// Gets the number of DAVProperty values.
        /// </summary>
        /// <returns>The number of DAVProperty objects in the collection.</returns>
        public int ss()
        {
            return properties.T();
        }

        /// <summary>
        /// Allocates the specified numbers of DAVProperty objects.
        /// </summary>
        /// <param name="count">The number of object references to allocate.</param>
        internal void uN(int count)
        {
            if (count <= properties.T())
            {
                properties.U(count);
            }
            else
            {
                for (int index = properties.T(); index < count; index++)
                {
                    properties.T(new imT());
                }
            }
        }

        /// <summary>
        /// Adds a DAVProperty to the collection of DAVProperty values.
        /// </summary>
        /// <param name="property">The DAVProperty value to add.</param>
        public void ue(imT property)
        {
            properties.Add(property);
        }

        /// <summary>
        /// Removes a DAVProperty from the collection of DAVProperties.
        /// </summary>
        /// <param name="index">The index of the DAVProperty to removve.</param>
        public void ut(int index)
        {
            properties.ky(index);
        }

        /// <summary>
        /// Retrieves the value of a DAVResource at a specified index.
        /// </summary>
        /// <param name="index">The index of the DAVResource value to retrieve.</param>
        /// <returns>The value at the specified index.</returns>
        public imm uF(int index)
        {
            EnsureResource(index);
            return (imm) resources.v(index);
        }

        /// <summary>
        /// Makes sure a DAVResource exists at the specified index.
        /// </summary>
        /// <param name="index">The index of the DAVResource value to retrieve.</param>
        private void EnsureResource(int index)
        {
            if (index < 0 || index >= sQ())
            {
                throw new RBi(202, "Invalid DAVResourceIndex.");
            }

            if (resources.v(index) == null)
            {
                resources.Y(new imm(), index);
            }
        }

        /// <summary>
        /// Gets the collection of DAVResource values.
        /// </summary>
        /// <returns>This instance's collection of DAVResource values as a list.</returns>
        public RCi se()
        {
            return resources;
        }

        /// <summary>
        /// Gets the number of DAVResponse entries.
        /// </summary>
        /// <returns>The number of DAVResponse objects in the collection.</returns>
        public int sQ()
        {
            return resources.T();
        }

        /// <summary>
        /// Returns the specified query attribute value.
        /// </summary>
        /// <param name="query">An equal sign separated string specifying the name/value pair to query for.</param>
        /// <returns>The value for the query or the empty string (&quot;&quot;) if no value has been specified.</returns>
        protected internal override string QZ(RHB query)
        {
            if (query.w("MaxResources"))
            {
                if (query.T())
                {
                    return this.maxResources.ToString();
                }
                else
                {
                    this.maxResources = query.D();
                    return "";
                }
            }
            else if (query.w("IsDir"))
            {
                if (query.T())
                {
                    int index = query.s();
                    EnsureResource(index);
                    return ((imm) resources.s(index)).h().ToString();
                }
            }
            else if (query.w("QueryPropertyNames"))
            {
                string[] names;
                int nameIndex;
                if (!query.T())
                {
                    ekl.e();
                    names = RHz.NB(query.e(), ",", true);
                    for (nameIndex = 0; nameIndex < names.Length; nameIndex++)
                    {
                        ekl.p(names[nameIndex]);
                    }

                    return "";
                }

                System.Text.StringBuilder result = new System.Text.StringBuilder();
                if (ekl.s() > 0)
                {
                    result.Append(ekl.L(0));
                    for (int index = 1; index < ekl.s(); index++)
                    {
                        result.Append(",");
                        result.Append(ekl.L(index));
                    }
                }

                return result.ToString();
            }

            return base.QZ(query);
        }

        /// <summary>
        /// Finds the index of a specified custom DAVProperty with a given name.
        /// </summary>
        /// <param name="name">The DAVProperty to find.</param>
        /// <returns>The index found or -1 if property not found.</returns>
        public int ul(string name)
        {
            for (int index = 0; index < properties.T(); index++)
            {
                if (RHz.It(name, uv(index).R()))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds the first DAVProperty with an empty name in the collection of DAVProperties.
        /// </summary>
        /// <returns>An integer index value of the first empty index or -1 if no empty index is found.</returns>
        public int sf()
        {
            for (int index = 0; index < properties.T(); index++)
            {
                if (RHz.It("", uv(index).R()))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Sets a WebDAV custom property.
        /// </summary>
        /// <param name="name">The name to be set.</param>
        /// <param name="value">The text value to be set for a custom WebDAV property.</param>
        public void L(string name, string value)
        {
            int found = ul(name);
            if (found == -1)
            {
                for (int index = 0; index < properties.T(); index++)
                {
                    index = sf();
                    if (index == -1)
                    {
                        break;
                    }

                    if (uv(index).e().Equals(""))
                    {
                        found = index;
                        break;
                    }
                }
            }

            if (found == -1)
            {
                properties.T(new imT("DAV:", name, 0, "", value, ""));
            }
            else
            {
                uv(found).J(name);
                uv(found).a(value);
            }
        }

        /// <summary>
        /// Adds a namespace declaration that will be sent with requests.
        /// </summary>
        /// <param name="prefix">The namespace prefix.</param>
        /// <param name="namespaceUri">The namespace ID.</param>
        public void s(string prefix, string namespaceUri)
        {
            eki.Add(new iNC(namespaceUri, prefix));
        }

        /// <summary>
        /// Gets the current value of a custom WebDAV property.
        /// </summary>
        /// <param name="name">The WebDAV property name to use in locating the requested property.</param>
        /// <returns>The value of the specified WebDAV property.</returns>
        public string uw(string name)
        {
            for (int index = 0; index < properties.T(); index++)
            {
                if (uv(index).R().Equals(name))
                {
                    return uv(index).e();
                }
            }

            throw new RBi(472, "No such property: " + name + ".");
        }

        /// <summary>
        /// Clears all values.  Use instead of Reset when you want to clear values that wouldn't otherwise be cleared by a call to Reset.
        /// </summary>
        public override void tC()
        {
            sw();
        }

        /// <summary>
        /// Clears all values.  Use instead of Reset when you want to clear values that wouldn't otherwise be cleared by a call to Reset.
        /// </summary>
        protected internal void sw()
        {
            base.tF();
            otherHeaders = this.requestBody = this.lockToken = lockScope = lockType = lockOwner = lockTimeout = "";
            ekn = "";
            depth = 0;
            overwrite = false;
            properties.Clear();
            eki.Clear();
            ekl.e();
        }

        /// <summary>
        /// Sets the value determining whether or not WebDAV resources are overwritten.
        /// </summary>
        /// <param name="value">Indicates the value set.</param>
        public void uc(bool value)
        {
            overwrite = value;
        }

        /// <summary>
        /// Retrieves the value determining whether or not WebDAV resources are overwritten.
        /// </summary>
        /// <returns>Value for this property.</returns>
        public bool sI()
        {
            return overwrite;
        }

        /// <summary>
        /// Handles a WebDAV LOCK request.
        /// </summary>
        /// <param name="resource">The resource to be locked.</param>
        public void uS(string resource)
        {
            RCU headers = st();

            this.WriteDepthHeader(headers);

            if (lockTimeout.Length > 0)
            {
                headers.bO("Timeout: ").bO(lockTimeout).bO(RHH.d);
            }

            if (this.lockToken.Length > 0)
            {
                headers.bO("If: (<").bO(this.lockToken).bO(">)\r\n");
            }

            sA();

            base.jV(resource);
            Kc("LOCK");
            base.kA(headers.p());
            if (this.lockToken.Length == 0)
            {
                this.jl(RHz.Ho(BuildLockRequest()));
            }

            try
            {
                base.Pk(2);
            }
            finally
            {
                Kc("");
                this.jl(RHH.kzw);
            }

            if (jE(dv()).Equals("200") || jE(dv()).Equals("201"))
            {
                iNz reader = new iNz(null, ((RHH) this).r);
                reader.U(((RHH) this).u.X(dC()), true);
                if (reader.Bo("/prop/lockdiscovery/activelock/locktype/[1]"))
                {
                    reader.Bj("/prop/lockdiscovery/activelock/locktype/[1]");
                    lockType = reader.bK();
                }
                else
                {
                    lockType = "";
                }

                if (reader.Bo("/prop/lockdiscovery/activelock/lockscope/[1]"))
                {
                    reader.Bj("/prop/lockdiscovery/activelock/lockscope/[1]");
                    lockScope = reader.bK();
                }
                else
                {
                    lockScope = "";
                }

                if (reader.Bo("/prop/lockdiscovery/activelock/owner/href"))
                {
                    reader.Bj("/prop/lockdiscovery/activelock/owner/href");
                    lockOwner = reader.FY();
                }
                else
                {
                    lockOwner = "";
                }

                if (reader.Bo("/prop/lockdiscovery/activelock/timeout"))
                {
                    reader.Bj("/prop/lockdiscovery/activelock/timeout");
                    lockTimeout = reader.FY();
                }
                else
                {
                    lockTimeout = "";
                }

                if (reader.Bo("/prop/lockdiscovery/activelock/locktoken/href"))
                {
                    reader.Bj("/prop/lockdiscovery/activelock/locktoken/href");
                    this.lockToken = reader.FY();
                }
                else
                {
                    throw new RBi(476, "Server did not return a locktokens value.");
                }
            }
            else
            {
                throw new RBi(9999, "Unknown server response: " + dv() + ".");
            }
        }

        /// <summary>
        /// Handles a WebDAV UNLOCK request.
        /// </summary>
        /// <param name="resource">The resource to be unlocked.</param>
        public void uP(string resource)
        {
            RCU headers = st();
            if (this.lockToken.Length > 0)
            {
                headers.bO("Lock-Token: <").bO(this.lockToken).bO(">\r\n");
            }

            sA();

            base.kA(headers.p());
            base.jV(resource);
            Kc("UNLOCK");

            try
            {
                base.Pk(2);
            }
            finally
            {
                Kc("");
            }
        }

        /// <summary>
        /// Handles a WebDAV MKCOL request.
        /// </summary>
        /// <param name="resource">The resource to be created.</param>
        public void uD(string resource)
        {
            sA();

            base.kA(st().p());
            base.jV(resource);
            Kc("MKCOL");
            try
            {
                base.Pk(2);
            }
            finally
            {
                Kc("");
            }

            if (jE(dv()).Equals("207"))
            {
                throw new RBi(t, "Server error: " + dv());
            }
        }

        /// <summary>
        /// Handles a WebDAV PUT request.
        /// </summary>
        /// <param name="resource">The resource to be uploaded.</param>
        public void uA(string resource)
        {
            try
            {
                sA();

                base.kx(ekn);

                base.kA(st().p());
                base.jV(resource);
                base.Pk(1);
            }
            finally
            {
                base.kx("");
            }
        }

        /// <summary>
        /// Handles a WebDAV PUT request and supplies the information to include in the XML request packet.
        /// </summary>
        /// <param name="resource">The resource to be uploaded.</param>
        /// <param name="data">The value to place in the XML request packet.</param>
        public void B(string resource, byte[] data)
        {
            sA();

            this.jl(data);

            base.kA(st().p());
            try
            {
                base.T(resource);
            }
            finally
            {
                this.jl(RHH.kzw);
            }
        }

        /// <summary>
        /// Handles a WebDAV POST request.
        /// </summary>
        /// <param name="resource">The resource to be uploaded.</param>
        public void uR(string resource)
        {
            try
            {
                sA();

                I(ekn);

                base.kA(st().p());
                base.Pr(resource);
            }
            finally
            {
                I("");
            }
        }

        /// <summary>
        /// Handles a WebDAV COPY request.
        /// </summary>
        /// <param name="resource">The resource to be copied.</param>
        /// <param name="destination">The destination.</param>
        public void T(string resource, string destination)
        {
            CopyOrMove("COPY", resource, destination);
        }

        /// <summary>
        /// Handles a WebDAV MOVE request.
        /// </summary>
        /// <param name="resource">The resource to be moved.</param>
        /// <param name="destination">The destination.</param>
        public void n(string resource, string destination)
        {
            CopyOrMove("MOVE", resource, destination);
        }

        /// <summary>
        /// Handles a WebDAV DELETE request.
        /// </summary>
        /// <param name="resource">The resource to be deleted.</param>
        public void ub(string resource)
        {
            sA();

            base.kA(st().p());
            base.jV(resource);
            Kc("DELETE");
            try
            {
                base.Pk(2);
            }
            finally
            {
                Kc("");
            }

            if (jE(dv()).Equals("207"))
            {
                throw new RBi(t, "Server error: " + dv());
            }
        }

        /// <summary>
        /// Handles a WebDAV PROPFIND request and returns a listing of the possible property names for the specified resource.
        /// </summary>
        /// <param name="resource">The resource for which the property names should be listed.</param>
        public void ui(string resource)
        {
            string prefix = sp();
            string request = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + prefix + "propfind" + J() +
                        "><" + prefix + "propname/></" + prefix + "propfind>";
            f(resource, "PROPFIND", request);
        }

        /// <summary>
        /// Handles a WebDAV PROPFIND request.
        /// </summary>
        /// <param name="resource">The resource to be propfinded.</param>
        public void uH(string resource)
        {
            f(resource, "PROPFIND", BuildPropfindRequest());
        }

        /// <summary>
        /// Handles a WebDAV PROPPATCH request.
        /// </summary>
        /// <param name="resource">The resource to be proppatched.</param>
        public void uo(string resource)
        {
            f(resource, "PROPPATCH", BuildProppatchRequest());
        }

        /// <summary>
        /// Performs a WebDAV collection listing of resources.
        /// </summary>
        /// <param name="collection">The collection requested.</param>
        public void uk(string collection)
        {
            this.G = true;
            resources.Clear();
            string request = "";
            if (ekl.s() > 0)
            {
                RCU output = new RCU();
                output.bO("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                string prefix = sp();
                output.bO("<" + prefix + "propfind" + J() + ">").bO("<" + prefix + "allprop/>");
                for (int index = 0; index < ekl.s(); index++)
                {
                    output.bO("<").bO(ekl.L(index)).bO("/>");
                }

                output.bO("</" + prefix + "propfind>");
                request = output.p();
            }

            f(collection, "PROPFIND", request);
            this.G = false;
        }

        /// <summary>
        /// Creates the request header text used for WebDAV requests.
        /// </summary>
        protected internal RCU st()
        {
            RCU headers = new RCU(otherHeaders);
            if (Ki().s().Length > 0)
            {
                headers.bO("Cache-Control: no-cache\r\n");
            }

            return headers;
        }

        /// <summary>
        /// Handles COPY and MOVE requests.
        /// </summary>
        /// <param name="method">The method used (COPY or MOVE).</param>
        /// <param name="resource">The resource being copied/moved.</param>
        /// <param name="destination">The target resource.</param>
        private void CopyOrMove(string method, string resource, string destination)
        {
            RCU headers = st();

            headers.bO("Destination: ").bO(Kz() ? RHz.xf(destination) : destination).bO(RHH.d);
            this.WriteDepthHeader(headers);

            if (overwrite)
            {
                headers.bO("Overwrite: ").bO("T").bO(RHH.d);
            }

            if (this.lockToken.Length > 0)
            {
                headers.bO("If: (<").bO(this.lockToken).bO(">)\r\n");
            }

            if (this.requestBody.Length > 0)
            {
                this.jl(RHz.Ho(this.requestBody));
            }

            sA();

            Kc(method);
            base.jV(resource);
            base.kA(headers.p());
            try
            {
                base.Pk(2);
            }
            finally
            {
                Kc("");
            }

            if (jE(dv()).Equals("207"))
            {
                throw new RBi(t, "Server error: " + dv());
            }
        }

        /// <summary>
        /// Builds the XML request packet for a WebDAV LOCK request.
        /// </summary>
        /// <returns>The string representing the XML request packet.</returns>
        private string BuildLockRequest()
        {
            RCU output = new RCU();
            string prefix = sp();
            output.bO("<?xml version=\"1.0\" encoding=\"utf-8\"?>").bO("<" + prefix + LockInfoElement + J() + ">");

            if (lockScope.Length > 0)
            {
                string scope = lockScope;
                if (scope.Equals("exclusive") || scope.Equals("shared"))
                {
                    scope = prefix + scope;
                }

                output.bO("<" + prefix + "lockscope>").bO("<").bO(scope).bO("/>").bO("</" + prefix + "lockscope>");
            }

            if (lockType.Length > 0)
            {
                string type = lockType;
                if (type.Equals(WriteLockType))
                {
                    type = prefix + type;
                }

                output.bO("<" + prefix + "locktype>").bO("<").bO(type).bO("/>").bO("</" + prefix + "locktype>");
            }

            output.bO("<" + prefix + OwnerElement + ">").bO("<" + prefix + HrefElement + ">").bO(lockOwner).bO("</" + prefix + HrefElement + ">").bO("</" + prefix +
                                                                                               OwnerElement + ">");
            output.bO("</" + prefix + "lockinfo>");
            return output.p();
        }

        /// <summary>
        /// Returns the XML namespace declaration used for WebDAV transfers.
        /// </summary>
        /// <returns>The DAV namespace declaration.</returns>
        protected internal string sp()
        {
            string prefix = "";
            for (int index = 0; index < eki.T(); index++)
            {
                iNC declaration = (iNC) eki.s(index);
                if (declaration.D().Equals("DAV:") && declaration.B().Length > 0 && !declaration.B().Equals("xmlns"))
                {
                    prefix = ((iNC) eki.s(index)).B() + ":";
                }
            }

            return prefix;
        }

        /// <summary>
        /// Builds the XML request packet for a WebDAV PROPFIND request.
        /// </summary>
        /// <returns>The string representing the XML request packet.</returns>
        private string BuildPropfindRequest()
        {
            RCU output = new RCU();
            output.bO("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            string prefix = sp();
            output.bO("<" + prefix + PropfindElement + J() + ">");
            if (properties.T() == 0)
            {
                output.bO("<" + prefix + AllPropElement + "/>");
            }
            else
            {
                output.bO("<" + prefix + PropElement + ">");

                for (int index = 0; index < properties.T(); index++)
                {
                    imT property = uv(index);
                    output.bO("<")
                        .bO(property.T().Length > 0 ? NamespacePrefix(property.T()) : prefix)
                        .bO(property.R() + "/>");
                }

                output.bO("</" + prefix + PropElement + ">");
            }

            output.bO("</" + prefix + PropfindElement + ">");

            return output.p();
        }

        /// <summary>
        /// Gets the prefix declared for the specified namespace.
        /// </summary>
        /// <param name="namespaceUri">The name used to locate the namespace.</param>
        /// <returns>The prefix followed by a colon, or an empty string if none is declared.</returns>
        private string NamespacePrefix(string namespaceUri)
        {
            for (int index = 0; index < eki.T(); index++)
            {
                iNC declaration = (iNC) eki.s(index);
                if (declaration.D().Equals(namespaceUri) && !declaration.B().Equals("xmlns"))
                {
                    return declaration.B() + ":";
                }
            }

            return "";
        }

        /// <summary>
        /// Builds the XML request packet for a WebDAV PROPPATCH request.
        /// </summary>
        /// <returns>String representing the XML request packet.</returns>
        private string BuildProppatchRequest()
        {
            RCU output = new RCU();
            string prefix = sp();
            output.bO("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            output.bO("<" + prefix + PropertyUpdateElement + J() + ">");

            bool hasOperation = false;
            for (int index = 0; index < properties.T(); index++)
            {
                int operation = uv(index).q();
                if (operation != 0)
                {
                    hasOperation = true;
                    imT property = uv(index);
                    output.bO("<" + prefix + UpdateOperations[operation] + ">")
                        .bO("<" + prefix + PropElement + ">")
                        .bO("<")
                        .bO(property.T().Length > 0 ? NamespacePrefix(property.T()) : prefix)
                        .bO(property.R());
                    if (property.e().Length > 0)
                    {
                        output.bO(">" + property.e() + "</")
                            .bO(property.T().Length > 0 ? NamespacePrefix(property.T()) : prefix)
                            .bO(property.R() + ">");
                    }
                    else
                    {
                        output.bO("/>");
                    }

                    output.bO("</" + prefix + PropElement + ">")
                        .bO("</" + prefix + UpdateOperations[operation] + ">");
                }
            }

            if (!hasOperation)
            {
                throw new RBi(ejo,
                    "PatchProperties cannot be performed when no property operations are specified.");
            }

            output.bO("</" + prefix + PropertyUpdateElement + ">");

            return output.p();
        }

        /// <summary>
        /// Handles a WebDAV PROPFIND, PROPNAME and PROPPATCH requests.
        /// </summary>
        /// <param name="resource">The resource to be listed.</param>
        /// <param name="method">The method used (PROPFIND or PROPPATCH).</param>
        /// <param name="request">The XML request packet.</param>
        protected internal void f(string resource, string method, string request)
        {
            sA();

            RCU headers = st();
            this.WriteDepthHeader(headers);

            base.kA(headers.p());
            kW("text/xml; charset=\"utf-8\"");

            Kc(method);

            base.jV(resource);
            this.jl(RHz.Ho(request));
            parseResponse = 1;

            properties.U(0);
            eki.Clear();
            responseParser.Nd();

            try
            {
                base.Pk(2);
            }
            finally
            {
                this.jl(RHH.kzw);

                Kc("");
                parseResponse = 0;
            }
        }

        /// <summary>
        /// Prepares the instance variables for WebDAV requests.
        /// </summary>
        protected internal void sA()
        {
            ifi settings = null;
            string baseHeaders = v();
            try
            {
                settings = (ifi) Ki().Clone();
            }
            catch (System.Exception)
            {
            }

            int savedValue = Kq();
            string savedFirst = KJ();
            string savedSecond = KL();
            RCi savedList = new RCi();
            savedList.p(dL());

            base.tF();

            K(baseHeaders);
            base.PP(source);
            base.Pd(target);

            jp(savedValue);
            this.jT(savedFirst);
            this.jB(savedSecond);
            EY(savedList);

            if (settings != null)
            {
                jX(settings);
            }
        }

        public override void El(int kind, long position, byte[] data)
        {
            if (listener != null)
            {
                listener.NH(kind, position, dda[kind].T(position), data);
                try
                {
                    if (kind == 1 && parseResponse == 1 && jE(dv()).StartsWith("2", System.StringComparison.Ordinal))
                    {
                        try
                        {
                            string text = RHz.HN(data);
                            responseParser.Si(text);
                        }
                        catch (RBi error)
                        {
                            this.GP(error);
                        }
                    }
                }
                catch (RBi)
                {
                }
            }
        }

        public override void yH(string name, int code, string message, string detail)
        {
            if (listener != null)
            {
                listener.OO(name, code, message);
            }
        }

        public override void mj(int code, string message)
        {
            if (listener != null)
            {
                listener.dZ(code, message);
            }
        }

        public override void mZ(int code, string message)
        {
            base.mZ(code, message);
            if (listener != null)
            {
                listener.Sl(code, message);
            }
        }

        public override void FV(string id, string value)
        {
            if (listener != null && lan == null)
            {
                listener.SF(id, value);
            }
        }

        public override void mH(string name, bool[] flags)
        {
            if (listener != null)
            {
                listener.St(name, flags);
            }
        }

        public override void EC(string id, int code, string message)
        {
            if (listener != null)
            {
                listener.OQ(id, code, message);
            }
        }

        public override void H(int code, string message, string document)
        {
            if (listener != null)
            {
                listener.OE(code, message, document);
            }
        }

        public override void CE(int code)
        {
            if (listener != null)
            {
                listener.OW(code);
            }
        }

        public override void Cr(int code)
        {
            if (listener != null)
            {
                listener.Ot(code);
            }
        }

        public override void FG(int code, string text)
        {
            if (listener != null)
            {
                listener.SC(code, text);
            }
        }

        public override void FV(string id, string user, string password, string domain, string secondPassword, bool flag)
        {
            if (listener != null && lan == null)
            {
                listener.FG(id, user, password, domain, secondPassword, flag);
            }
        }

        /// <summary>
        /// Reports a parsed WebDAV response for the specified resource.
        /// </summary>
        /// <param name="href">The resource.</param>
        /// <param name="response">The XML of the response.</param>
        public void R(string href, string response)
        {
            if (listener != null)
            {
                listener.SW(href, response);
            }
        }

        /// <summary>
        /// Adds a resource found in a collection listing and reports it.
        /// </summary>
        /// <param name="href">The resource.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="contentLanguage">The content language.</param>
        /// <param name="contentLength">The content length.</param>
        /// <param name="contentType">The content type.</param>
        /// <param name="lastModified">The last modification time.</param>
        /// <param name="isDirectory">If true, item is a directory.</param>
        public void Y(string href, string displayName, string contentLanguage, string contentLength, string contentType, string lastModified, bool isDirectory)
        {
            if (this.maxResources == -1 || (this.maxResources > 0 && resources.T() < this.maxResources))
            {
                imm resource = new imm(href, displayName, contentLanguage, contentLength, contentType, lastModified, isDirectory);
                resources.T(resource);
            }

            if (listener != null)
            {
                listener.Fm(href, displayName, contentLanguage, contentLength, contentType, lastModified);
            }
        }

        /// <summary>
        /// List of update methods.
        /// </summary>
        private static string[] UpdateOperations = new string[] {"", "set", "remove"};
    }
}
