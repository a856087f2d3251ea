/*
 * Keeps per-element namespace state: an id, two lists filled from an element by e, and a list of
 * namespaces marked as used. L resolves a name by passing both element lists to Rmj.J, while D, a
 * and v add, remove and look up used namespaces, and M copies them out.
 */
namespace talvoria
{
    internal sealed class RmY
    {
        #region members

        private int elementId;
        private RBP elementNamespaces = new RBP();
        private RBP elementScope = new RBP();
        private RBP usedNamespaces = new RBP();

        #endregion


        #region construction

        public RmY()
        {
            X();
        }

        #endregion


        #region public implementation

        /// <summary>
        /// The constructor runs this same routine, so calling X returns the object to its
        /// constructed settings.
        /// </summary>
        public void X()
        {
            usedNamespaces.e();
            // -1 means no id has been set through h.
            elementId = -1;
            elementNamespaces.e();
            elementScope.e();
        }

        public int K()
        {
            return elementId;
        }

        public void h(int id)
        {
            elementId = id;
        }

        public void e(Rmj element)
        {
            element.T(elementNamespaces);
            element.e(elementScope);
        }

        public bool L(string name, RBx result)
        {
            return Rmj.J(elementNamespaces, elementScope, name, result);
        }

        /// <summary>
        /// Compares with v against each used entry in order; the first hit ends the search.
        /// </summary>
        public bool v(string ns)
        {
            RBx candidate = new RBx();
            candidate.q(ns);
            for (int index = 0; index < usedNamespaces.s(); index++)
            {
                if (candidate.v(usedNamespaces.L(index)))
                {
                    return true;
                }
            }
            return false;
        }

        public int I()
        {
            return usedNamespaces.s();
        }

        /// <summary>
        /// An entry already present is not added again, so D never stores a duplicate.
        /// </summary>
        public void D(string ns)
        {
            if (!v(ns))
            {
                usedNamespaces.p(ns);
            }
        }

        /// <summary>
        /// Searches from the end, so the latest equal entry is the one removed; at most one entry
        /// goes per call and a missing one is ignored.
        /// </summary>
        public void a(string ns)
        {
            RBx candidate = new RBx();
            candidate.q(ns);
            for (int index = usedNamespaces.s() - 1; index >= 0; index--)
            {
                if (candidate.v(usedNamespaces.L(index)))
                {
                    usedNamespaces.f(index);
                    return;
                }
            }
        }

        /// <summary>
        /// e is called on target first, then every used entry is passed to p in list order.
        /// </summary>
        public void M(RBP target)
        {
            target.e();
            for (int index = 0; index < usedNamespaces.s(); index++)
            {
                target.p(usedNamespaces.L(index));
            }
        }

        public override string ToString()
        {
            RBx text = new RBx();
            text.q("XmlElementId:");
            text.f((elementId.ToString() ?? ""));
            text.f(" UsedNS:");
            text.f(usedNamespaces.ToString());
            text.f(" EleNS:");
            text.f(elementNamespaces.ToString());
            return text.ToString();
        }

        #endregion

    }
}
