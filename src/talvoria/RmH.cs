/*
 * Parses one path step and tests elements against it. v reads an attribute test "@name=value", a
 * name followed by one bracketed predicate holding a position or an attribute test, or a bare
 * name, and returns 0 on success or 1 on a malformed step. Each parse begins with J, so values
 * from an earlier step do not remain. T, a and c report which parts were found, and M and U test
 * an element's attribute or name against them.
 */
namespace talvoria
{
    internal sealed class RmH
    {
        #region members

        /// <summary>
        /// Positive once ParsePosition accepts a number; -1 otherwise, which keeps T() false.
        /// </summary>
        private int position;
        private RBx attributeName = new RBx();
        private RBx attributeValue = new RBx();
        private RBx elementName = new RBx();

        #endregion


        #region construction

        public RmH()
        {
            J();
        }

        #endregion


        #region implementation

        public void J()
        {
            position = -1;
            attributeName.w();
            attributeValue.w();
            elementName.w();
        }

        private void CutRange(RBx text, int start, int end)
        {
            text.p(start, end);
        }

        private void CutFrom(RBx text, int start)
        {
            text.R(start);
        }

        public int v(string step)
        {
            J();
            RBx text = new RBx();
            text.q(step);
            if (text.Af("@"))
            {
                return ParseAttribute(text.f());
            }
            int open = text.Ac("[");
            int close = text.Ac("]");
            // The bracket must close after it opens; the name is the text before "[" and the
            // predicate is the text between the brackets.
            if (open >= 0 && close > open)
            {
                RBx predicate = new RBx();
                elementName.q(step);
                CutRange(elementName, 0, open);
                elementName.s();
                predicate.q(step);
                CutRange(predicate, open + 1, close);
                predicate.s();
                CutFrom(text, close + 1);
                text.s();
                // Anything after "]" makes the step invalid, and the name already stored is
                // cleared so c() stays false.
                if (text.n() > 0)
                {
                    elementName.w();
                    return 1;
                }
                if (predicate.Af("@"))
                {
                    return ParseAttribute(predicate.f());
                }
                return ParsePosition(predicate.f());
            }
            // A lone bracket of either kind, or a "]" that comes before the "[", lands here and is
            // rejected.
            if (open < 0 && close < 0)
            {
                elementName.q(step);
                elementName.s();
                return 0;
            }
            return 1;
        }

        public bool T()
        {
            return position > 0;
        }

        public bool a()
        {
            // Both parts must be non-empty, so a step that parses but leaves either part empty
            // reports no attribute test.
            return attributeName.n() > 0 && attributeValue.n() > 0;
        }

        public bool c()
        {
            return elementName.n() > 0;
        }

        public string B()
        {
            return elementName.f();
        }

        public int w()
        {
            return position;
        }

        public bool M(Rmj element)
        {
            RBx value = new RBx();
            return element.D(attributeName.f(), value) && value.v(attributeValue.f());
        }

        /// <summary>
        /// Same rule as RmB.NameMatches: v on the whole name first, then z against ":" plus the
        /// step's name when that text is shorter than the element's name.
        /// </summary>
        public bool U(Rmj element)
        {
            if (elementName.v(element.T()))
            {
                return true;
            }
            RBx fullName = new RBx();
            fullName.f(element.T());
            RBx suffix = new RBx();
            suffix.f(":");
            suffix.f(elementName.f());
            if (suffix.n() < fullName.n() && fullName.z(suffix.f()))
            {
                return true;
            }
            return false;
        }

        private int ParseAttribute(string test)
        {
            RBx text = new RBx();
            text.q(test);
            if (text.Af("@"))
            {
                // equals must lie past index 0, which the leading "@" occupies; the name is taken
                // from index 1 up to "=" and the value from just after it.
                int equals = text.Ao('=');
                if (equals > 0)
                {
                    attributeName.q(text.f());
                    attributeValue.q(text.f());
                    CutRange(attributeName, 1, equals);
                    CutFrom(attributeValue, equals + 1);
                    attributeName.s();
                    attributeValue.s();
                    // Only a value that both starts and ends with the same quote kind, double or
                    // single, is passed to As.
                    if (attributeValue.Af("\"") && attributeValue.z("\""))
                    {
                        attributeValue.As('"');
                    }
                    else if (attributeValue.Af("'") && attributeValue.z("'"))
                    {
                        attributeValue.As('\'');
                    }
                    return 0;
                }
            }
            // A test lacking "@" or "=" leaves no partial attribute behind and reports an error.
            attributeName.w();
            attributeValue.w();
            return 1;
        }

        private int ParsePosition(string test)
        {
            RBx text = new RBx();
            text.q(test);
            position = text.ii();
            // Zero and negative numbers are rejected and position goes back to -1; position 1 is
            // the first child.
            if (position > 0)
            {
                return 0;
            }
            position = -1;
            return 1;
        }

        #endregion

    }
}
