/*
 * Supplies per-item compression settings and progress reporting from an RDQ context. Each lookup
 * prefers the item's own value when the index is valid and the value is set, and falls back to the
 * context's default otherwise. The progress methods forward data or counts to the context and
 * throw RDj once the context reports an abort; keys are cached by password.
 */
namespace talvoria
{
    internal sealed class Rjj : RjC, RjH
    {
        
        private RDQ archiveContext;
        
        private Rjl keyCache = new Rjl();
        
        public Rjj(RDQ context)
        {
            archiveContext = context;
        }
        
        /// <summary>
        /// Example: an item method of -1, or an index outside the item list, returns the context's
        /// K().
        /// </summary>
        public int iV(int index)
        {
            if (((index >= 0) 
                        && (index < archiveContext.I().T())))
            {
                int method = ((RDY)(archiveContext.I().s(index))).Y();
                if ((method != -1))
                {
                    return method;
                }
            }
            return archiveContext.K();
        }
        
        /// <summary>
        /// Only levels 1 to 5 are taken from the item; 0, negative values or 6 fall back to the
        /// context's c().
        /// </summary>
        public int im(int index)
        {
            if (((index >= 0) 
                        && (index < archiveContext.I().T())))
            {
                RDY item = ((RDY)(archiveContext.I().s(index)));
                if ((item != null))
                {
                    int level = item.q();
                    if (((level > 0) 
                                && (level <= 5)))
                    {
                        return level;
                    }
                }
            }
            return archiveContext.c();
        }
        
        /// <summary>
        /// RjY reads this to decide whether executable names get the BCJ filter.
        /// </summary>
        public bool kx()
        {
            return archiveContext.J();
        }
        
        public bool ki()
        {
            return archiveContext.o();
        }
        
        public bool kb()
        {
            return archiveContext.f();
        }
        
        /// <summary>
        /// Forwards the data only when JJ() holds, otherwise an empty span; after kk(0) an abort
        /// raises RDj.
        /// </summary>
        public void QV(byte[] buffer, int offset, int count)
        {
            if ((archiveContext != null))
            {
                if (archiveContext.JJ())
                {
                    archiveContext.Qd(buffer, offset, count);
                }
                else
                {
                    archiveContext.Qd(null, 0, 0);
                }
                archiveContext.kk(0);
                if (archiveContext.M())
                {
                    throw new RDj("User aborted.");
                }
            }
        }
        
        /// <summary>
        /// The abort check comes before the count is added, so an aborted run does not advance R.
        /// </summary>
        public void Qu(byte[] buffer, int offset, int count)
        {
            if ((archiveContext != null))
            {
                if (archiveContext.M())
                {
                    throw new RDj("User aborted.");
                }
                archiveContext.R((archiveContext.w() + count));
            }
        }
        
        /// <summary>
        /// Returns the context's stream for the item, or null when there is no context.
        /// </summary>
        public RCD iu(int index)
        {
            if ((archiveContext != null))
            {
                return archiveContext.z(index);
            }
            return null;
        }
        
        /// <summary>
        /// Encryption is on exactly when iS yields a non-empty password.
        /// </summary>
        public bool ix(int index)
        {
            string password = iS(index);
            return ((password != null) 
                        && (password.Length > 0));
        }
        
        /// <summary>
        /// An item's own non-empty password wins; otherwise the context's X() is returned, even for
        /// an index outside the list.
        /// </summary>
        public string iS(int index)
        {
            if (((index >= 0) 
                        && (index < archiveContext.I().T())))
            {
                RDY item = ((RDY)(archiveContext.I().s(index)));
                if ((item != null))
                {
                    string password = item.Di();
                    if (((password != null) 
                                && (password.Length > 0)))
                    {
                        return password;
                    }
                }
            }
            return archiveContext.X();
        }
        
        public void uW(string password, byte[] key)
        {
            this.keyCache.o(password, key);
        }
        
        public byte[] iG(string password)
        {
            return this.keyCache.q(password);
        }
    }
}
