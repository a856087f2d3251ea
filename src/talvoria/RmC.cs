/*
 * Compiles a path expression with M and then answers, element by element, whether each one is
 * selected by D. M picks one of four modes whose values match the Mode constants: every element, a
 * single attribute test, a single name test, or a chain of slash-separated steps. For a chain, c
 * must be called for each element with its parent before D, because c keeps a list of RmB entries,
 * one per matched level, and D works from the entry that c() returns for that list. M returns 0 on
 * success and 1 on a parse error, the values of ResultOk and ResultError.
 */
namespace talvoria
{
    internal sealed class RmC
    {
        #region enums

        private const int ModeAttribute = 0;
        private const int ModeName = 1;
        private const int ModePath = 2;
        private const int ModeAll = 3;

        private const int ResultOk = 0;
        private const int ResultError = 1;

        #endregion


        #region members

        /// <summary>
        /// Holds 0 to 3, as the Mode constants: attribute, name, path, all.
        /// </summary>
        private int mode;
        private RBx expression = new RBx();
        private RmH singleStep = new RmH();
        private RCi steps = new RCi();
        private RCi matches = new RCi();

        #endregion


        #region construction

        public RmC()
        {
            T();
        }

        #endregion


        #region implementation

        public void T()
        {
            mode = 0;
            expression.w();
            singleStep.J();
            steps.Clear();
            matches.Clear();
        }

        public string h()
        {
            return expression.f();
        }

        /// <summary>
        /// Starts with T, which clears steps and matches, so nothing from an earlier expression
        /// carries over.
        /// </summary>
        public int M(string path)
        {
            T();
            RBx text = new RBx();
            text.q(path);
            text.s();
            expression.q(path);
            int result = 0;
            // An empty path, or one that v accepts as "/", selects every element.
            if (text.n() == 0 || text.v("/"))
            {
                mode = 3;
            }
            else if (text.Af("@"))
            {
                result = singleStep.v(path);
                if (result == 0)
                {
                    mode = 0;
                }
            }
            else if (text.Af("/"))
            {
                RBx part = new RBx();
                RBD tokenizer = new RBD();
                tokenizer.D(path, "/");
                // Pieces whose length after s is zero are skipped; the first piece that fails to
                // parse ends M at once with its error code.
                while (tokenizer.n())
                {
                    part.q(tokenizer.J());
                    part.s();
                    if (part.n() > 0)
                    {
                        RmH step = new RmH();
                        result = step.v(part.f());
                        if (result != 0)
                        {
                            return result;
                        }
                        steps.Add((object)step);
                    }
                }
                if (result == 0)
                {
                    // With no steps collected, the path selects everything instead of using mode
                    // 2.
                    mode = steps.T() == 0 ? 3 : 2;
                }
            }
            else
            {
                result = singleStep.v(path);
                // A path starting with neither "@" nor "/" must be a bare name; any position or
                // attribute predicate turns a successful parse into an error.
                if (singleStep.a() || singleStep.T())
                {
                    result = 1;
                }
                if (result == 0)
                {
                    mode = 1;
                }
            }
            return result;
        }

        public bool D(Rmj element)
        {
            if (mode == 3)
            {
                return true;
            }
            if (mode == 0)
            {
                return singleStep.M(element);
            }
            if (mode == 1)
            {
                return singleStep.U(element);
            }
            if (mode == 2)
            {
                // With no entry, as when the root failed the first step in c, nothing is selected.
                if (matches.T() == 0)
                {
                    return false;
                }
                RmB last = (RmB)matches.c();
                // An entry with no current child is still the root entry made by c; it selects the
                // element only when its index already runs past the last step.
                if (last.Y() == null)
                {
                    if (last.g() >= steps.T())
                    {
                        return true;
                    }
                }
                else
                {
                    if (last.g() >= steps.T())
                    {
                        return false;
                    }
                    RmH step = (RmH)steps.s(last.g());
                    if (last.X(element, step))
                    {
                        // A match on the final step selects the element; otherwise a new entry is
                        // added so this element's children are tested against the following step,
                        // and the element itself is not selected.
                        if (last.g() == steps.T() - 1)
                        {
                            return true;
                        }
                        RmB next = new RmB();
                        next.B(element);
                        next.v(last.g() + 1);
                        if (steps.T() > last.g() + 1)
                        {
                            RmH nextStep = (RmH)steps.s(last.g() + 1);
                            next.p(nextStep.B());
                        }
                        matches.Add((object)next);
                    }
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        public void c(Rmj parent, Rmj element)
        {
            if (mode != 2)
            {
                return;
            }
            // A null parent starts a new tree: the list is cleared and the element is matched
            // against the first step as the root.
            if (parent == null)
            {
                matches.Clear();
                RmB root = new RmB();
                root.B(element);
                RmH firstStep = (RmH)steps.s(0);
                bool matched = false;
                if (firstStep.a() || firstStep.T())
                {
                    root.v(0);
                    matched = true;
                }
                else if (firstStep.U(element))
                {
                    // The root satisfied the first step by name, so matching continues at step 1;
                    // with a predicate it stays at step 0. For "/a/b/c", a root named a gets index
                    // 1 and expects b, a b child then adds an entry with index 2, and a c
                    // grandchild under that b is selected.
                    root.v(1);
                    matched = true;
                }
                // The expected name comes from the step at the root's index, which with index 0 is
                // the first step itself.
                if (matched && steps.T() > root.g())
                {
                    RmH secondStep = (RmH)steps.s(root.g());
                    root.p(secondStep.B());
                }
                // If the root fails, the list stays empty and D selects nothing until the next
                // root.
                if (matched)
                {
                    matches.Add((object)root);
                    return;
                }
            }
            else
            {
                // A child is recorded in each entry whose parent is the given parent element.
                for (int index = 0; index < matches.T(); index++)
                {
                    RmB match = (RmB)matches.s(index);
                    if ((object)match.p() == (object)parent)
                    {
                        match.K(element);
                        // ky is called on every index after this entry, highest first, as a new
                        // child of this parent starts a fresh branch below it.
                        for (int later = matches.T() - 1; later > index; later--)
                        {
                            matches.ky(later);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
