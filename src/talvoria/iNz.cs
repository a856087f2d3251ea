/*
 * Parses XML or HTML incrementally and raises events: text given to Si, D, fk or fS is appended to
 * the buffer enl, and Scan walks it through a state machine whose state and offsets persist
 * between chunks, so markup may span calls. FlushText and the End* helpers turn offset ranges of
 * enl into virtual callbacks that are forwarded to an optional iPB handler. With validate set,
 * element balance and namespaces are checked; with buildDom set, an iNB tree rooted at enw is
 * built, and its current node enx can be moved by slash-separated paths. BB checks the end state;
 * Nd and Bf reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace talvoria
{
    /// <summary>
    /// An event based parser for XML and HTML.
    /// </summary>
    internal class iNz : RHH
    {
        /// <summary>
        /// u sizes the character buffer fk reads into. emn, C, M, emo, k and emr are passed as the
        /// code argument of RBi in the throws below, and C also goes to FG.
        /// </summary>
        public const int u = 10000;
        public const int emn = 201;
        public const int C = 202;
        public const int V = 203;
        public const int M = 204;
        public const int emo = 205;
        public const int k = 206;
        public const int emp = 207;
        public const int emq = 208;
        public const int H = 209;
        public const int emr = 210;
        public const int Q = 107;
        public const int J = 10201;

        /// <summary>
        /// Modes for FlushText. Plain emits all pending text through SH. AsWhitespace hands it to
        /// Sj. Trailing splits off trailing whitespace for Sj. Line emits up to the trailing
        /// whitespace and leaves that whitespace pending.
        /// </summary>
        private const int FlushPlain = 0;
        private const int FlushAsWhitespace = 1;
        private const int FlushTrailing = 2;
        private const int FlushLine = 3;

        /// <summary>
        /// Values of state, which Scan switches on. Only distinctness matters, so the numbering
        /// need not follow the declaration order (29 to 31 sit among the others).
        /// </summary>
        private const int StateText = 0;
        private const int StateTagName = 1;
        private const int StateTagOpen = 2;
        private const int StateBeforeAttribute = 3;
        private const int StateAttributeName = 4;
        private const int StateAfterAttributeName = 5;
        private const int StateBeforeAttributeValue = 6;
        private const int StateUnquotedValue = 7;
        private const int StateAfterTag = 8;
        private const int StateReserved9 = 9;
        private const int StateReserved10 = 10;
        private const int StateSingleQuotedValue = 11;
        private const int StateDoubleQuotedValue = 12;
        private const int StateEndTagName = 13;
        private const int StateAfterEndTagName = 29;
        private const int StateTextEntity = 14;
        private const int StateUnquotedValueEntity = 15;
        private const int StateSingleQuotedValueEntity = 16;
        private const int StateDoubleQuotedValueEntity = 17;
        private const int StateEndTagJunk = 18;
        private const int StateDeclarationDash = 19;
        private const int StateComment = 20;
        private const int StateCommentDash = 30;
        private const int StateCommentEnd = 31;
        private const int StateProcessingInstruction = 21;
        private const int StateDeclarationStart = 22;
        private const int StateDeclaration = 23;
        private const int StateMarkedSection = 24;
        private const int StateMarkedSectionStart = 25;
        private const int StateDeclarationSingleQuote = 26;
        private const int StateDeclarationDoubleQuote = 27;
        private const int StateDeclarationSubset = 28;

        /// <summary>
        /// Bit flags stored per character code in the character tables; one code may carry several.
        /// </summary>
        private const byte WhitespaceFlag = 0x1;
        private const byte NameStartFlag = 0x2;
        private const byte NameCharFlag = 0x4;

        /// <summary>
        /// Bits of prefixOptions. When a bit is set, an unknown prefix of that kind is reported
        /// through FG and resolves to an empty namespace instead of throwing.
        /// </summary>
        private const int IgnoreAttributePrefixFlag = 1;
        private const int IgnoreElementPrefixFlag = 2;

        /// <summary>
        /// Values compared with stringOptions; with Cu, ResolveEntity decodes the predefined and
        /// numeric entities even when no DOM is being built.
        /// </summary>
        protected internal const int Lz = 0;
        protected internal const int Cu = 1;
        /// <summary>
        /// Used by EndProcessingInstruction on the text after the first space of a processing
        /// instruction. Group 1 is the name, group 2 an optional quote, and group 3 the value up to
        /// the same quote, or a run of word characters when unquoted. For version="1.0", group 1 is
        /// version and group 3 is 1.0.
        /// </summary>
        private static RBT attributePattern = new RBT("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

        private const string ScriptTag = "SCRIPT";
        private const string XmlnsPrefix = "xmlns";
        private const string UnbalancedTagMessage = "Unbalanced element tag: ";

        /// <summary>
        /// Shared class table with one entry per UTF-16 code unit, so any char can index it without
        /// a range check; filled once by the static constructor.
        /// </summary>
        public static byte[] eng = new byte[65536];
        /// <summary>
        /// Starts as the shared table; CopyCharTable swaps in a private copy before fR, fv or fm
        /// change flags, so other instances keep the defaults.
        /// </summary>
        private byte[] charTable = eng;

        /// <summary>
        /// When false, DiscardProcessed drops consumed text from the front of enl before each
        /// append, so offsets stay relative to the trimmed buffer and discarded keeps the removed
        /// count.
        /// </summary>
        private bool cacheContent = true;
        /// <summary>
        /// Together with strict mode, makes a '&lt;' that does not start markup throw 204 in Scan
        /// instead of becoming text.
        /// </summary>
        private bool validateLessThan = true;
        private bool collectNamespaces = true;
        /// <summary>
        /// Path reported by Fw; set by Bc to the requested path or, with resolveXPathOnSet, to the
        /// node's own te() form.
        /// </summary>
        private string currentXPath = "";
        private bool resolveXPathOnSet = true;
        /// <summary>
        /// Both ignore bits start set, so unknown prefixes are reported through FG rather than
        /// thrown unless a caller clears them.
        /// </summary>
        private int prefixOptions = IgnoreAttributePrefixFlag | IgnoreElementPrefixFlag;
        /// <summary>
        /// When true, each newline in text triggers FlushText(FlushLine), so text is emitted line
        /// by line rather than only at the next tag.
        /// </summary>
        private bool reportNewlines = true;
        /// <summary>
        /// Collects decoded pieces of an attribute value once an entity has been seen in it; bb
        /// appends the last literal run and returns the whole.
        /// </summary>
        private RCU attributeValue = new RCU();
        /// <summary>
        /// When true, base.c() runs after each scanned chunk.
        /// </summary>
        private bool checkPendingException = true;
        /// <summary>
        /// When false, element names passed to callbacks lose everything up to the first colon
        /// (LocalName) if no namespace resolution is done.
        /// </summary>
        private bool keepQualifiedNames = true;
        /// <summary>
        /// Set by DetectEncoding from the byte-order mark or first bytes, and overwritten by an
        /// encoding pseudo-attribute of a processing instruction.
        /// </summary>
        private string encodingName = "";
        private int state;
        /// <summary>
        /// Turns a range of enl into a name string through n(); replaced with a fresh instance on
        /// every Reset.
        /// </summary>
        private iwR nameCache;
        private string elementName;
        private string attributeName;
        /// <summary>
        /// All input appended so far, less any discarded prefix; every offset field below indexes
        /// into it.
        /// </summary>
        protected internal StringBuilder enl;
        private bool validate;
        private bool buildDom;
        private bool allowReservedCharacters;
        /// <summary>
        /// Set when Scan meets '&lt;'; BB requires it when validating and then clears it for the
        /// next document.
        /// </summary>
        private bool markupFound;
        private bool htmlComments;
        /// <summary>
        /// Names of open elements, pushed by EndElementName and checked and removed by EndElement,
        /// only while validate is set.
        /// </summary>
        protected internal RCi P;
        private iwi namespaceScopes;
        /// <summary>
        /// Namespace declarations seen (when collectNamespaces), and attributes of the current tag
        /// or selected node; Bc swaps both for the selected node's own lists.
        /// </summary>
        protected internal RCi ens;
        protected internal RCi env;
        /// <summary>
        /// enw is the root of the built tree, enx the current node: the innermost open element
        /// during parsing, or the node chosen by Bc afterwards.
        /// </summary>
        protected internal iNB enw;
        protected internal iNB enx;
        private string extraNameChars;
        private string extraWhitespaceChars;
        /// <summary>
        /// Last path resolved by BI and its result; only an absolute path that matches exactly is
        /// answered from this cache.
        /// </summary>
        private iNB cachedXPathNode;
        /// <summary>
        /// Resolved names of open elements, used only while validating so a closing tag can reuse
        /// the namespace its start tag resolved.
        /// </summary>
        private Stack<iws> elementStack = new Stack<iws>();
        private string cachedXPath;

        /// <summary>
        /// Set while inside a SCRIPT element; Scan then treats start tags as text until the
        /// matching end tag.
        /// </summary>
        private bool inScript;
        private bool preserveWhitespace;
        private bool errorOnEmptyAttr;
        /// <summary>
        /// Index in enl of the next character Scan reads; after a full scan it equals the buffer
        /// length.
        /// </summary>
        private int position;
        /// <summary>
        /// Bounds of the raw markup for the last event, read by K; rawStart also marks how much
        /// DiscardProcessed may drop.
        /// </summary>
        private int rawStart;
        private int rawEnd;
        /// <summary>
        /// Count of characters removed from the front of enl, added back to elementOffset for
        /// CurrentElementOffset when caching is off.
        /// </summary>
        private int discarded;
        /// <summary>
        /// Pending character data not yet reported; empty when textStart &gt;= textEnd.
        /// </summary>
        private int textStart;
        private int textEnd;
        /// <summary>
        /// Current name, attribute value, comment or declaration body, read by bI and bb.
        /// </summary>
        private int tokenStart;
        private int tokenEnd;
        /// <summary>
        /// Entity name between '&amp;' and its terminator, exclusive of both.
        /// </summary>
        private int entityStart;
        private int entityEnd;
        /// <summary>
        /// Set at the first '&amp;' of an attribute value so bb returns attributeValue instead of a
        /// plain slice; cleared by EndAttribute.
        /// </summary>
        private bool valueHasEntities;
        /// <summary>
        /// Index of the '&lt;' that opened the current tag, recorded in Scan's TagOpen step.
        /// </summary>
        private int elementOffset;
        private iPB handler;
        private bool allowLeadingDigit;
        private bool treatEntityAsText;
        private bool disableEvalEntity;
        private bool attributeEvents;
        private int stringOptions;

        /// <summary>
        /// Marks whitespace, name-start and name characters by code-point ranges; every name-start
        /// character also gets the name-character bit, while the last group (hyphen, period, digits
        /// and the combining ranges) gets only the name-character bit.
        /// </summary>
        static iNz()
        {
            // Space, tab, line feed, carriage return and form feed are the only whitespace by
            // default; fv can add more per instance.
            eng[32] |= WhitespaceFlag;
            eng[9] |= WhitespaceFlag;
            eng[10] |= WhitespaceFlag;
            eng[13] |= WhitespaceFlag;
            eng[12] |= WhitespaceFlag;

            // Colon and underscore may start a name, so a prefixed name such as a:b scans as a
            // single name.
            eng[58] |= (NameStartFlag | NameCharFlag);
            eng[95] |= (NameStartFlag | NameCharFlag);

            // ASCII letters: 65 to 90 and 97 to 122.
            for (int code = 65; code <= 90; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 97; code <= 122; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            // Ranges above 191 leave out single code points such as 215 and 247, and the gaps
            // between loops, so those codes get no flag.
            for (int code = 192; code <= 214; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 216; code <= 246; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 248; code <= 767; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 880; code <= 893; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 895; code <= 8191; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 8204; code <= 8205; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 8304; code <= 8591; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 11264; code <= 12271; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 12289; code <= 55295; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 63744; code <= 64975; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            for (int code = 65008; code <= 65533; code++)
            {
                eng[code] |= (NameStartFlag | NameCharFlag);
            }

            // Hyphen, period and 183 may continue a name but not start one.
            eng[45] |= NameCharFlag;
            eng[46] |= NameCharFlag;
            eng[183] |= NameCharFlag;

            // Digits continue names; only fm(true) lets them start one.
            for (int code = 48; code <= 57; code++)
            {
                eng[code] |= NameCharFlag;
            }

            for (int code = 768; code <= 879; code++)
            {
                eng[code] |= NameCharFlag;
            }

            for (int code = 8255; code <= 8256; code++)
            {
                eng[code] |= NameCharFlag;
            }
        }

        /// <summary>
        /// f and B test the shared table, so they ignore changes made through fR, fv or fm; the
        /// instance methods BS, Bk and BX read charTable.
        /// </summary>
        internal static bool f(char c)
        {
            return (eng[c] & NameStartFlag) != 0;
        }

        internal static bool B(char c)
        {
            return (eng[c] & NameCharFlag) != 0;
        }

        /// <summary>
        /// Only an iPB listener is kept; any other object leaves handler null, and every default
        /// callback then does nothing.
        /// </summary>
        public iNz(object listener, object owner) : base(owner)
        {
            if (listener is iPB)
            {
                handler = (iPB)listener;
            }
            Initialize();
        }

        /// <summary>
        /// Drops the collections, tree and buffer before the base class runs its own cleanup.
        /// </summary>
        public override void kt(bool disposing)
        {
            this.P = null;
            this.namespaceScopes = null;
            this.env = null;
            this.ens = null;
            this.nameCache = null;
            this.enw = null;
            this.enx = null;
            this.enl = null;
            base.kt(disposing);
        }

        /// <summary>
        /// A listener that is not an iPB leaves the previous handler in place rather than clearing
        /// it.
        /// </summary>
        public void o(object listener)
        {
            if (listener is iPB)
            {
                handler = (iPB)listener;
            }
        }

        public iNB I()
        {
            return this.enw;
        }

        public void I(iNB root)
        {
            this.enw = root;
        }

        public iNB g()
        {
            return enx;
        }

        public RCi p()
        {
            return env;
        }

        /// <summary>
        /// Option dispatcher keyed by option.w(name). When option.T() is true, a branch returns the
        /// current value as text; otherwise it applies option.U() (bool), option.D() (int) or
        /// option.w() (string) and falls through to return "". HasXPath is answered only on the
        /// non-read path, XContents, RawText and CurrentElementOffset only on the read path, and
        /// unknown names go to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB option)
        {
            if (option.w("IgnoreBadAttributePrefixes"))
            {
                if (option.T())
                {
                    return L().ToString() ?? "";
                }
                R(option.U());
            }

            else if (option.w("IgnoreBadElementPrefixes"))
            {
                if (option.T())
                {
                    return T().ToString() ?? "";
                }
                v(option.U());
            }

            else if (option.w("CacheContent"))
            {
                if (option.T())
                {
                    return bm().ToString() ?? "";
                }
                // Note that fn later overwrites cacheContent, so BuildDOM set after this option
                // wins.
                this.fw(option.U());
            }

            else if (option.w("DisableEvalEntityEvent"))
            {
                if (option.T())
                {
                    return this.R().ToString() ?? "";
                }
                q(option.U());
            }

            else if (option.w("HTMLComments"))
            {
                if (option.T())
                {
                    return this.htmlComments.ToString() ?? "";
                }
                htmlComments = option.U();
            }

            else if (option.w("ResolveXPathOnSet"))
            {
                if (option.T())
                {
                    return resolveXPathOnSet.ToString() ?? "";
                }
                resolveXPathOnSet = option.U();
            }

            else if (option.w("CustomNamespace"))
            {
                if (option.T())
                {
                    return "";
                }
                // The string value has the form prefix:uri; see e.
                e(option.w());
            }

            else if (option.w("PreserveWhitespace"))
            {
                if (option.T())
                {
                    return preserveWhitespace.ToString() ?? "";
                }
                preserveWhitespace = option.U();
            }

            else if (option.w("ErrorOnEmptyAttr"))
            {
                if (option.T())
                {
                    return errorOnEmptyAttr.ToString() ?? "";
                }
                errorOnEmptyAttr = option.U();
            }

            else if (option.w("HasXPath") && !option.T())
            {
                // Evaluates the path held in the option's string value with Bo and returns True or
                // False as text.
                return Bo(option.w()).ToString() ?? "";
            }

            else if (option.w("CheckPendingException"))
            {
                if (option.T())
                {
                    return checkPendingException.ToString() ?? "";
                }
                checkPendingException = option.U();
            }

            else if (option.w("AllowLeadingDigit"))
            {
                if (option.T())
                {
                    return bx().ToString() ?? "";
                }
                fm(option.U());
            }

            else if (option.w("XContents") && option.T())
            {
                return bo();
            }

            else if (option.w("RawText") && option.T())
            {
                return K();
            }

            else if (option.w("StringProcessingOptions"))
            {
                if (option.T())
                {
                    return c().ToString() ?? "";
                }
                this.w(option.D());
            }

            else if (option.w("CurrentElementOffset") && option.T())
            {
                // Without caching, elementOffset is relative to the trimmed buffer, so discarded
                // is added back: 5000 characters discarded and an offset of 12 give 5012.
                if (!cacheContent)
                {
                    return (discarded + this.elementOffset).ToString() ?? "";
                }
                return this.elementOffset.ToString() ?? "";
            }

            else if (option.w("ValidateLessThanSign"))
            {
                if (option.T())
                {
                    return validateLessThan.ToString() ?? "";
                }
                validateLessThan = option.U();
            }

            else if (option.w("AllowReservedCharacters"))
            {
                if (option.T())
                {
                    if (!this.allowReservedCharacters)
                    {
                        return "False";
                    }
                    return "True";
                }
                allowReservedCharacters = option.U();
            }

            else if (option.w("TreatEntityAsText"))
            {
                if (option.T())
                {
                    return this.w().ToString() ?? "";
                }
                X(option.U());
            }

            else
            {
                return base.QZ(option);
            }

            return "";
        }

        protected internal bool Y()
        {
            return this.preserveWhitespace;
        }

        protected internal void c(bool value)
        {
            preserveWhitespace = value;
        }

        protected internal bool w()
        {
            return this.treatEntityAsText;
        }

        protected internal void X(bool value)
        {
            this.treatEntityAsText = value;
        }

        protected internal bool q()
        {
            return keepQualifiedNames;
        }

        protected internal void a(bool value)
        {
            keepQualifiedNames = value;
        }

        protected internal bool R()
        {
            return this.disableEvalEntity;
        }

        protected internal void q(bool value)
        {
            this.disableEvalEntity = value;
        }

        protected internal bool v()
        {
            return attributeEvents;
        }

        protected internal void U(bool value)
        {
            attributeEvents = value;
        }

        protected internal int c()
        {
            return this.stringOptions;
        }

        protected internal void w(int value)
        {
            this.stringOptions = value;
        }

        /// <summary>
        /// Registers a namespace given as prefix:uri, split at the first colon, so a:urn:x yields
        /// prefix a and uri urn:x; a string without a colon is ignored. While elements are open it
        /// only fills the URI of stacked names with that prefix and an empty URI, and returns
        /// without adding a scope; otherwise it goes into namespaceScopes for later lookups.
        /// </summary>
        public void e(string declaration)
        {
            int colon = declaration.IndexOf(":", System.StringComparison.Ordinal);
            if (colon > -1)
            {
                string prefix = RHz.Nv(declaration, 0, colon);
                string uri = RHz.IM(declaration, colon + 1);
                iNC ns = new iNC(uri, prefix);
                if (collectNamespaces)
                {
                    this.ens.Add(ns);
                }
                if (elementStack.Count > 0)
                {
                    var items = (System.Collections.IEnumerator)elementStack.GetEnumerator();
                    while (items.MoveNext())
                    {
                        iws item = (iws)items.Current;
                        if (item.p.Equals(prefix) && item.R.Equals(""))
                        {
                            item.R = uri;
                        }
                    }
                    return;
                }
                namespaceScopes.T(ns);
            }
        }

        public bool o()
        {
            return resolveXPathOnSet;
        }

        public void g(bool value)
        {
            this.resolveXPathOnSet = value;
        }

        public void p(string value)
        {
        }

        /// <summary>
        /// R and v set or clear one bit each and leave the other bit of prefixOptions unchanged.
        /// </summary>
        public void R(bool value)
        {
            this.prefixOptions = value ? this.prefixOptions | IgnoreAttributePrefixFlag : this.prefixOptions & ~IgnoreAttributePrefixFlag;
        }

        public bool L()
        {
            return (this.prefixOptions & IgnoreAttributePrefixFlag) != 0;
        }

        public void v(bool value)
        {
            this.prefixOptions = value ? this.prefixOptions | IgnoreElementPrefixFlag : this.prefixOptions & ~IgnoreElementPrefixFlag;
        }

        public bool T()
        {
            return (this.prefixOptions & IgnoreElementPrefixFlag) != 0;
        }

        public void n(bool value)
        {
            collectNamespaces = value;
        }

        /// <summary>
        /// K, z and bI slice enl with their offset pairs; they are only meaningful during or right
        /// after the event that set those offsets.
        /// </summary>
        public string K()
        {
            return enl.ToString(this.rawStart, this.rawEnd - this.rawStart);
        }

        public string z()
        {
            return enl.ToString(this.textStart, this.textEnd - this.textStart);
        }

        public string bI()
        {
            return enl.ToString(this.tokenStart, this.tokenEnd - this.tokenStart);
        }

        /// <summary>
        /// With entities, attributeValue already holds the text before and the decoded entities, so
        /// only the tail after the last entity is appended. For b="x&amp;amp;y" with decoding on,
        /// "x" and "&amp;" were added at the ';', and this step adds "y" to give "x&amp;y".
        /// </summary>
        public string bb()
        {
            if (valueHasEntities)
            {
                if (this.tokenStart < this.tokenEnd)
                {
                    this.attributeValue.bO(enl.ToString(this.tokenStart, this.tokenEnd - this.tokenStart));
                }
                return this.attributeValue.p();
            }
            if (this.tokenEnd > this.tokenStart)
            {
                return enl.ToString(this.tokenStart, this.tokenEnd - this.tokenStart);
            }
            return "";
        }

        public string Y(int start, int end)
        {
            return enl.ToString(start, end - start);
        }

        /// <summary>
        /// Collections are created before Reset because Reset clears them.
        /// </summary>
        private void Initialize()
        {
            this.P = new RCi();
            this.namespaceScopes = new iwi();
            this.env = new RCi();
            this.ens = new RCi();
            Reset();
        }

        /// <summary>
        /// Puts the scanner back to text state at offset 0 with a new empty buffer and name cache,
        /// and clears the element stack P, scopes, tree and lists. Options and the character table
        /// are left as they are.
        /// </summary>
        private void Reset()
        {
            this.state = StateText;
            this.inScript = false;
            this.elementName = "";
            this.attributeName = "";
            this.position = 0;
            this.elementOffset = 0;
            this.rawStart = 0;
            this.rawEnd = 0;
            this.discarded = 0;
            this.textStart = 0;
            this.textEnd = 0;
            this.tokenStart = 0;
            this.tokenEnd = 0;
            this.entityStart = 0;
            this.entityEnd = 0;
            this.P.Clear();
            this.namespaceScopes.D();
            this.enw = null;
            this.enx = null;
            this.env.Clear();
            this.ens.Clear();
            this.nameCache = new iwR();
            this.enl = new StringBuilder();
            D("utf-8");
        }

        /// <summary>
        /// Attribute accessors read env, which is the current tag's list during parsing or the
        /// node's list after Bc.
        /// </summary>
        internal int bp()
        {
            return env.T();
        }

        internal string z(int index)
        {
            iNQ attribute = (iNQ)this.env.v(index);
            return attribute.h();
        }

        internal string ft(int index)
        {
            iNQ attribute = (iNQ)this.env.v(index);
            return attribute.D();
        }

        /// <summary>
        /// Exact-name linear search returning the first match; a missing attribute gives "" unless
        /// errorOnEmptyAttr makes it throw 107.
        /// </summary>
        internal string ff(string name)
        {
            for (int index = 0; index < this.env.T(); index++)
            {
                iNQ attribute = (iNQ)this.env.v(index);
                if (attribute.h().Equals(name))
                {
                    return attribute.D();
                }
            }
            if (this.errorOnEmptyAttr)
            {
                throw new RBi(107, "Attribute does not exist.");
            }
            return "";
        }

        /// <summary>
        /// With ignoreCase, compares names through RHz.It; otherwise defers to ff. The
        /// missing-attribute rule is the same.
        /// </summary>
        internal string h(string name, bool ignoreCase)
        {
            if (!ignoreCase)
            {
                return ff(name);
            }

            for (int index = 0; index < this.env.T(); index++)
            {
                iNQ attribute = (iNQ)this.env.v(index);
                if (RHz.It(attribute.h(), name))
                {
                    return attribute.D();
                }
            }
            if (this.errorOnEmptyAttr)
            {
                throw new RBi(107, "Attribute does not exist.");
            }
            return "";
        }

        /// <summary>
        /// Needs a built tree. Removing detaches the current node from its parent and makes the
        /// parent current; for the root only enx is cleared and enw still references it. The path
        /// cache is cleared because the tree has changed.
        /// </summary>
        public void fB(bool removeElement)
        {
            if (!this.buildDom || this.enx == null)
            {
                throw new RBi(210, "BuildDOM must have been enabled when parsing the file");
            }
            if (removeElement)
            {
                if (this.enx.tg() == null)
                {
                    this.enx = null;
                }
                else
                {
                    iNB parent = this.enx.tg();
                    parent.rs(this.enx);
                    this.enx = parent;
                }
            }
            else
            {
                this.enx.at();
            }
            this.cachedXPathNode = null;
            this.cachedXPath = "";
        }

        public string fo(string name)
        {
            return this.ff(name);
        }

        public void bj()
        {
            BB(true);
        }

        public void fI(string text)
        {
            Si(text);
        }

        public void Y(char[] buffer, int offset, int count)
        {
            D(buffer, offset, count);
        }

        /// <summary>
        /// Resolves the prefix from the current node, or from the root when no node is current; ""
        /// when there is no tree.
        /// </summary>
        public string fj(string prefix)
        {
            if (enx != null)
            {
                return enx.K(prefix);
            }
            if (this.enw != null)
            {
                return this.enw.K(prefix);
            }
            return "";
        }

        /// <summary>
        /// Sets encodingName from the leading bytes and parses the first markup up to '&gt;' as
        /// text. A UTF-8 mark consumes three bytes and returns. The 32-bit marks are tested before
        /// the 16-bit ones because they begin with the same bytes. After a 16-bit mark the two
        /// bytes that follow it start the header; with no mark, 00 3C 00 3F or 3C 00 3F 00 picks a
        /// 16-bit order, anything else UTF-8, and all four bytes are kept.
        /// </summary>
        private void DetectEncoding(RCD input)
        {
            encodingName = "";
            bool hasBom = false;
            RBV header = new RBV();
            int first = input.tm() & 0xff;
            int second = input.tm() & 0xff;
            int third = input.tm() & 0xff;

            if (first == 0xef && second == 0xbb && third == 0xbf)
            {
                encodingName = "UTF-8";
                return;
            }

            int fourth = input.tm() & 0xff;

            if (first == 0x00 && second == 0x00 && third == 0xfe && fourth == 0xff)
            {
                encodingName = "UTF-32BE";
            }

            else if (first == 0xff && second == 0xfe && third == 0x00 && fourth == 0x00)
            {
                encodingName = "UTF-32LE";
            }

            else if (first == 0xfe && second == 0xff)
            {
                encodingName = "UTF-16BE";
                hasBom = true;
            }

            else if (first == 0xff && second == 0xfe)
            {
                encodingName = "UTF-16LE";
                hasBom = true;
            }

            // Taken when a mark set encodingName: a 32-bit mark returns here with four bytes read
            // and no header parsed.
            if (!RHz.Lx(encodingName))
            {
                if (!hasBom)
                {
                    return;
                }
                header.U(new byte[] { (byte)third, (byte)fourth });
            }

            else
            {
                if (first == 0x00 && second == 0x3c && third == 0x00 && fourth == 0x3f)
                {
                    encodingName = "UTF-16BE";
                }

                else if (first == 0x3c && second == 0x00 && third == 0x3f && fourth == 0x00)
                {
                    encodingName = "UTF-16LE";
                }

                else
                {
                    encodingName = "UTF-8";
                }
                header.U(new byte[] { (byte)first, (byte)second, (byte)third, (byte)fourth });
            }

            byte current = 0x00;

            // Reads to the first 0x3E byte or until no bytes remain available.
            do
            {
                current = (byte)input.tm();
                header.p(current);
            } while (current != 0x3e && input.tS() > 0);

            string text = RHz.Ih(header.h(), encodingName);
            // In UTF-16 the byte 0x3E is followed by a zero byte, so bytes are added one by one
            // until the decoded text ends with ">".
            while(!text.EndsWith(">", StringComparison.Ordinal) && input.tS() > 0)
            {
                header.p((byte)input.tm());
                text = RHz.Ih(header.h(), encodingName);
            }

            // The header is scanned now, so the reader opened afterwards continues with the
            // following bytes.
            Si(text);
        }

        /// <summary>
        /// Streams input: detect the encoding, set it, then feed 4096-character chunks through D.
        /// It does not call BB, so end-of-document checks remain the caller's job. IOException is
        /// rethrown as RBi.
        /// </summary>
        public void fS(RCD input)
        {
            try
            {
                DetectEncoding(input);
                D(encodingName);
                var reader = new StreamReader(input, Encoding.GetEncoding(Ad()));
                char[] buffer = new char[4096];
                int count = 0;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    D(buffer, 0, count);
                }
            }

            catch (IOException error)
            {
                throw new RBi(error, RHH.X, RBi.U(error));
            }
        }

        /// <summary>
        /// File variant of fS with u-sized chunks appended and scanned directly. When a root was
        /// built, Bj("/") makes it the current node. The reader is closed if created, otherwise the
        /// file itself through tG, and close errors are ignored.
        /// </summary>
        public void fk(string fileName)
        {
            RCD file = null;
            TextReader reader = null;
            this.cachedXPath = "";
            try
            {
                file = new RCH(fileName);
                DetectEncoding(file);
                D(encodingName);
                reader = RBR.R(new RCw(file), Ad());
                char[] buffer = new char[u];
                int count = 0;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cacheContent)
                    {
                        enl.Append(buffer, 0, count);
                    }
                    else
                    {
                        DiscardProcessed();
                        enl.Append(buffer, 0, count);
                    }
                    // By now position sits at the end of the text already scanned, so position +
                    // count is the new end of the buffer even after a discard.
                    Process(this.position + count);
                    if (checkPendingException)
                    {
                        base.c();
                    }
                }
                if (enw != null)
                {
                    Bj("/");
                }
                return;
            }

            catch (IOException error)
            {
                throw new RBi(error, 303, "Could not parse XML file: " + RBi.U(error));
            }

            finally
            {
                if (reader != null)
                {
                    try
                    {
                        reader.Close();
                    }

                    catch (IOException)
                    {
                    }
                }
                if (reader == null && file != null)
                {
                    try
                    {
                        file.tG();
                    }

                    catch (Exception)
                    {
                    }
                }
            }
        }

        public virtual void NS()
        {
            Nd();
        }

        public void fX(string fileName)
        {
            iNY writer = new iNY();
            writer.Y(this, fileName);
        }

        public void fa(RCD output)
        {
            iNY writer = new iNY();
            writer.B(this, output, false);
        }

        public bool fq(string xpath)
        {
            return Bo(xpath);
        }

        /// <summary>
        /// Like Bo, but a found node also becomes current via Bc, which throws 210 when no tree
        /// exists.
        /// </summary>
        public bool fd(string xpath)
        {
            if (xpath == null || xpath.Equals("") || xpath.Equals("."))
            {
                return false;
            }
            if (enw == null)
            {
                return false;
            }
            return Bc(xpath);
        }

        public void fU(string fileName)
        {
            if (!buildDom || enw == null)
            {
                throw new RBi(210, "BuildDOM must have been enabled when parsing the file");
            }
            iNj writer = new iNj();
            writer.v(this, fileName);
        }

        public void fw(bool value)
        {
            this.cacheContent = value;
            return;
        }

        public bool bm()
        {
            return cacheContent;
        }

        public RCi bd()
        {
            return env;
        }

        internal void I(string localName, string uri, string prefix, string value)
        {
            env.Add(new iNQ(localName, uri, prefix, value));
        }

        /// <summary>
        /// fg checks the index against the current node's child count first, so a bad index throws
        /// 202 before ra is called.
        /// </summary>
        public iNB fe(int index)
        {
            fg(index);
            return this.enx.ra(index);
        }

        internal void fg(int index)
        {
            if (index < 0 || index >= this.enx.tL())
            {
                throw new RBi(202, "Invalid ElementIndex.");
            }
        }

        /// <summary>
        /// Returns a new empty list when no node is current, so callers never get null here.
        /// </summary>
        public RCi bY()
        {
            if (this.enx == null)
            {
                return new RCi();
            }
            return this.enx.aP();
        }

        public int bS()
        {
            if (this.enx == null)
            {
                return 0;
            }
            return this.enx.tL();
        }

        public iNC fy(int index)
        {
            fp(index);
            return (iNC)this.ens.v(index);
        }

        internal void fp(int index)
        {
            if (index < 0 || index >= this.ens.T())
            {
                throw new RBi(202, "Invalid NamespaceIndex.");
            }
        }

        public RCi bA()
        {
            return this.ens;
        }

        public int bw()
        {
            return this.ens.T();
        }

        public string bq()
        {
            if (this.extraNameChars != null)
            {
                return this.extraNameChars;
            }
            return "";
        }

        /// <summary>
        /// Marks each given char as a name start and name character in this instance's own table.
        /// null or "" changes nothing; a later call keeps the earlier flags but replaces the string
        /// bq reports.
        /// </summary>
        public void fR(string chars)
        {
            if (chars == null || chars.Length == 0)
            {
                return;
            }
            CopyCharTable();
            for (int index = 0; index < chars.Length; index++)
            {
                this.charTable[chars[index]] |= (NameStartFlag | NameCharFlag);
            }
            this.extraNameChars = chars;
        }

        public string bE()
        {
            if (extraWhitespaceChars != null)
            {
                return extraWhitespaceChars;
            }
            return "";
        }

        /// <summary>
        /// Same pattern as fR, adding the whitespace bit; the flags affect all whitespace skipping
        /// and trimming in Scan and FlushText.
        /// </summary>
        public void fv(string chars)
        {
            if (chars == null || chars.Length == 0)
            {
                return;
            }
            CopyCharTable();
            for (int index = 0; index < chars.Length; index++)
            {
                this.charTable[chars[index]] |= WhitespaceFlag;
            }
            this.extraWhitespaceChars = chars;
        }

        public bool bx()
        {
            return this.allowLeadingDigit;
        }

        /// <summary>
        /// With true, the instance gets its own table and digits 0 to 9 (codes 48 to 57) are marked
        /// as name starts, so "&lt;1a&gt;" is scanned as a tag.
        /// </summary>
        public void fm(bool value)
        {
            if (value)
            {
                CopyCharTable();
            }
            for (int code = 48; code < 58; code++)
            {
                this.charTable[code] |= NameStartFlag;
            }
            this.allowLeadingDigit = value;
        }

        public int bH()
        {
            return this.prefixOptions;
        }

        public void fH(int value)
        {
            this.prefixOptions = value;
        }

        public bool bR()
        {
            return this.reportNewlines;
        }

        public void fl(bool value)
        {
            this.reportNewlines = value;
        }

        public bool bu()
        {
            return this.buildDom;
        }

        /// <summary>
        /// Building a tree also switches on validate and content caching, because node offsets
        /// index enl; turning it off turns caching off but leaves validate as it is.
        /// </summary>
        public void fn(bool value)
        {
            this.buildDom = value;
            if (value)
            {
                this.validate = true;
                this.cacheContent = true;
                return;
            }
            this.cacheContent = false;
        }

        public bool bv()
        {
            return validate;
        }

        public void fz(bool value)
        {
            this.validate = value;
        }

        /// <summary>
        /// Offset in the trimmed buffer, not in the whole input, when caching is off.
        /// </summary>
        public int bN()
        {
            return this.position;
        }

        public void U(string text, bool requireDom)
        {
            X(text, requireDom, true);
        }

        /// <summary>
        /// One-shot parse of a complete string: optional reset, DOM on, scan, end checks in BB,
        /// then Bj("/") selects the root. Because fn(true) enables validate, BB throws for text
        /// without markup.
        /// </summary>
        public void X(string text, bool requireDom, bool reset)
        {
            if (reset)
            {
                Nd();
            }
            fn(true);
            Si(text);
            BB(requireDom);
            Bj("/");
        }

        /// <summary>
        /// The path cache is cleared because new elements may now match a path that failed before.
        /// </summary>
        public virtual void Si(string text)
        {
            this.cachedXPath = "";
            if (this.cacheContent)
            {
                enl.Append(text);
            }
            else
            {
                DiscardProcessed();
                enl.Append(text);
            }
            int length = text.Length;
            Process(this.position + length);
        }

        /// <summary>
        /// A null buffer or negative offset is ignored, and count is clipped to the buffer: length
        /// 10, offset 8, count 5 gives count 2.
        /// </summary>
        public virtual void D(char[] buffer, int offset, int count)
        {
            if (buffer == null || offset < 0)
            {
                return;
            }
            cachedXPath = "";
            if (offset + count > buffer.Length)
            {
                count = buffer.Length - offset;
            }
            if (cacheContent)
            {
                enl.Append(buffer, offset, count);
            }
            else
            {
                DiscardProcessed();
                enl.Append(buffer, offset, count);
            }
            cachedXPath = "";
            Process(this.position + count);
        }

        public void Bt(bool flush)
        {
            if (flush)
            {
                FlushText(FlushPlain);
            }
        }

        /// <summary>
        /// Flushes only if asked, then Reset; unlike Nd it keeps the path state and markupFound.
        /// </summary>
        public void Bf(bool flush)
        {
            if (flush)
            {
                FlushText(FlushPlain);
            }
            Reset();
        }

        /// <summary>
        /// Ends a document without checks. Trailing text is captured first: if nothing is pending
        /// in a text state, textEnd moves to position so the text after the last recorded range is
        /// emitted as plain text before Reset.
        /// </summary>
        public virtual void Nd()
        {
            if (this.textStart >= this.textEnd)
            {
                if (this.state == StateAfterTag || this.state == StateText || this.state == StateTextEntity)
                {
                    this.textEnd = this.position;
                }
            }
            FlushText(FlushPlain);
            Reset();
            this.currentXPath = "";
            this.cachedXPath = "";
            this.cachedXPathNode = null;
            kZ(null);
            this.markupFound = false;
        }

        /// <summary>
        /// End-of-input checks, after flushing trailing text so whitespace goes to Sj. It throws k
        /// for open elements when validating, emr when a required tree was not built, emo when
        /// input stops mid-markup (for example after "&lt;a b"), and emo when validating found no
        /// '&lt;'. Input "&lt;a&gt;hi" under validation leaves "a" in P and throws k.
        /// </summary>
        internal void BB(bool requireDom)
        {
            this.rawEnd = this.position;
            if (this.textStart >= this.textEnd)
            {
                if (this.state == StateAfterTag || this.state == StateText || this.state == StateTextEntity)
                {
                    this.textEnd = this.position;
                }
            }
            FlushText(FlushTrailing);
            if (validate && this.P.T() > 0)
            {
                throw new RBi(k, "Document contains unbalanced elements.");
            }
            if (buildDom && requireDom && this.enx == null)
            {
                throw new RBi(emr, "DOM tree unavailable: no XML markup was found in input text.");
            }
            if (this.state != StateText && this.state != StateAfterTag)
            {
                throw new RBi(emo, "Invalid end state for parser.");
            }
            if (validate && !this.markupFound)
            {
                throw new RBi(emo, "no XML markup was found in input text.");
            }
            this.markupFound = false;
        }

        /// <summary>
        /// Both slice enl with offsets stored on the node, so they return "" without caching, when
        /// the offsets may point at discarded text. bo uses d and emj, and EndElement sets emj to
        /// the '&lt;' of the closing tag or to d for a self-closed element, giving "".
        /// </summary>
        public string bc()
        {
            if (this.enx == null || !this.cacheContent)
            {
                return "";
            }
            return g(this.enx.emh, this.enx.emi);
        }

        public string bo()
        {
            if (this.enx == null || !this.cacheContent)
            {
                return "";
            }
            return g(this.enx.d, this.enx.emj);
        }

        public string g(int start, int end)
        {
            return this.enl.ToString(start, end - start);
        }

        public string bL()
        {
            if (this.enx == null)
            {
                return "";
            }
            return this.enx.R();
        }

        public string bT()
        {
            if (this.enx == null)
            {
                return "";
            }
            return this.enx.J();
        }

        public string bK()
        {
            if (this.enx == null)
            {
                return "";
            }
            return this.enx.ta();
        }

        public string bz()
        {
            if (this.enx == null)
            {
                return "";
            }
            return this.enx.g();
        }

        public string FI()
        {
            if (this.enx == null || this.enx.tg() == null)
            {
                return "";
            }
            return this.enx.tg().J();
        }

        public int Fg()
        {
            if (this.enx == null)
            {
                return 0;
            }
            return this.enx.tR();
        }

        public string Fp()
        {
            if (this.enx == null)
            {
                return "";
            }
            return this.enx.n();
        }

        public string FY()
        {
            if (this.enx == null)
            {
                return "";
            }
            // emg is the text accumulated by the flush methods while this node was current.
            return this.enx.emg.ToString();
        }

        public string Fw()
        {
            return this.currentXPath;
        }

        /// <summary>
        /// null, "" and "." are false without a lookup, as is a missing tree; otherwise BI runs,
        /// which also refreshes the path cache.
        /// </summary>
        public bool Bo(string xpath)
        {
            if (xpath == null || xpath.Equals("") || xpath.Equals("."))
            {
                return false;
            }
            if (enw == null)
            {
                return false;
            }
            return BI(xpath) != null;
        }

        public iNB Fq()
        {
            return this.enx;
        }

        /// <summary>
        /// Only an absolute path equal to the last one is served from the cache, since a relative
        /// result depends on enx. A leading slash is stripped and selects the root as start;
        /// otherwise the current node starts, or the root when none is current. When steps.e() is
        /// false the start node is returned unchanged.
        /// </summary>
        public iNB BI(string xpath)
        {
            if (xpath.Equals(this.cachedXPath) && this.cachedXPath.StartsWith("/", System.StringComparison.Ordinal))
            {
                return this.cachedXPathNode;
            }
            this.cachedXPath = xpath;
            bool absolute = false;
            if (xpath.StartsWith("/", System.StringComparison.Ordinal))
            {
                absolute = true;
                xpath = RHz.IM(xpath, 1);
            }
            iNB node = null;
            if (absolute || enx == null)
            {
                node = this.enw;
            }
            else
            {
                node = this.enx;
            }
            RCk steps = new RCk(xpath, "/");
            if (steps.e() && node != null)
            {
                node = node.M(steps, absolute);
            }
            this.cachedXPathNode = node;
            return node;
        }

        /// <summary>
        /// Bj ignores empty and "." paths but throws 207 when a path resolves to nothing.
        /// </summary>
        public void Bj(string xpath)
        {
            if (xpath == null || xpath.Equals("") || xpath.Equals("."))
            {
                return;
            }
            if (!Bc(xpath))
            {
                throw new RBi(207, "Invalid XPath.");
            }
        }

        /// <summary>
        /// Throws 210 without a tree. A found node becomes current and its own attribute and
        /// namespace lists replace env and ens, so the attribute getters then read that element.
        /// </summary>
        public bool Bc(string xpath)
        {
            if (xpath == null || xpath.Equals("") || xpath.Equals("."))
            {
                return false;
            }
            if (this.enw == null)
            {
                throw new RBi(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
            }
            iNB node = BI(xpath);
            if (node != null)
            {
                this.enx = node;
                this.env = this.enx.j;
                this.ens = this.enx.emf;
                if (this.resolveXPathOnSet)
                {
                    xpath = node.te();
                }
                this.currentXPath = xpath;
            }
            return node != null;
        }

        /// <summary>
        /// s and e reset result with w() first and fill it only when the path resolves; every
        /// exception is caught and ignored, so result keeps what w() left.
        /// </summary>
        public void s(string xpath, string name, RBx result)
        {
            try
            {
                result.w();
                if (Bo(xpath))
                {
                    Bj(xpath);
                    result.q(ff(name));
                }
            }
            catch (Exception)
            {
            }
        }

        public void e(string xpath, RBx result)
        {
            try
            {
                result.w();
                if (Bo(xpath))
                {
                    Bj(xpath);
                    result.q(this.FY());
                }
            }
            catch (Exception)
            {
            }
        }

        protected internal bool BS(char c)
        {
            return (this.charTable[c] & WhitespaceFlag) != 0;
        }

        protected internal bool Bk(char c)
        {
            return (this.charTable[c] & NameCharFlag) != 0;
        }

        protected internal bool BX(char c)
        {
            return (this.charTable[c] & NameStartFlag) != 0;
        }

        /// <summary>
        /// Strict checks in Scan and ResolveEntity apply only while validating without
        /// allowReservedCharacters.
        /// </summary>
        private bool IsLenient()
        {
            return !validate || allowReservedCharacters;
        }

        /// <summary>
        /// Emits an already resolved entity as text, adds it to the current node's text, and moves
        /// the text and raw markers past it.
        /// </summary>
        private void FlushEntityText(string text)
        {
            if (text.Length <= 0)
            {
                return;
            }
            SH(text);
            if (buildDom && enx != null)
            {
                enx.emg += text;
            }
            rawStart = rawEnd;
            textStart = textEnd;
        }

        /// <summary>
        /// With nothing pending, textStart moves to position so the next text starts there, except
        /// right after a tag without preserveWhitespace, where it stays put. Trailing splits "hi
        /// \n" into SH("hi") and Sj(" \n"), unless whitespace is preserved. Line ignores
        /// preserveWhitespace: for "ab \n" it emits "ab" and leaves textStart on the space, so "
        /// \n" is sent with the next flush.
        /// </summary>
        private void FlushText(int mode)
        {
            if (textStart >= textEnd)
            {
                if (!preserveWhitespace && state == StateAfterTag)
                {
                    return;
                }
                textStart = position;
                return;
            }
            switch (mode)
            {
                case FlushPlain:
                    {
                        string text = z();
                        SH(text);
                        if (buildDom && this.enx != null)
                        {
                            enx.emg += text;
                        }
                        rawStart = rawEnd;
                        textStart = textEnd;
                        break;
                    }
                case FlushAsWhitespace:
                    {
                        Sj(z());
                        rawStart = rawEnd;
                        textStart = textEnd;
                        break;
                    }
                case FlushTrailing:
                    {
                        int cut = textEnd;
                        if (!preserveWhitespace)
                        {
                            while (cut > textStart && (charTable[enl[cut - 1]] & WhitespaceFlag) != 0)
                            {
                                cut--;
                            }
                        }

                        if (cut > textStart)
                        {
                            string text = this.enl.ToString(textStart, cut - textStart);
                            SH(text);
                            if (buildDom && this.enx != null)
                            {
                                this.enx.emg += text;
                            }
                        }
                        if (cut < textEnd)
                        {
                            Sj(this.enl.ToString(cut, textEnd - cut));
                        }
                        rawStart = rawEnd;
                        textStart = textEnd;
                        break;
                    }
                case FlushLine:
                    {
                        int cut = textEnd;
                        while (cut > textStart && (charTable[enl[cut - 1]] & WhitespaceFlag) != 0)
                        {
                            cut--;
                        }
                        if (cut > textStart)
                        {
                            string text = this.enl.ToString(textStart, cut - textStart);
                            SH(text);
                            rawStart = rawEnd;
                            if (buildDom && this.enx != null)
                            {
                                this.enx.emg += text;
                            }
                        }
                        textStart = cut;
                        break;
                    }
            }
        }

        /// <summary>
        /// Appends one char for lt, gt, amp, apos, quot or a numeric reference; "#x" is hex through
        /// RHz.Hs, "#65" decimal 65. Any other name, or a parse failure such as "&amp;#;" with an
        /// empty number, adds nothing, which makes ResolveEntity keep the literal text.
        /// </summary>
        private void DecodeEntity(StringBuilder text, int start, int end, RCU output)
        {
            int length = end - start;
            if (length == 2 && text[start] == 'l' && text[start + 1] == 't')
            {
                output.bO('<');
                return;
            }
            if (length == 2 && text[start] == 'g' && text[start + 1] == 't')
            {
                output.bO('>');
                return;
            }
            if (length == 3 && text[start] == 'a' && text[start + 1] == 'm' && text[start + 2] == 'p')
            {
                output.bO('&');
                return;
            }
            if (length == 4 && text[start] == 'a' && text[start + 1] == 'p' && text[start + 2] == 'o' && text[start + 3] == 's')
            {
                output.bO('\'');
                return;
            }
            if (length == 4 && text[start] == 'q' && text[start + 1] == 'u' && text[start + 2] == 'o' && text[start + 3] == 't')
            {
                output.bO('"');
                return;
            }
            if (length > 0 && text[start] == '#')
            {
                try
                {
                    if (text[start + 1] == 'x')
                    {
                        output.bO((char)RHz.Hs(text.ToString(start + 2, end - (start + 2))));
                        return;
                    }
                    output.bO((char)int.Parse(text.ToString(start + 1, end - (start + 1))));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Decodes only while building a tree or when stringOptions is Cu. Otherwise, or on
        /// failure, the literal "&amp;name" is rebuilt, with ';' only when that ended it, because
        /// any other terminator is scanned again by the caller: "&amp;amp " yields "&amp;amp" and
        /// the space is read as text. A bare '&amp;' throws 204 in strict mode. Unless disabled, Gm
        /// may then replace the result.
        /// </summary>
        private string ResolveEntity(char terminator)
        {
            RCU output = new RCU(16);
            if ((buildDom || this.stringOptions == Cu))
            {
                DecodeEntity(enl, entityStart, entityEnd, output);
            }
            if (output.U == 0)
            {
                string name = this.Y(entityStart, entityEnd);
                if (!IsLenient() && RHz.Lx(name))
                {
                    throw new RBi(204, "Unescaped character " + this.enl[entityStart - 1] + " in the XML");
                }
                output.bO('&');
                output.bO(name);
                if (terminator == ';')
                {
                    output.bO(terminator);
                }
            }

            if (!this.disableEvalEntity)
            {
                string name = this.Y(entityStart, entityEnd);
                Gm(name, output);
            }
            return output.p();
        }

        /// <summary>
        /// While validating, a new namespace scope opens here, before the tag's attributes are
        /// read, so xmlns attributes register into the element's own scope; the name is pushed onto
        /// P for the balance check.
        /// </summary>
        private void EndElementName()
        {
            elementName = this.nameCache.n(this.enl, tokenStart, tokenEnd);
            tokenStart = position;
            attributeName = "";
            if (validate)
            {
                namespaceScopes.f();
                P.T(elementName);
            }
        }

        private void EndAttributeName()
        {
            attributeName = this.nameCache.n(this.enl, tokenStart, tokenEnd);
            tokenStart = position;
        }

        /// <summary>
        /// While validating, an xmlns or xmlns:p attribute declares a namespace instead of becoming
        /// an attribute. Attributes already collected with that prefix in the same tag get its URI,
        /// and GG reports the mapping. With attributeEvents, the pair goes to v; otherwise the name
        /// is split and resolved, and a prefix error falls back to the unsplit name.
        /// </summary>
        private void EndAttribute()
        {
            if (validate && attributeName.StartsWith(XmlnsPrefix, StringComparison.Ordinal))
            {
                string prefix = "";
                int colon = attributeName.IndexOf(":", StringComparison.Ordinal);
                if (colon > 0)
                {
                    // "xmlns:p" yields prefix p; a plain "xmlns" keeps prefix "" and sets the
                    // default namespace.
                    prefix = RHz.IM(attributeName, colon + 1);
                }
                string uri = bI();
                iNC ns = new iNC(uri, prefix);
                if (collectNamespaces)
                {
                    this.ens.Add(ns);
                }
                namespaceScopes.T(ns);
                for (int index = 0; index < this.env.T(); index++)
                {
                    iNQ attribute = (iNQ)this.env.s(index);
                    if (attribute != null && prefix.Equals(attribute.v()))
                    {
                        attribute.h(uri);
                    }
                }
                GG(prefix, uri);
            }

            else if (this.attributeEvents)
            {
                v(attributeName, bb());
            }

            else
            {
                iws qualified;
                try
                {
                    qualified = SplitAttributeName(attributeName);
                }

                catch (RBi)
                {
                    qualified = new iws(attributeName);
                }
                I(qualified.W, qualified.R, qualified.p, bb());
            }
            attributeName = "";
            tokenStart = position;
            valueHasEntities = false;
        }

        private void EmptyElement()
        {
            StartElement(true);
            EndElement(true);
        }

        /// <summary>
        /// A SCRIPT start tag is detected case-insensitively (length check first). Validation
        /// resolves the namespace and pushes elementStack; otherwise the name is used as is or cut
        /// to its local part. rC fires before the tree node is created. The node takes the current
        /// env and ens lists, which Scan replaced at this tag's '&lt;', so each node keeps its own
        /// attributes.
        /// </summary>
        private void StartElement(bool selfClosed)
        {
            if (elementName.Length == 6 && RHz.It(ScriptTag, elementName))
            {
                inScript = true;
            }
            if (buildDom || validate)
            {
                iws qualified;
                if (validate)
                {
                    qualified = ResolveElementName(elementName, true);
                }
                else
                {
                    qualified = new iws(keepQualifiedNames ? elementName : LocalName(elementName));
                }
                rC(qualified.R, qualified.W, elementName, selfClosed);

                if (buildDom)
                {
                    this.enx = new iNB(this.enx, qualified, this.env, this.ens, elementOffset, position);
                    // The first parentless node becomes the root; later nodes are appended to the
                    // parent that was current when they opened.
                    if (this.enx.tg() == null)
                    {
                        this.enw = this.enx;
                    }
                    else
                    {
                        this.enx.tg().U(this.enx);
                    }
                    // A failed cached lookup is dropped, since the new node might now match it.
                    if (this.cachedXPathNode == null && this.cachedXPath != null && this.cachedXPath.Length > 0)
                    {
                        this.cachedXPath = "";
                    }
                }
            }
            else
            {
                rC("", keepQualifiedNames ? elementName : LocalName(elementName), elementName, selfClosed);
            }
            this.rawStart = this.rawEnd;
        }

        /// <summary>
        /// Pending text is flushed first so it belongs to this element. emi becomes the index past
        /// '&gt;', and emj the '&lt;' of the closing tag. With preserveWhitespace, an element with
        /// no text whose content is all whitespace stores that content through rv, because such
        /// text was sent to Sj and never added to the node. rF fires before the balance check, so
        /// the handler sees an end event even when it then throws.
        /// </summary>
        private void EndElement(bool selfClosed)
        {
            FlushText(FlushPlain);
            string name = selfClosed ? elementName : this.nameCache.n(enl, tokenStart, tokenEnd);
            if (inScript && RHz.It(name, ScriptTag))
            {
                inScript = false;
            }

            if (buildDom || this.validate)
            {
                iws qualified;
                if (this.validate)
                {
                    qualified = ResolveElementName(name, false);
                }
                else
                {
                    qualified = new iws(keepQualifiedNames ? name : LocalName(name));
                }
                if (this.buildDom && this.enx != null)
                {
                    this.enx.emi = position;
                    if (selfClosed)
                    {
                        enx.emj = enx.d;
                    }
                    else
                    {
                        enx.emj = elementOffset;
                    }
                    if (preserveWhitespace && enx.aa().Length == 0 && enx.emj > enx.d)
                    {
                        bool allWhitespace = true;
                        for (int index = enx.d; allWhitespace && index < enx.emj; index++)
                        {
                            if ((charTable[enl[index]] & WhitespaceFlag) == 0)
                            {
                                allWhitespace = false;
                            }
                        }
                        string content = g(enx.d, enx.emj);
                        if (allWhitespace)
                        {
                            enx.rv(content);
                        }
                    }
                }
                iNB parent = this.enx == null ? null : this.enx.tg();

                rF(qualified.R, qualified.W, name, selfClosed);
                if (buildDom && parent != null)
                {
                    enx = parent;
                }
                // Throws 201 when P.Y() holds or the name differs from P.c(), then removes P's
                // last entry, reports each namespace of the closing scope through Sb and closes
                // the scope.
                if (this.validate)
                {
                    if (this.P.Y() || !name.Equals(this.P.c()))
                    {
                        throw new RBi(201, UnbalancedTagMessage + name);
                    }
                    P.ky(this.P.T() - 1);
                    var scopes = this.namespaceScopes.q();
                    if (scopes != null)
                    {
                        iNC scope = null;
                        for (int index = 0; index < scopes.Count; index++)
                        {
                            scope = scopes[index];
                            Sb(scope.D());
                        }
                    }
                    this.namespaceScopes.n();
                }
            }

            else
            {
                rF("", keepQualifiedNames ? name : LocalName(name), name, selfClosed);
            }
            this.tokenStart = this.position;
            this.rawStart = this.rawEnd;
        }

        /// <summary>
        /// tokenStart..tokenEnd runs from after "&lt;!--" to before the closing dashes.
        /// </summary>
        private void EndComment()
        {
            FlushText(FlushPlain);
            ml(this.bI());
            rawStart = rawEnd;
        }

        /// <summary>
        /// Text runs between "&lt;?" and "?&gt;". Pseudo-attributes after the first space are
        /// parsed, an encoding pair (any case) overwrites encodingName, and the pairs go to v or
        /// into env only for the duration of SZ, so handlers can read them with the attribute
        /// getters. For "xml version="1.0"" env holds version=1.0 during SZ.
        /// </summary>
        private void EndProcessingInstruction()
        {
            FlushText(FlushPlain);
            string text = "";
            if (tokenStart < tokenEnd)
            {
                text = Y(tokenStart, tokenEnd);
            }
            int space = text.IndexOf(" ", StringComparison.Ordinal);
            if (space > -1)
            {
                string rest = RHz.IM(text, space + 1);
                var match = attributePattern.s(rest);
                if (match.s())
                {
                    do
                    {
                        string name = match.f(1);
                        string value = match.f(3);
                        if (RHz.It(name, "encoding"))
                        {
                            encodingName = value;
                        }
                        if (attributeEvents)
                        {
                            v(name, value);
                        }
                        else
                        {
                            env.Add(new iNQ(name, "", "", value));
                        }
                    } while (match.e());
                }
            }

            SZ(text);
            if (!attributeEvents)
            {
                env.Clear();
            }
            rawStart = rawEnd;
            tokenStart = position;
        }

        /// <summary>
        /// For "&lt;!DOCTYPE x&gt;" the token runs from after '!' to before '&gt;', so mC gets
        /// "DOCTYPE x".
        /// </summary>
        private void EndDeclaration()
        {
            FlushText(FlushPlain);
            mC(this.bI());
            this.rawStart = this.rawEnd;
        }

        /// <summary>
        /// For "&lt;![CDATA[a&lt;b]]&gt;" the token is "CDATA" (between the two '[') and the text
        /// "a&lt;b"; only a section named exactly CDATA adds its text to the current node. The
        /// markers then restart after "]]&gt;".
        /// </summary>
        private void EndMarkedSection()
        {
            string section = this.bI();
            string content = "";
            if (this.textEnd > this.textStart)
            {
                content = z();
            }
            GV(section.Trim(), content);
            if (this.buildDom && section.Equals("CDATA") && this.enx != null)
            {
                this.enx.emg += content;
            }
            this.rawStart = this.rawEnd;
            this.textStart = this.position;
            this.tokenStart = this.position;
        }

        /// <summary>
        /// Closing: a Peek on an empty stack becomes RBi emn. If the top entry's name matches, it
        /// is popped and its resolved namespace reused; otherwise the name is resolved afresh and
        /// the stack is left, and EndElement's check against P then decides.
        /// </summary>
        private iws ResolveElementName(string name, bool opening)
        {
            iws qualified = null;
            if (opening)
            {
                qualified = this.SplitElementName(name);
                elementStack.Push(qualified);
            }
            else
            {
                try
                {
                    qualified = elementStack.Peek();
                }
                catch (Exception)
                {
                    throw new RBi(emn, UnbalancedTagMessage + name);
                }
                if (qualified.T.Equals(name))
                {
                    elementStack.Pop();
                }
                else
                {
                    qualified = SplitElementName(name);
                }
            }
            return qualified;
        }

        /// <summary>
        /// Only a colon after index 0 splits a name, so ":a" stays whole. An unprefixed name is
        /// still looked up under prefix "", the default namespace.
        /// </summary>
        private iws SplitElementName(string name)
        {
            string qualifiedName = name;
            int colon = qualifiedName.IndexOf(':');
            string localName, prefix;
            if (colon > 0)
            {
                localName = RHz.IM(qualifiedName, colon + 1);
                prefix = RHz.Nv(qualifiedName, 0, colon);
            }
            else
            {
                localName = qualifiedName;
                prefix = "";
            }
            return new iws(prefix, localName, this.ElementNamespace(prefix), name);
        }

        /// <summary>
        /// Unknown prefix: throws C unless the element ignore bit is set, in which case FG reports
        /// it and the namespace is "".
        /// </summary>
        private string ElementNamespace(string prefix)
        {
            iNC ns = this.namespaceScopes.J(prefix);
            if (ns == null)
            {
                string message = "Unknown element prefix (can't find namespace).";
                if (!T())
                {
                    throw new RBi(C, message);
                }
                FG(C, message);
                return "";
            }
            return ns.D();
        }

        /// <summary>
        /// An empty prefix means no namespace, without a lookup, unlike element names.
        /// </summary>
        private string AttributeNamespace(string prefix)
        {
            if (prefix == null || prefix.Length == 0)
            {
                return "";
            }
            iNC ns = this.namespaceScopes.J(prefix);
            if (ns == null)
            {
                string message = "Unknown attribute prefix (can't find namespace).";
                if (!L())
                {
                    throw new RBi(203, message);
                }
                FG(203, message);
                return "";
            }
            return ns.D();
        }

        private string LocalName(string name)
        {
            int colon = name.IndexOf(':');
            if (colon > 0)
            {
                return RHz.IM(name, colon + 1);
            }
            return name;
        }

        /// <summary>
        /// Called before each append while caching is off. In text state with text pending before
        /// rawStart, only the part before textStart is dropped and rawStart moves there, so the
        /// pending text survives. Every offset is then shifted down by rawStart and clamped at 0:
        /// with rawStart 100, tokenStart 120 becomes 20 and position 150 becomes 50.
        /// </summary>
        private void DiscardProcessed()
        {
            if (state == StateText && textStart < rawStart)
            {
                enl.Remove(0, textStart);
                rawStart = textStart;
                discarded += textStart;
            }
            else if (rawStart > 0)
            {
                int count = rawStart < enl.Length ? rawStart : enl.Length;
                enl.Remove(0, count);
                discarded += count;
            }
            if (rawStart > 0)
            {
                this.tokenStart = this.tokenStart < rawStart ? 0 : this.tokenStart - rawStart;
                this.tokenEnd = this.tokenEnd < rawStart ? 0 : this.tokenEnd - rawStart;
                textStart = textStart < rawStart ? 0 : textStart - rawStart;
                this.textEnd = this.textEnd < rawStart ? 0 : this.textEnd - rawStart;
                this.rawEnd = this.rawEnd < rawStart ? 0 : this.rawEnd - rawStart;
                this.position = this.position < rawStart ? 0 : this.position - rawStart;
                this.elementOffset = this.elementOffset < rawStart ? 0 : this.elementOffset - rawStart;
                this.entityStart = this.entityStart < rawStart ? 0 : this.entityStart - rawStart;
                this.entityEnd = this.entityEnd < rawStart ? 0 : this.entityEnd - rawStart;

                // An open node's content start d is also shifted when whitespace is preserved,
                // since EndElement reads it to test for whitespace-only content.
                if (this.preserveWhitespace && this.buildDom && this.enx != null && this.enx.emj == 0 && this.enx.d >= rawStart)
                {
                    this.enx.d -= rawStart;
                }
                rawStart = 0;
            }
        }

        /// <summary>
        /// Prefix before the first colon, local part after it; the namespace comes from
        /// AttributeNamespace, whose 203 error EndAttribute catches.
        /// </summary>
        private iws SplitAttributeName(string name)
        {
            string localName = name;
            string uri = "";
            string prefix = "";
            int colon = name.IndexOf(':');
            if (colon > 0)
            {
                prefix = RHz.Nv(name, 0, colon);
                if (prefix.Equals("xml"))
                {
                    uri = "http://www.w3.org/XML/1998/namespace";
                }
                localName = RHz.IM(name, colon + 1);
            }
            uri = AttributeNamespace(prefix);
            return new iws(prefix, localName, uri, name);
        }

        /// <summary>
        /// Scans to limit, then runs base.c() when checkPendingException is set.
        /// </summary>
        private void Process(int limit)
        {
            Scan(limit);
            if (checkPendingException)
            {
                base.c();
            }
        }

        /// <summary>
        /// Reads one char per iteration until position reaches limit. Each state either just
        /// consumes the char or records offsets, fires an End* helper and moves on. state survives
        /// between calls, so a tag split across chunks continues later. position-- pushes a char
        /// back so the next state reads it again.
        /// </summary>
        private void Scan(int limit)
        {
            while (true)
            {
                if (this.position == limit)
                {
                    return;
                }
                char ch = enl[this.position++];
                switch (this.state)
                {
                    case StateAfterTag:
                    case StateText:
                        {
                            // After a tag, whitespace is skipped. At the first other char it is
                            // reported via Sj, unless whitespace is preserved and text follows, in
                            // which case it stays part of that text.
                            if (this.state == StateAfterTag)
                            {
                                while ((charTable[ch] & WhitespaceFlag) != 0)
                                {
                                    if (this.position == limit)
                                    {
                                        return;
                                    }
                                    ch = enl[this.position++];
                                }
                                if (ch == '<' || !preserveWhitespace)
                                {
                                    rawEnd = this.position - 1;
                                    this.textEnd = this.position - 1;
                                    tokenStart = this.position - 1;
                                    FlushText(FlushAsWhitespace);
                                }
                                state = StateText;
                            }
                            // Fast path for character data: '&' starts an entity unless
                            // treatEntityAsText, '<' ends the text (trailing whitespace split off)
                            // and opens a tag, and '\n' emits the line when reportNewlines is set.
                            while (true)
                            {
                                if (ch == '&' && !this.treatEntityAsText)
                                {
                                    this.textEnd = this.position - 1;
                                    this.entityStart = this.position;
                                    state = StateTextEntity;
                                    break;
                                }
                                if (ch == '<')
                                {
                                    rawEnd = this.position - 1;
                                    this.textEnd = this.position - 1;
                                    tokenStart = this.position;
                                    FlushText(FlushTrailing);
                                    state = StateTagOpen;
                                    markupFound = true;
                                    // A fresh attribute list per tag keeps earlier nodes' lists
                                    // intact; with attributeEvents the pairs go through v instead.
                                    if (!this.attributeEvents)
                                    {
                                        this.env = new RCi();
                                    }
                                    break;
                                }
                                if (ch == '\n' && this.reportNewlines)
                                {
                                    rawEnd = this.position;
                                    this.textEnd = this.position;
                                    FlushText(FlushLine);
                                }
                                if (this.position == limit)
                                {
                                    return;
                                }
                                ch = enl[this.position++];
                            }
                            break;
                        }
                    // Name chars and '#' extend the entity; any other char ends it. Text before
                    // '&' is flushed, the entity resolved and emitted, and a non-';' terminator
                    // pushed back: in "a&amp b", "a" and then "&" are emitted and the space is
                    // read again as text.
                    case StateTextEntity:
                        {
                            if ((charTable[ch] & NameCharFlag) != 0 || ch == '#')
                            {
                                break;
                            }
                            rawEnd = this.position;
                            entityEnd = this.position - 1;
                            FlushText(FlushPlain);
                            string text = ResolveEntity(ch);
                            this.textEnd = this.position;
                            FlushEntityText(text);
                            state = StateText;
                            if (ch != ';')
                            {
                                this.textStart--;
                                this.position--;
                            }
                            break;
                        }
                    // The literal part before '&' is added only when non-empty; a value that
                    // starts with '&' has tokenEnd before tokenStart.
                    case StateUnquotedValueEntity:
                        {
                            if ((charTable[ch] & NameCharFlag) != 0 || ch == '#')
                            {
                                break;
                            }
                            rawEnd = this.position;
                            this.entityEnd = this.position - 1;
                            string value = ResolveEntity(ch);
                            if (this.tokenEnd > this.tokenStart)
                            {
                                this.attributeValue.bO(Y(this.tokenStart, this.tokenEnd));
                            }
                            this.attributeValue.bO(value);
                            state = StateUnquotedValue;
                            if (ch != ';')
                            {
                                this.position--;
                            }
                            else
                            {
                                this.tokenStart = this.position;
                            }
                            break;
                        }
                    // Quoted values append the literal run and the entity, then restart the run:
                    // after the terminator when it is ';', otherwise at the pushed-back
                    // terminator, which, if it is the quote, ends the value with an empty tail.
                    case StateSingleQuotedValueEntity:
                        {
                            if ((charTable[ch] & NameCharFlag) != 0 || ch == '#')
                            {
                                break;
                            }
                            rawEnd = this.position;
                            this.entityEnd = this.position - 1;
                            string value = ResolveEntity(ch);
                            this.attributeValue.bO(Y(this.tokenStart, this.tokenEnd));
                            this.attributeValue.bO(value);
                            this.tokenStart = this.tokenEnd = this.entityEnd;
                            state = StateSingleQuotedValue;
                            if (ch != ';')
                            {
                                this.position--;
                            }
                            else
                            {
                                this.tokenStart = this.position;
                            }
                            break;
                        }
                    case StateDoubleQuotedValueEntity:
                        {
                            if ((charTable[ch] & NameCharFlag) != 0 || ch == '#')
                            {
                                break;
                            }
                            rawEnd = this.position;
                            this.entityEnd = this.position - 1;
                            string value = ResolveEntity(ch);
                            this.attributeValue.bO(Y(this.tokenStart, this.tokenEnd));
                            this.attributeValue.bO(value);
                            this.tokenStart = this.tokenEnd = this.entityEnd;
                            state = StateDoubleQuotedValue;
                            if (ch != ';')
                            {
                                this.position--;
                            }
                            else
                            {
                                this.tokenStart = this.position;
                            }
                            break;
                        }
                    // Ends only at "?>", so a '>' alone inside the instruction is kept.
                    case StateProcessingInstruction:
                        {
                            if (ch == '>' && enl[this.position - 2] == '?')
                            {
                                rawEnd = this.position;
                                this.tokenEnd = this.position - 2;
                                EndProcessingInstruction();
                                state = StateAfterTag;
                            }
                            break;
                        }
                    // Right after "<!": '-' may begin a comment, '>' ends an empty "<!>" with no
                    // event, '[' begins a marked section, and anything else a declaration.
                    case StateDeclarationStart:
                        {
                            if (ch == '-')
                            {
                                state = StateDeclarationDash;
                            }
                            else if (ch == '>')
                            {
                                textStart = this.position;
                                state = StateAfterTag;
                            }
                            else if (ch == '[')
                            {
                                this.tokenStart = this.position;
                                state = StateMarkedSectionStart;
                            }
                            else
                            {
                                state = StateDeclaration;
                            }
                            break;
                        }
                    case StateDeclarationDash:
                        {
                            // "<!--" starts a comment with its body after the second dash; "<!-x"
                            // is handled as a declaration.
                            if (ch == '-')
                            {
                                this.tokenStart = this.position;
                                state = StateComment;
                            }
                            else
                            {
                                state = StateDeclaration;
                            }
                            break;
                        }
                    case StateComment:
                        {
                            if (ch == '-')
                            {
                                state = StateCommentDash;
                            }
                            break;
                        }
                    // A single dash inside a comment returns to the comment state; only two in a
                    // row reach the end check.
                    case StateCommentDash:
                        {
                            state = ch == '-' ? StateCommentEnd : StateComment;
                            break;
                        }
                    // After "--" only '>' is accepted, else M is thrown. htmlComments also lets a
                    // dash or whitespace follow; whitespace directly after "--" reports the
                    // comment. tokenEnd = position - 3 drops the two dashes and the current char.
                    case StateCommentEnd:
                        {
                            if (htmlComments)
                            {
                                if (ch == '-')
                                {
                                    state = StateDeclarationDash;
                                    break;
                                }
                                if (char.IsWhiteSpace(ch))
                                {
                                    if (enl[this.position - 3] != '-' || enl[this.position - 2] != '-')
                                    {
                                        break;
                                    }
                                    rawEnd = this.position;
                                    this.tokenEnd = this.position - 3;
                                    EndComment();
                                    break;
                                }
                            }
                            if (ch != '>')
                            {
                                throw new RBi(M, "Invalid XML: extra characters in comment declaration.");
                            }
                            rawEnd = this.position;
                            this.tokenEnd = this.position - 3;
                            EndComment();
                            textStart = this.position;
                            state = StateAfterTag;
                            break;
                        }
                    // The keyword runs up to the second '['; "]>" before that ends a section with
                    // no content.
                    case StateMarkedSectionStart:
                        {
                            if (ch == '[')
                            {
                                state = StateMarkedSection;
                                textStart = this.position;
                                this.tokenEnd = this.position - 1;
                            }
                            else if (ch == '>' && enl[this.position - 2] == ']')
                            {
                                rawEnd = this.position;
                                this.tokenEnd = this.position - 2;
                                EndMarkedSection();
                                state = StateText;
                            }
                            break;
                        }
                    case StateMarkedSection:
                        {
                            if (ch == '>' && enl[this.position - 2] == ']' && enl[this.position - 3] == ']')
                            {
                                rawEnd = this.position;
                                this.textEnd = this.position - 3;
                                EndMarkedSection();
                                state = StateText;
                            }
                            break;
                        }
                    // '>' ends the declaration only outside quotes and the bracketed subset, so in
                    // "<!DOCTYPE a [ <!ENTITY b 'c'> ]>" the inner '>' is skipped. Inside the
                    // subset only ']' is watched.
                    case StateDeclaration:
                        {
                            if (ch == '>')
                            {
                                rawEnd = this.position;
                                this.tokenEnd = this.position - 1;
                                EndDeclaration();
                                state = StateAfterTag;
                            }
                            else if (ch == '[')
                            {
                                state = StateDeclarationSubset;
                            }
                            else if (ch == '"')
                            {
                                state = StateDeclarationDoubleQuote;
                            }
                            else if (ch == '\'')
                            {
                                state = StateDeclarationSingleQuote;
                            }
                            break;
                        }
                    case StateDeclarationSubset:
                        {
                            if (ch == ']')
                            {
                                state = StateDeclaration;
                            }
                            break;
                        }
                    case StateDeclarationSingleQuote:
                        {
                            if (ch == '\'')
                            {
                                state = StateDeclaration;
                            }
                            break;
                        }
                    case StateDeclarationDoubleQuote:
                        {
                            if (ch == '"')
                            {
                                state = StateDeclaration;
                            }
                            break;
                        }
                    case StateTagOpen:
                    case StateTagName:
                        {
                            // elementOffset records the '<'. A first char that cannot start a name
                            // and is not '/', '?' or '!' turns the '<' back into text and is read
                            // again; in strict mode with validateLessThan, as in "a < b", it
                            // throws 204 instead.
                            if (this.state == StateTagOpen)
                            {
                                this.elementOffset = this.position - 2;
                                if ((this.charTable[ch] & NameStartFlag) == 0 && ch != '/' && ch != '?' && ch != '!')
                                {
                                    textStart = this.position - 2;
                                    state = StateText;
                                    this.position--;
                                    if (IsLenient())
                                    {
                                        break;
                                    }
                                    if (!validateLessThan)
                                    {
                                        break;
                                    }
                                    if (enl[this.position - 1] != '<')
                                    {
                                        break;
                                    }
                                    throw new RBi(204, "Unescaped character < in the XML");
                                }
                                state = StateTagName;
                            }
                            if ((charTable[ch] & NameCharFlag) != 0)
                            {
                                break;
                            }

                            // The name ended at a non-name char. '!' and '?' start declarations
                            // and instructions, and '/' right after '<' an end tag; inside a
                            // script, other tags are read again as text.
                            rawEnd = this.position;
                            if (ch == '!')
                            {
                                this.tokenStart = this.position;
                                FlushText(FlushPlain);
                                state = StateDeclarationStart;
                                break;
                            }
                            if (ch == '?')
                            {
                                this.tokenStart = this.position;
                                FlushText(FlushPlain);
                                state = StateProcessingInstruction;
                                break;
                            }
                            if (ch == '/' && enl[this.position - 2] == '<')
                            {
                                state = StateEndTagName;
                                tokenStart = this.position;
                                break;
                            }
                            if (this.inScript)
                            {
                                this.textStart--;
                                state = StateText;
                                this.position--;
                                break;
                            }
                            this.tokenEnd = this.position - 1;
                            EndElementName();
                            if (ch == '>')
                            {
                                textStart = this.position;
                                // A '/' before '>' here, as in "<br/>", gives start and end events
                                // together.
                                if (enl[this.position - 2] == '/')
                                {
                                    EmptyElement();
                                }
                                else
                                {
                                    StartElement(false);
                                }
                                state = StateAfterTag;
                                break;
                            }
                            state = StateBeforeAttribute;
                            break;
                        }
                    case StateBeforeAttribute:
                        {
                            // Whitespace and '/' between attributes are skipped, with textStart
                            // following so nothing is pending; the '/' is looked at again when '>'
                            // arrives.
                            if ((charTable[ch] & WhitespaceFlag) != 0 || ch == '/')
                            {
                                textStart = this.position;
                                break;
                            }

                            if (ch == '>')
                            {
                                rawEnd = this.position;
                                textStart = this.position;
                                if (enl[this.position - 2] == '/')
                                {
                                    EmptyElement();
                                }
                                else
                                {
                                    StartElement(false);
                                }
                                state = StateAfterTag;
                                break;
                            }

                            // In strict mode an attribute must begin with a name-start char;
                            // otherwise M is thrown.
                            if (!this.IsLenient() && (this.charTable[ch] & NameStartFlag) == 0)
                            {
                                throw new RBi(M, "Invalid character " + ch + " used as the Attribute Name");
                            }
                            tokenStart = this.position - 1;
                            state = StateAttributeName;
                            break;
                        }
                    case StateAttributeName:
                        {
                            bool isSpace = (this.charTable[ch] & WhitespaceFlag) != 0;
                            bool isEnd = ch == '>';
                            bool isEquals = ch == '=';
                            bool isSlash = ch == '/';

                            // '>' or '/' right after a name gives a value-less attribute, as in
                            // "<input disabled>": EndAttributeName moved tokenStart past tokenEnd,
                            // so the value is "".
                            if (isSpace || isEnd || isEquals || isSlash)
                            {
                                this.tokenEnd = this.position - 1;
                                EndAttributeName();
                                if (isSpace)
                                {
                                    state = StateAfterAttributeName;
                                    this.tokenStart = this.position;
                                    break;
                                }

                                if (isEquals)
                                {
                                    state = StateBeforeAttributeValue;
                                    break;
                                }
                                this.tokenEnd = this.position - 1;
                                EndAttribute();
                                if (isEnd)
                                {
                                    textStart = this.position;
                                    if (enl[this.position - 2] == '/')
                                    {
                                        EmptyElement();
                                    }
                                    else
                                    {
                                        StartElement(false);
                                    }
                                    state = StateAfterTag;
                                    break;
                                }

                                state = StateAfterAttributeName;
                                break;
                            }

                            if (!this.IsLenient() && (this.charTable[ch] & NameCharFlag) == 0)
                            {
                                throw new RBi(M, "Invalid character " + ch + " used as the Attribute Name");
                            }
                            break;
                        }
                    // After a name and whitespace: '=' leads to the value; '>' closes the tag with
                    // an empty value; any other char ends the previous attribute with "" and
                    // starts a new name, so "<x a b=1>" gives a="" and then b.
                    case StateAfterAttributeName:
                        {
                            if ((charTable[ch] & WhitespaceFlag) != 0)
                            {
                                break;
                            }

                            this.tokenStart = this.position - 1;
                            if (ch != '=')
                            {
                                if (ch != '>')
                                {
                                    this.tokenEnd = this.position - 1;
                                    EndAttribute();
                                    this.tokenStart = this.position - 1;
                                    state = StateAttributeName;
                                    break;
                                }
                                rawEnd = this.position;
                                this.tokenEnd = this.position - 1;
                                EndAttribute();
                                if (this.enl[position - 2] == '/')
                                {
                                    EmptyElement();
                                }
                                else
                                {
                                    StartElement(false);
                                }
                                this.state = StateAfterTag;
                                break;
                            }
                            this.state = StateBeforeAttributeValue;
                            break;
                        }
                    case StateBeforeAttributeValue:
                        {
                            if ((charTable[ch] & WhitespaceFlag) != 0)
                            {
                                break;
                            }

                            // '>' right after '=' throws M when validating, else gives an empty
                            // value. A quote starts a quoted value after it; '&' starts an
                            // unquoted value with an entity and clears attributeValue; anything
                            // else starts an unquoted value at that char.
                            switch (ch)
                            {
                                case '>':
                                    if (validate)
                                    {
                                        throw new RBi(M, "Invalid XML markup.");
                                    }
                                    rawEnd = this.position;
                                    this.tokenEnd = this.position - 1;
                                    EndAttribute();
                                    if (enl[this.position - 2] == '/')
                                    {
                                        EmptyElement();
                                    }
                                    else
                                    {
                                        StartElement(false);
                                    }
                                    state = StateAfterTag;
                                    break;
                                case '\'':
                                    state = StateSingleQuotedValue;
                                    this.tokenStart = this.position;
                                    break;
                                case '"':
                                    state = StateDoubleQuotedValue;
                                    this.tokenStart = this.position;
                                    break;
                                case '&':
                                    state = StateUnquotedValueEntity;
                                    this.entityStart = this.position;
                                    this.valueHasEntities = true;
                                    this.attributeValue.c(0);
                                    break;
                                default:
                                    this.tokenStart = this.position - 1;
                                    state = StateUnquotedValue;
                                    break;
                            }
                            break;
                        }
                    case StateUnquotedValue:
                        {
                            bool isEnd = ch == '>';
                            if (ch == '&')
                            {
                                if (!this.valueHasEntities)
                                {
                                    this.valueHasEntities = true;
                                    this.attributeValue.c(0);
                                }
                                this.tokenEnd = this.position - 1;
                                state = StateUnquotedValueEntity;
                                this.entityStart = this.position;
                                break;
                            }
                            // Whitespace or '>' ends the value, and a '/' just before '>' is left
                            // out of it, so "<a b=c/>" gives b="c" and an empty element.
                            if ((charTable[ch] & WhitespaceFlag) != 0 || isEnd)
                            {
                                this.tokenEnd = this.position - 1;
                                bool selfClosing = enl[this.position - 2] == '/';
                                if (isEnd && selfClosing)
                                {
                                    this.tokenEnd = this.position - 2;
                                }
                                rawEnd = this.position;
                                EndAttribute();
                                if (isEnd)
                                {
                                    textStart = this.position;
                                    if (selfClosing)
                                    {
                                        EmptyElement();
                                    }
                                    else
                                    {
                                        StartElement(false);
                                    }
                                    state = StateAfterTag;
                                    break;
                                }
                                state = StateBeforeAttribute;
                            }
                            break;
                        }
                    case StateSingleQuotedValue:
                        {
                            // Only the matching quote ends the value, so '>' and the other quote
                            // stay literal; '&' opens an entity unless treatEntityAsText.
                            if (ch == '&' && !this.treatEntityAsText)
                            {
                                if (!this.valueHasEntities)
                                {
                                    this.valueHasEntities = true;
                                    this.attributeValue.c(0);
                                }
                                this.tokenEnd = this.position - 1;
                                this.entityStart = this.position;
                                state = StateSingleQuotedValueEntity;
                            }
                            else if (ch == '\'')
                            {
                                this.tokenEnd = this.position - 1;
                                EndAttribute();
                                state = StateBeforeAttribute;
                            }
                            break;
                        }
                    case StateDoubleQuotedValue:
                        {
                            if (ch == '&' && !this.treatEntityAsText)
                            {
                                if (!this.valueHasEntities)
                                {
                                    this.valueHasEntities = true;
                                    this.attributeValue.c(0);
                                }
                                this.tokenEnd = this.position - 1;
                                this.entityStart = this.position;
                                state = StateDoubleQuotedValueEntity;
                            }
                            else if (ch == '"')
                            {
                                this.tokenEnd = this.position - 1;
                                this.EndAttribute();
                                this.state = StateBeforeAttribute;
                            }
                            break;
                        }
                    case StateEndTagName:
                    case StateAfterEndTagName:
                        {
                            // A first char after "</" that cannot start a name sends the "</" back
                            // to text. The name ends at the first non-name char, whitespace after
                            // it is skipped, and any char other than '>' leads to EndTagJunk.
                            if (this.state == StateEndTagName)
                            {
                                if (enl[this.position - 2] == '/' && (this.charTable[ch] & NameStartFlag) == 0)
                                {
                                    textStart -= 1;
                                    state = StateText;
                                    this.position--;
                                    break;
                                }
                                if ((this.charTable[ch] & NameCharFlag) != 0)
                                {
                                    break;
                                }
                                state = StateAfterEndTagName;
                                this.tokenEnd = this.position - 1;
                            }
                            if ((this.charTable[ch] & WhitespaceFlag) != 0)
                            {
                                break;
                            }
                            rawEnd = this.position;
                            this.EndElement(false);
                            state = ch != '>' ? StateEndTagJunk : StateAfterTag;
                            break;
                        }
                    // Extra content in an end tag throws M when validating; otherwise it is
                    // skipped up to '>'.
                    case StateEndTagJunk:
                        {
                            if (this.validate)
                            {
                                throw new RBi(M, "Invalid XML markup.");
                            }
                            if (ch == '>')
                            {
                                state = StateText;
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Copy on write: only the first call allocates, because later calls find charTable already
        /// differs from eng. Reset never restores the shared table.
        /// </summary>
        private void CopyCharTable()
        {
            if (charTable == eng)
            {
                charTable = new byte[65536];
                Buffer.BlockCopy(eng, 0, charTable, 0, 65536);
            }
        }

        public virtual void SH(string text)
        {
            if (handler != null)
            {
                handler.EF(text);
            }
        }

        public virtual void GG(string prefix, string uri)
        {
            if (this.handler != null)
            {
                this.handler.Sj(prefix, uri);
            }
        }

        public virtual void Sb(string prefix)
        {
            if (this.handler != null)
            {
                this.handler.EW(prefix);
            }
        }

        public virtual void Sj(string text)
        {
            if (handler != null)
            {
                handler.EA(text);
            }
        }

        /// <summary>
        /// The handler gets a one-element array holding the current text and may replace element 0;
        /// value is cleared and refilled with whatever is there, so an untouched array leaves the
        /// text unchanged.
        /// </summary>
        public virtual void Gm(string entity, RCU value)
        {
            if (handler != null)
            {
                string[] result = new string[]
                {
                    value.p()
                };
                handler.Sb(entity, result);
                value.c(0);
                value.bO(result[0]);
            }
        }

        public virtual void rC(string uri, string localName, string qualifiedName, bool selfClosed)
        {
            if (handler != null)
            {
                handler.yP(uri, localName, qualifiedName, selfClosed);
            }
        }

        public virtual void rF(string uri, string localName, string qualifiedName, bool selfClosed)
        {
            if (handler != null)
            {
                handler.yk(uri, localName, qualifiedName, selfClosed);
            }
        }

        /// <summary>
        /// Does nothing by default, so attribute pairs sent here while attributeEvents is set reach
        /// only a subclass that overrides it.
        /// </summary>
        public virtual void v(string name, string value)
        {
        }

        public virtual void SZ(string text)
        {
            if (handler != null)
            {
                handler.Ey(text);
            }
        }

        public virtual void ml(string text)
        {
            if (handler != null)
            {
                handler.Et(text);
            }
        }

        public virtual void GV(string section, string text)
        {
            if (handler != null)
            {
                handler.SH(section, text);
            }
        }

        public virtual void mC(string text)
        {
            if (handler != null)
            {
                handler.EN(text);
            }
        }

        /// <summary>
        /// Receives the prefix warnings from ElementNamespace and AttributeNamespace when the
        /// ignore bits are set.
        /// </summary>
        public override void FG(int code, string message)
        {
            if (handler != null)
            {
                handler.FG(code, message);
            }
        }
    }
}
