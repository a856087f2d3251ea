/*
 * Acts as the extraction callback: it tracks which items to extract, opens an output file per
 * item, reports progress and data to the RDQ context, and finishes each file with a CRC check, its
 * timestamp and the context's s step. For each item the caller asks uC for a stream, feeds bytes
 * through OF and ends with uF; outputStream and outputFile hold the current item between these
 * calls, so items are handled one at a time. Passwords come from the context, and keys handed in
 * through uW are cached by password.
 */
namespace talvoria
{
    using System;
    
    
    internal sealed class RjQ : RjB, RjH
    {
        
        private RDQ extractContext;
        
        /// <summary>
        /// Stream for the item now being written; null between items or when no file is written.
        /// </summary>
        private RCD outputStream;
        
        private RBz outputFile;
        
        private Rjl keyCache = new Rjl();
        
        /// <summary>
        /// One flag per item, all false at first, so nothing is extracted until w or ut sets them.
        /// </summary>
        private RQH extractFlags = new RQH();
        
        public RjQ(RDQ context)
        {
            extractContext = context;
            for (int index = 0; (index < context.I().T()); index++)
            {
                extractFlags.X((object)false);
            }
        }
        
        public void w()
        {
            for (int index = 0; (index < extractContext.I().T()); index++)
            {
                extractFlags.h(index, (object)true);
            }
        }
        
        public void ut(int index, bool extract)
        {
            extractFlags.h(index, (object)extract);
        }
        
        public bool id(int index)
        {
            return extractFlags.p(index);
        }
        
        /// <summary>
        /// Sets e and R on the context to 0, then for each flagged item calls e with h() plus that
        /// item's DD(); unflagged items add nothing.
        /// </summary>
        public void c()
        {
            extractContext.e(0);
            extractContext.R(0);
            for (int index = 0; (index < extractContext.I().T()); index++)
            {
                RDY item = ((RDY)(extractContext.I().s(index)));
                if (extractFlags.p(index))
                {
                    extractContext.e((extractContext.h() + item.DD()));
                }
            }
        }
        
        /// <summary>
        /// Returns the stream to write the item to, or null when nothing should be written, as for
        /// directories and for items whose data goes straight to the context.
        /// </summary>
        public RCD uC(int index, bool isDirectory)
        {
            RDY item = ((RDY)(extractContext.I().v(index)));
            bool skipped = !extractFlags.p(index);
            // The one-element array lets the context's B override the flag; the answer comes back
            // in skip[0].
            bool[] skip = new bool[1];
            skip[0] = skipped;
            extractContext.B(index, skip);
            // Whenever the context's answer differs from the flag, R is advanced by the item's
            // DD(), whichever way the decision changed.
            if (skip[0])
            {
                if (!skipped)
                {
                    extractContext.R((extractContext.w() + item.DD()));
                }
                return null;
            }
            if (skipped)
            {
                extractContext.R((extractContext.w() + item.DD()));
            }
            if (extractContext.s())
            {
                item.ue(extractContext.sV(item.DN()));
            }
            // A directory is created only when it has a name and Y() holds; an existing path is
            // left alone, and a failed creation is reported as error 113 instead of thrown.
            if (isDirectory)
            {
                if ((item.DN().Length > 0))
                {
                    if (extractContext.Y())
                    {
                        string directoryPath = (extractContext.h() + item.DN());
                        if (!new RBz(directoryPath).w())
                        {
                            if (!new RBz(directoryPath).bS())
                            {
                                extractContext.e(113, "Failed to create necessary directories.");
                            }
                        }
                    }
                }
            }
            else
            {
                // When JJ() holds no file is opened; OF then passes the item's bytes to the
                // context's f.
                if (extractContext.JJ())
                {
                    return null;
                }
                outputFile = GetOutputFile(index);
                if ((outputFile != null))
                {
                    try
                    {
                        this.outputStream = new RCB(outputFile);
                        // f is called with an empty span before the stream is returned.
                        extractContext.f(index, null, 0, 0);
                        return this.outputStream;
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        throw new RBi(ex);
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds the target path from the item's DN(), prefixed with h() when Y() holds and the
        /// name is non-empty; the context records it through Y(path) and, through Qm, can veto the
        /// file (null) or replace the path in paths[0].
        /// </summary>
        private RBz GetOutputFile(int index)
        {
            string path = ((RDY)(extractContext.I().v(index))).DN();
            if ((path.Equals("") == false))
            {
                if (extractContext.Y())
                {
                    path = (extractContext.h() + path);
                }
            }
            extractContext.Y(path);
            string[] paths = new string[1];
            paths[0] = path;
            try
            {
                if (!extractContext.Qm(paths, index, false))
                {
                    return null;
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
            path = paths[0];
            return new RBz(path);
        }
        
        /// <summary>
        /// Per-chunk callback: advances R by count when a file is open or JJ() holds, forwards
        /// bytes to f only in JJ() mode, and checks the abort state after kk(0).
        /// </summary>
        public void OF(int index, byte[] buffer, int offset, int count)
        {
            if ((extractContext != null))
            {
                if (((this.outputStream != null) 
                            || extractContext.JJ()))
                {
                    extractContext.R((extractContext.w() + count));
                }
                if (extractFlags.p(index))
                {
                    if (extractContext.JJ())
                    {
                        extractContext.f(index, buffer, offset, count);
                    }
                    else
                    {
                        extractContext.f(index, null, 0, 0);
                    }
                }
                extractContext.kk(0);
                // On abort the open stream is flushed and closed, q is called on the file, and RDj
                // is thrown, which RYx.T passes through unwrapped.
                if (extractContext.M())
                {
                    if ((this.outputStream != null))
                    {
                        try
                        {
                            this.outputStream.AV();
                            this.outputStream.tG();
                        }
                        catch (System.IO.IOException ex)
                        {
                            throw new RBi(ex);
                        }
                    }
                    if ((outputFile != null))
                    {
                        outputFile.q();
                    }
                    throw new RDj("User aborted.");
                }
            }
        }
        
        /// <summary>
        /// Ends an item: closes its stream and, for a written file, checks the CRC, sets the time,
        /// runs the context's s step and clears outputFile; sL(index) runs for every item.
        /// </summary>
        public void uF(int index, int crc)
        {
            if ((this.outputStream != null))
            {
                try
                {
                    this.outputStream.AV();
                    this.outputStream.tG();
                    this.outputStream = null;
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            RDY item = ((RDY)(extractContext.I().v(index)));
            if (((outputFile != null) 
                        && (extractContext.M() == false)))
            {
                // Only the low 32 bits of z() count, so a stored 0xFFFFFFFF compares as -1; a
                // stored value of 0 skips the check.
                int expectedCrc = ((int)((item.z() & 4294967295L)));
                if (((expectedCrc != 0) 
                            && (expectedCrc != crc)))
                {
                    throw new RBi("The CRC check is incorrect.");
                }
                // A time of 0 is skipped; a failed or throwing update is reported to the context
                // with code 128 and extraction goes on.
                if (extractContext.J())
                {
                    try
                    {
                        long time = item.a();
                        if ((time != 0))
                        {
                            time = RBB.D(time);
                            if (!outputFile.p(time))
                            {
                                extractContext.B("Unable to set file date.", 128, index, item.DN());
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        extractContext.B("Unable to set file date.", 128, index, item.DN());
                    }
                }
                try
                {
                    extractContext.s(outputFile, item.R());
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
                outputFile = null;
            }
            extractContext.sL(index);
        }
        
        /// <summary>
        /// Every index gets the same password, the context's X().
        /// </summary>
        public string iS(int index)
        {
            return extractContext.X();
        }
        
        public void uW(string password, byte[] key)
        {
            keyCache.o(password, key);
        }
        
        public byte[] iG(string password)
        {
            return keyCache.q(password);
        }
    }
}
