/*
 * Base class for the coders in this document. It keeps the coder's Rjz info, a password in M, and
 * two indexed stream sets, u for inputs and c for outputs, prepared from the info's X and l. RYx
 * binds streams through uA and uN, calls kH to run the coder, then B to check output sizes; the
 * static s maps a coder info to the matching subclass.
 */
namespace talvoria
{
    
    
    internal abstract class RYs
    {
        
        /// <summary>
        /// Set by D; its X and l fix how many inputs and outputs the coder has.
        /// </summary>
        private Rjz coderInfo;

        protected internal string M;
        
        public abstract void kH();

        protected internal RjV u = new RjV();
        
        protected internal Rjx c = new Rjx();
        
        protected internal RYs(Rjz info)
        {
            this.D(info);
        }
        
        /// <summary>
        /// Rjz.f names the info through RYV.f and gives it one input and one output.
        /// </summary>
        protected internal RYs(long id)
        {
            Rjz info = Rjz.f(id);
            if ((info == null))
            {
                throw new RBi(("Not supported coder id:" + id.ToString()));
            }
            this.D(info);
        }
        
        /// <summary>
        /// Called by both constructors, so the stream sets are prepared from the info before any
        /// stream is bound.
        /// </summary>
        public void D(Rjz info)
        {
            this.coderInfo = info;
            c.M(info.l);
            u.M(info.X);
        }
        
        public Rjz D()
        {
            return this.coderInfo;
        }
        
        public virtual void uA(int index, RYC stream)
        {
            u.h(index, stream);
        }
        
        public virtual void uN(int index, RYz stream)
        {
            c.h(index, stream);
        }
        
        public RYz f(int index)
        {
            return c.s(index);
        }
        
        public RYC v(int index)
        {
            return u.U(index);
        }
        
        /// <summary>
        /// Checks after a run that each output with a known size got at least that many bytes:
        /// expected 500 with 480 written throws "Code error"; outputs whose expected size is 0 are
        /// not checked.
        /// </summary>
        public void B()
        {
            for (int index = 0; (index < c.a()); index++)
            {
                RYz stream = c.s(index);
                long expectedSize = stream.PF();
                if (((expectedSize > 0) 
                            && (stream.Pl() < expectedSize)))
                {
                    throw new RBi("Code error");
                }
            }
        }
        
        public virtual byte[] kj()
        {
            return new byte[0];
        }
        
        public virtual void ii(byte[] properties)
        {
        }
        
        public virtual bool kZ()
        {
            return false;
        }
        
        public virtual void R(string password)
        {
            M = password;
        }
        
        /// <summary>
        /// Output stream count, which RYx uses to find outputs not covered by a bind pair.
        /// </summary>
        public int o()
        {
            if ((c != null))
            {
                return c.a();
            }
            return 1;
        }
        
        /// <summary>
        /// Returns null for ids without a coder here, PPMD included, so callers get null rather
        /// than an exception.
        /// </summary>
        public static RYs s(Rjz info, bool encode)
        {
            RYs coder = null;
            if ((196865 == info.U))
            {
                if (encode)
                {
                    coder = new RYR();
                }
                else
                {
                    coder = new RYi();
                }
            }
            else
            {
                if ((33 == info.U))
                {
                    if (encode)
                    {
                        coder = new RYD();
                    }
                    else
                    {
                        coder = new RYl();
                    }
                }
                else
                {
                    if ((197633 == info.U))
                    {
                        return null;
                    }
                    else
                    {
                        if ((50528515 == info.U))
                        {
                            // BCJ and Delta share RYP, which keeps this info and picks its filter
                            // from the id; RYR, RYi, RYf, RYN and RYw build fresh info from their
                            // fixed ids instead.
                            coder = new RYP(encode, info);
                        }
                        else
                        {
                            if ((3 == info.U))
                            {
                                coder = new RYP(encode, info);
                            }
                            else
                            {
                                if ((262658 == info.U))
                                {
                                    coder = new RYf(encode);
                                }
                                else
                                {
                                    if ((info.U == 0))
                                    {
                                        coder = new RYN();
                                    }
                                    else
                                    {
                                        if ((262408 == info.U))
                                        {
                                            coder = new RYw(encode);
                                        }
                                        else
                                        {
                                            if ((116459265 == info.U))
                                            {
                                                coder = new RYU(encode);
                                            }
                                            else
                                            {
                                                return null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Passes the stored properties on; only subclasses overriding ii, such as RYP and RYi,
            // keep them.
            if ((coder != null))
            {
                coder.ii(info.kwa);
            }
            return coder;
        }
    }
}
