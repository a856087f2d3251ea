/*
 * Filters the writer's event stream by element path while tracking namespace declarations. Each
 * start tag pushes a NameMap scope holding that element's attributes, split into xmlns entries and
 * others, and each end tag pops it after output, so the stack mirrors the open elements.
 * PathMatcher objects built from a comma-separated list by ApplyConfig are advanced on every start
 * tag, and the first match records its path in matchedPath until the matched element closes. The
 * mode then decides whether events inside or outside that matched subtree are dropped, and the
 * lookup methods walk the stack downward from the innermost scope.
 */
using System;


namespace Ixvazo
{
    internal class NamespaceWriter : XmlOutputWriter
    {
        /// <summary>
        /// Path of the matcher that matched the outermost currently open matched element; empty
        /// while no matched element is open.
        /// </summary>
        private TextBuffer matchedPath = new TextBuffer();
        /// <summary>
        /// Selects which events IsSuppressed drops; CloseTagNode sets it back to 0.
        /// </summary>
        private int mode;
        /// <summary>
        /// Stack of NameMap scopes, one per open element, innermost last.
        /// </summary>
        private ObjectList scopes = new ObjectList();
        private ObjectList matchers = new ObjectList();

        public NamespaceWriter(object runtimeptr, object parent)
            : base(runtimeptr, parent)
        {
            // Runs this class's reset; a PgpException raised by the reset is caught and ignored.
            try
            {
                CloseTagNode();
            }
            catch (PgpException)
            { }
        }

        public string GetContext()
        {
            leftBuffer.Clear();
            // Joins the matcher paths with commas in list order; for example, two matchers give
            // "p1,p2".
            for (int i = 0; i < matchers.GetCount(); i++)
            {
                PathMatcher cl = (PathMatcher)matchers.Get(i);

                if (leftBuffer.GetLength() > 0)
                    leftBuffer.Add(",");

                leftBuffer.Add(cl.GetPath());
            }

            return leftBuffer.GetText();
        }

        public string GetSyncLock()
        {
            return matchedPath.GetText();
        }

        public int GetPosition2()
        {
            return mode;
        }

        public void ApplyConfig(string szCSV)
        {
            ValueStack parms = new ValueStack();
            WriteNonEmptyTokens(szCSV, ",", parms);

            // Replaces every matcher; matchedPath keeps its current value.
            matchers.Clear();

            for (int i = 0; i < parms.Count(); i++)
            {
                PathMatcher cl = new PathMatcher();

                cl.ParsePath(parms.ItemAsText(i));

                matchers.Add(cl);
            }
        }

        public void SetMode(int val)
        {
            mode = val;
        }

        /// <summary>Returns the number of Grains in the stack.</summary>
        public int GetOutputText()
        {
            return scopes.GetCount();
        }

        public string SetOutputText(string pattern)
        {
            leftBuffer.Clear();

            if (scopes.GetCount() > 0)
                IsPlatformSecurityEnabled().TryGetSecondary(pattern, leftBuffer);

            return leftBuffer.GetText();
        }

        public string Parse(string attrName, bool skip_tos)
        {
            leftBuffer.Clear();

            // With skip_tos true the walk starts at the innermost scope, otherwise one scope below
            // it. The first scope whose TryGetPrimary succeeds wins; if none does, the text left
            // in leftBuffer after the failed lookups is returned.
            for (int i = skip_tos ? scopes.GetCount() - 1 : scopes.GetCount() - 2; i >= 0; i--)
            {
                NameMap g = (NameMap)scopes.Get(i);

                if (g.TryGetPrimary(attrName, leftBuffer))
                    return leftBuffer.GetText();
            }

            return leftBuffer.GetText();
        }

        public string ResolveNamespaceAt(string attrName, int start_at_top)
        {
            leftBuffer.Clear();

            // start_at_top is a stack index, so 0 searches only the outermost scope.
            for (int i = start_at_top; i >= 0; i--)
            {
                NameMap g = (NameMap)scopes.Get(i);

                if (g.TryGetPrimary(attrName, leftBuffer))
                    return leftBuffer.GetText();
            }

            return leftBuffer.GetText();
        }

        public void CollectScopes(ValueStack out_vec)
        {
            // Starts one below the innermost scope, so the top scope's primary entries are not
            // copied.
            for (int i = scopes.GetCount() - 2; i >= 0; i--)
            {
                NameMap g = (NameMap)scopes.Get(i);

                g.CopyPrimaryTo(out_vec, true);
            }
        }

        public NameMap IsPlatformSecurityEnabled()
        {
            if (scopes.GetCount() == 0)
                return null;

            return (NameMap)scopes.GetLast();
        }

        public NameMap GetScopeAt(int nStackLoc)
        {
            // Returns null only for an empty stack; otherwise the index goes straight to the list.
            if (scopes.GetCount() == 0)
                return null;

            return (NameMap)scopes.Get(nStackLoc);
        }

        public bool IsMatch(string pszElementName, string attr, string value)
        {
            TextBuffer lookupName = new TextBuffer();
            TextBuffer pszElementPrefix = new TextBuffer();
            TextBuffer szNsUri = new TextBuffer();
            SplitPrefixedName(pszElementName, szNsUri, pszElementPrefix);
            // A non-empty first output of SplitPrefixedName forms the declaration name; for
            // example, p gives xmlns:p. With no prefix, the default xmlns declaration is looked up
            // instead.
            if (szNsUri.GetLength() > 0)
            {     /* prefix was specified */
                lookupName.SetText("xmlns:");    /* default XML prefix */
                lookupName.Add(szNsUri.GetText());
            }
            else
            {
                lookupName.SetText("xmlns");    /* default XML prefix */
            }

            // The lookup includes the innermost scope. The result is true only when the second
            // output equals attr and StartsWithValue accepts the resolved text with value.
            return pszElementPrefix.Equal(attr) && StartsWithValue(Parse(lookupName.GetText(), true), value);
        }

        public override void CloseTagNode()
        {
            // The base reset runs first; matchers and the scope stack keep their contents.
            base.CloseTagNode();

            mode = 0;

        }

        private void CollectAttributes(ValueStack szQName, ValueStack szQValue)
        {
            // Builds parallel lists in which index i of szQName and szQValue belong to the same
            // attribute. Each name is prefix:local, or just local when the prefix is empty.
            for (int n = attributeList.GetCount(), i = 0; i < n; i++)
            {
                TextBuffer pszQName = new TextBuffer();

                XmlAttribute psz = ((XmlAttribute)(attributeList.Get(i)));

                String szUri = psz.GetPrefix();
                String szLocalName = psz.GetLocalName();
                String szQBuff = psz.GetValue();
                pszQName.SetText(szUri);
                if (pszQName.GetLength() > 0)
                    pszQName.Add(":");
                pszQName.Add(szLocalName);
                szQName.PushString(pszQName.GetText());
                szQValue.PushString(szQBuff);
            }
        }

        private void LoadScope(NameMap cl, string szUriPairs)
        {
            ValueStack load_key = new ValueStack();
            ValueStack load_val = new ValueStack();

            cl.SetCurrentName(szUriPairs);
            CollectAttributes(load_key, load_val);
            // Names in which ContainsText finds xmlns go to the primary map used by namespace
            // lookups. All others go to the secondary map read by SetOutputText.
            for (int i = 0; i < load_key.Count(); i++)
            {
                String attrName = load_key.ItemAsText(i);
                String szUri = load_val.ItemAsText(i);
                if (ContainsText(attrName, "xmlns"))
                    cl.AddPrimary(attrName, szUri);
                else
                    cl.AddSecondary(attrName, szUri);
            }

        }

        private bool UpdateMatchers(NameMap cl)
        {
            for (int i = 0; i < matchers.GetCount(); i++)
            {
                // Each matcher receives the enclosing scope, or null for the root element, along
                // with the new scope.
                NameMap parent = (scopes.GetCount() < 2) ? null : (NameMap)scopes.Get(scopes.GetCount() - 2);
                ((PathMatcher)matchers.Get(i)).Advance(parent, cl);
            }

            // Matchers advance even inside a matched subtree, but no new match is taken while a
            // path is recorded, so a nested match never replaces the outer one.
            if (matchedPath.GetLength() > 0)
                return false;

            // The first matcher in list order that matches wins.
            for (int i = 0; i < matchers.GetCount(); i++)
            {
                PathMatcher cli = (PathMatcher)matchers.Get(i);
                if (cli.Matches(cl))
                {
                    matchedPath.SetText(cli.GetPath());
                    return true;
                }
            }

            return false;
        }


        private bool IsSuppressed()
        {
            if (matchers.GetCount() > 0)
            {
                // Example with a match on element b: mode 0 writes only the events from b's start
                // tag through its end tag, mode 1 writes everything except those, and mode 2
                // writes all. Other modes and an empty matcher list never suppress.
                switch (mode)
                {
                    case 2:
                        return false;
                    case 1:
                        return matchedPath.GetLength() > 0;
                    case 0:
                        return matchedPath.GetLength() == 0;
                    default:
                        break;
                }
            }

            return false;
        }
        protected internal override void DispatchEvent(int nCase, string szOutLine, string szName, string szarg1, string szarg2)
        {
            if (nCase == 1)
            {   /* StartElement */
                NameMap tag = new NameMap();
                scopes.Add(tag);

                NameMap scope = IsPlatformSecurityEnabled();
                LoadScope(scope, szarg1);
                // Matching runs before the suppression check, so the matched element's own start
                // tag already counts as inside the match.
                if (UpdateMatchers(scope))
                    scope.SetMatched(true);

                if (!IsSuppressed())
                    DispatchDefault(nCase, szOutLine, szName, szarg1, szarg2);
            }
            else if (nCase == 2)
            {   /*End of Element */
                // Output happens before matchedPath is cleared, so the matched element's end tag
                // is handled like its start tag.
                if (!IsSuppressed())
                    DispatchDefault(nCase, szOutLine, szName, szarg1, szarg2);

                // Only the scope that set matchedPath carries the matched flag, because
                // UpdateMatchers returns true only while matchedPath is empty.
                if (IsPlatformSecurityEnabled().GetMatched())
                    matchedPath.Clear();
                scopes.RemoveIndex(scopes.GetCount() - 1);
            }
            else
            {
                if (!IsSuppressed())
                    DispatchDefault(nCase, szOutLine, szName, szarg1, szarg2);
            }
        }
    }

}
