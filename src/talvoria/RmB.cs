/*
 * Tracks one level of a path match: the element whose children are being examined, the child most
 * recently seen under it, how many children have been seen, how many of those passed the name test
 * for the next step, and which step index applies. K is fed each new child, and X then decides
 * whether that child satisfies a given step by identity, name, position and attribute.
 */
namespace talvoria
{
    internal sealed class RmB
    {
        #region members

        private Rmj parent;
        private Rmj current;
        private int childCount;
        private int matchCount;
        private int stepIndex;
        /// <summary>
        /// Name the next step expects; once p sets it, K counts the children whose names pass
        /// NameMatches against it.
        /// </summary>
        private RBx nextStepName = new RBx();

        #endregion


        #region construction

        public RmB()
        {
            I();
        }

        #endregion


        #region public implementation

        public void I()
        {
            nextStepName.w();
            this.childCount = 0;
            this.matchCount = 0;
            // -1 means no step index has been assigned through v yet.
            this.stepIndex = -1;
            parent = null;
            this.current = null;
        }

        public int g()
        {
            return this.stepIndex;
        }

        public Rmj p()
        {
            return parent;
        }

        public Rmj Y()
        {
            return this.current;
        }

        public void v(int index)
        {
            this.stepIndex = index;
        }

        public void B(Rmj element)
        {
            parent = element;
        }

        public void p(string name)
        {
            nextStepName.q(name);
        }

        /// <summary>
        /// Both counters only grow, so positions are 1-based: the first child makes childCount 1,
        /// and the second child that passes the name test makes matchCount 2. The name test is
        /// skipped while nextStepName is empty, so matchCount then stays 0.
        /// </summary>
        public void K(Rmj element)
        {
            this.current = element;
            this.childCount++;
            if (nextStepName.n() > 0 && NameMatches(element, nextStepName.f()))
            {
                this.matchCount++;
            }
        }

        /// <summary>
        /// The position check compares against childCount when the step has no element name and
        /// against matchCount when it has one; a named step with position 2 passes only while the
        /// current child is the second name-matching child.
        /// </summary>
        public bool X(Rmj element, RmH step)
        {
            // Only the child last passed to K can match, so an element never given to K is always
            // rejected.
            if ((object)this.current != (object)element)
            {
                return false;
            }
            if (step.c() && !NameMatches(element, step.B()))
            {
                return false;
            }
            if (step.T())
            {
                if (!step.c())
                {
                    if (this.childCount != step.w())
                    {
                        return false;
                    }
                }
                else if (this.matchCount != step.w())
                {
                    return false;
                }
            }
            if (step.a() && !step.M(element))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts the element when v accepts its name; otherwise it tests the element's name with
        /// z against ":" followed by the expected name, but only when that text is shorter than the
        /// element's name.
        /// </summary>
        private bool NameMatches(Rmj element, string name)
        {
            RBx expected = new RBx();
            expected.q(name);
            if (expected.v(element.T()))
            {
                return true;
            }
            RBx fullName = new RBx();
            fullName.f(element.T());
            RBx suffix = new RBx();
            suffix.f(":");
            suffix.f(expected.f());
            if (suffix.n() < fullName.n() && fullName.z(suffix.f()))
            {
                return true;
            }
            return false;
        }

        #endregion

    }
}
