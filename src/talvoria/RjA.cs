namespace talvoria
{
    using System;
    using System.IO;

    /// <summary>
    /// Per-entry settings and state for an update run: which source entries are excluded or
    /// replaced, passwords, levels, progress and abort checks.
    /// </summary>
    internal sealed class RjA : RjB, RjH, RjC
    {
        public RjA(RDQ job)
        {
            settings = job;
            return;
        }

        public void J(bool[] flags)
        {
            excluded = flags;
            return;
        }

        public void T(RYz target)
        {
            this.output = target;
            return;
        }

        /// <summary>
        /// Returns no output stream for excluded or replaced entries, so their unpacked data is
        /// dropped while a block is repacked; every other entry goes to the current repack target.
        /// </summary>
        public RCD uC(int index, bool skip)
        {
            if (skip)
            {
                return (null);
            }
            if (excluded != null && index >= 0 && index < excluded.Length && excluded[index])
            {
                return (null);
            }
            if (updated != null && index >= 0 && index < updated.Length && updated[index])
            {
                return (null);
            }
            if (this.output != null)
            {
                return (this.output.PW());
            }
            return (null);
        }

        public void OF(int index, byte[] data, int offset, int count)
        {
            return;
        }

        public void uF(int index, int result)
        {
            return;
        }

        public void ut(int index, bool include)
        {
            if (excluded != null && index >= 0 && index < excluded.Length)
            {
                excluded[index] = !include;
            }
            return;
        }

        public bool id(int index)
        {
            // An index outside the flag array, or a null array, counts as included.
            return (excluded == null || index < 0 || index >= excluded.Length || !excluded[index]);
        }

        /// <summary>
        /// A non-empty per-entry password wins; otherwise the job-wide password is used. Index -1
        /// always gets the job-wide one.
        /// </summary>
        public String iS(int index)
        {
            if (index >= 0 && index < settings.I().T())
            {
                RDY item = (RDY)settings.I().s(index);
                if (item != null)
                {
                    String password = item.Di();
                    if (password != null && password.Length > 0)
                    {
                        return (password);
                    }
                }
            }
            return (settings.X());
        }

        public int im(int index)
        {
            if (index >= 0 && index < settings.I().T())
            {
                RDY item = (RDY)settings.I().s(index);
                if (item != null)
                {
                    int level = item.q();
                    // Only levels 1 to 5 override the job level; 0, negative or larger values fall
                    // back to it.
                    if (level > 0 && level <= 5)
                    {
                        return (level);
                    }
                }
            }
            return (settings.c());
        }

        /// <summary>
        /// Caches the derived key per password so each block encrypted with the same password skips
        /// the key derivation.
        /// </summary>
        public void uW(String password, byte[] key)
        {
            this.keyCache.o(password, key);
            return;
        }

        public byte[] iG(string password)
        {
            return (this.keyCache.q(password));
        }

        public void a(RYG input)
        {
            currentInput = input;
            return;
        }

        public void c(bool[] flags)
        {
            updated = flags;
            return;
        }

        /// <summary>
        /// Overwrites size, name and time from the job item only when that item says so or the
        /// entry is flagged as replaced.
        /// </summary>
        public void B(RYQ entry)
        {
            if (settings != null)
            {
                RDP item = (RDP)settings.I().s(entry.kwr);
                if (item.f() || this.w(entry.kwr))
                {
                    entry.u = item.DD();
                    entry.E = item.w();
                    entry.kws = RBB.D(item.a());
                }
            }
            return;
        }

        public bool w(int index)
        {
            return (updated != null && index >= 0 && index < updated.Length && updated[index]);
        }

        public void B(int index, bool value)
        {
            if (updated != null && index >= 0 && index < updated.Length)
            {
                updated[index] = value;
            }
            return;
        }

        /// <summary>
        /// A per-item value of -1 means unset and falls back to the job value; with no job at all
        /// the result is 0.
        /// </summary>
        public int iV(int index)
        {
            if (settings != null)
            {
                if (index >= 0 && index < settings.I().T())
                {
                    int value = ((RDY)settings.I().s(index)).Y();
                    if (value != -1)
                    {
                        return (value);
                    }
                }
                return (settings.K());
            }
            return (0);
        }

        /// <summary>
        /// Header compression defaults to on when there is no job.
        /// </summary>
        public bool kx()
        {
            return (settings == null || settings.J());
        }

        public bool ki()
        {
            return (settings == null || settings.o());
        }

        public bool kb()
        {
            return (settings != null && settings.f());
        }

        /// <summary>
        /// Called after each chunk is written so progress is reported and an abort request stops
        /// the write by throwing.
        /// </summary>
        public void QV(byte[] data, int offset, int count)
        {
            if (settings != null)
            {
                settings.Qd(null, 0, 0);
                settings.kk(0);
                if (settings.M())
                {
                    throw new RDj("User aborted.");
                }
            }
            return;
        }

        public void Qu(byte[] data, int offset, int count)
        {
            if (settings != null)
            {
                settings.Qd(null, 0, 0);
                settings.kk(0);
                if (settings.M())
                {
                    throw new RDj("User aborted.");
                }
            }
            return;
        }

        /// <summary>
        /// Replaced entries read their new data from the job; otherwise, while a block is being
        /// repacked, data comes from the repack buffer.
        /// </summary>
        public RCD iu(int index)
        {
            if (updated != null && index >= 0 && index < updated.Length && updated[index] && settings != null)
            {
                return (settings.z(index));
            }
            if (currentInput != null)
            {
                return (currentInput.Pt());
            }
            if (settings != null)
            {
                return (settings.z(index));
            }
            return (null);
        }

        public bool ix(int index)
        {
            string password = iS(index);
            return (password != null && password.Length > 0);
        }

        /// <summary>
        /// Copies the finished archive to the target path in 2048-byte chunks; no target path means
        /// no copy. The total is set before the loop so progress starts from zero.
        /// </summary>
        public void h(RYC source)
        {
            string path = settings.Jd();
            if (path == null || path.Length == 0)
            {
                return;
            }
            ((RDf)settings).e(source.PF());
            ((RDf)settings).R(0);
            byte[] buffer = new byte[2048];
            try
            {
                RCB copy = new RCB(path);
                while (true)
                {
                    int count = source.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    copy.EN(buffer, 0, count);
                    ((RDf)settings).R(settings.w() + count);
                    // Chunk bytes are passed on only when the job asks for them; otherwise just
                    // the tick is reported.
                    if (settings.JJ())
                    {
                        settings.Qd(buffer, 0, count);
                    }
                    else
                    {
                        settings.Qd(null, 0, 0);
                    }
                    settings.kk(0);
                    if (settings.M())
                    {
                        throw new RDj("User aborted.");
                    }
                }
                copy.tG();
            }
            catch (IOException ex)
            {
                throw new RBi(ex);
            }
            return;
        }
        private RDQ settings;
        private bool[] excluded;
        private RYz output;
        private bool[] updated;
        private Rjl keyCache = new Rjl();
        private RYC currentInput;
    }
}
