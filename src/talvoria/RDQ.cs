/*
 * Maintains the entry list G, made of RDY objects, for an archive that is read through RjT and
 * written through RjD or Rje. n() picks the archive source lazily, preferring stream Q, then the
 * archiveData bytes, then the file base.P, and caches the resulting RQA in archiveStream until
 * CloseArchive or kW releases it. kF reloads G from the archive. D() checks the entries in G
 * against those already stored and writes the new or overwritten ones. a(pattern) and J(pattern)
 * flag matching entries for a RjD pass, Extract serves kA and iE, and kC writes the entries
 * flagged in the l array through Rje. Each public operation refuses to start while T() reports
 * busy, and uses kon (1 once loaded, 2 while writing) and the RDf l flag to stop early.
 */
using System.Runtime.CompilerServices;
namespace talvoria;

internal sealed class RDQ : RDV, RAT
{
    private bool enableHeaderEncryption;

    /// <summary>
    /// In-memory archive set by e(byte[]). n() uses it only when Q is null. a(pattern) and
    /// J(pattern) refuse to run while it holds any bytes, and iy clears it.
    /// </summary>
    private byte[] archiveData;

    private int archiveOption;

    /// <summary>
    /// Cached source for reads and writes. n() creates it on first use and positions it at offset
    /// 0.
    /// </summary>
    private RQA archiveStream;

    private RjT archiveReader;

    private bool inheritPermissions;

    /// <summary>
    /// When true, J(pattern) calls the B callback for each matching entry and drops any entry the
    /// handler skips.
    /// </summary>
    private bool beginFileOnUpdate;

    internal const int kpo = 0;

    internal const int kpp = 1;

    internal const int kpq = 2;

    internal const int kpr = 3;

    internal const int k = 4;

    internal const int kps = 5;

    internal const int y = 6;

    private bool enableFilter = true;

    private bool enableHeaderCompression = true;

    private string tempPath = "";

    private string archivePassword = "";

    public void Qd(byte[] buffer, int offset, int count)
    {
        // The range is copied so the receiver gets its own array. A zero count forwards RHH.kzw,
        // and a null buffer is forwarded as null.
        if (buffer != null)
        {
            if (count > 0)
            {
                byte[] copy = new byte[count];
                RBH.Y(buffer, offset, copy, 0, count);
                buffer = copy;
            }
            else
            {
                buffer = RHH.kzw;
            }
        }
        J(buffer, count, base.P, base.y);
    }

    public void f(int index, byte[] buffer, int offset, int count)
    {
        string entryName;
        // Unlike Qd, a non-positive count forwards the original buffer unchanged.
        if (buffer != null && count > 0)
        {
            byte[] copy = new byte[count];
            RBH.Y(buffer, offset, copy, 0, count);
            buffer = copy;
        }
        entryName = "";
        // An index outside G sends an empty entry name.
        if (index >= 0 && index < G.T())
        {
            entryName = ((RDP)(G.s(index))).w();
        }
        J(buffer, count, entryName, base.y);
    }

    public string X()
    {
        return archivePassword;
    }

    public void K(string value)
    {
        if (value == null)
        {
            // A null value is stored as an empty string, so the password is never null.
            value = "";
        }
        archivePassword = value;
    }

    public int K()
    {
        return archiveOption;
    }

    public void s(int value)
    {
        archiveOption = value;
    }

    public override void iQ(int value)
    {
        ((RDf)this).D = value;
    }

    public RCi I()
    {
        return G;
    }

    protected internal override void kN()
    {
        // Every entry added to G is an RDY, and the casts throughout this class depend on that.
        G.Add(new RDY());
    }

    public override void iy(string value)
    {
        base.iy(value);
        // A new archive name discards any in-memory archive, so n() falls back to the file.
        archiveData = null;
    }

    public void e(byte[] data)
    {
        if (((RDf)this).T())
        {
            e(125, "Component is busy.");
        }
        try
        {
            T();
            ((RDf)this).v();
            // base.P is cleared after this, so n() picks archiveData over a file name.
            archiveData = data;
            base.P = "";
        }
        catch (System.IO.IOException ex)
        {
            T(ex);
        }
    }

    public void s(byte[] data, int offset, int count)
    {
        e(RHz.D(data, offset, count));
    }

    /// <summary>
    /// Each branch returns the value as text when setting.T() is true. Otherwise it stores the new
    /// value, falls through, and returns an empty string. IsEncrypted only answers reads; a write
    /// to it is ignored. Files.CompressionLevel addresses entry setting.s() in G.
    /// </summary>
    protected internal override string QZ(RHB setting)
    {
        if (setting.w("EnableFilter"))
        {
            if (setting.T())
            {
                return string.Empty + J();
            }
            f(setting.U());
        }
        else if (setting.w("writetoprogressevent"))
        {
            if (setting.T())
            {
                return string.Empty + JJ();
            }
            c(setting.U());
        }
        else if (setting.w("EnableHeaderCompression"))
        {
            if (setting.T())
            {
                return string.Empty + o();
            }
            n(setting.U());
        }
        else if (setting.w("EnableHeaderEncryption"))
        {
            if (setting.T())
            {
                return string.Empty + f();
            }
            R(setting.U());
        }
        else if (setting.w("TempPath"))
        {
            if (setting.T())
            {
                return string.Empty + a();
            }
            X(setting.e());
        }
        else if (setting.w("Files.CompressionLevel"))
        {
            if (setting.T() && setting.s() < G.T())
            {
                return string.Empty + ((RDP)(G.s(setting.s()))).q();
            }
            ((RDP)(G.s(setting.s()))).z(setting.D());
        }
        else if (setting.w("InheritPermissions"))
        {
            if (setting.T())
            {
                return string.Empty + inheritPermissions;
            }
            inheritPermissions = setting.U();
        }
        else if (setting.w("IsEncrypted"))
        {
            if (setting.T())
            {
                return string.Empty + HasEncryptedEntries();
            }
        }
        else
        {
            if (setting.w("BeginFileOnUpdate"))
            {
                if (setting.T())
                {
                    return string.Empty + beginFileOnUpdate;
                }
                beginFileOnUpdate = setting.U();
                return "";
            }
            return base.QZ(setting);
        }
        return "";
    }

    protected internal override void ir(int value)
    {
    }

    /// <summary>
    /// Returns true as soon as any entry reports Df(), and false for an empty list.
    /// </summary>
    private bool HasEncryptedEntries()
    {
        for (int i = 0; i < G.T(); i++)
        {
            if (((RDY)(G.s(i))).Df())
            {
                return true;
            }
        }
        return false;
    }

    public RDQ(object owner, object context) : base(context)
    {
        // An owner is stored in kop only when it is an RAQ.
        if (owner is RAQ)
        {
            kop = (RAQ)owner;
        }
    }

    public bool T(string name)
    {
        for (int i = 0; i < G.T(); i++)
        {
            // The match is exact and case-sensitive against each entry's w().
            if (((RDP)(G.v(i))).w().Equals(name))
            {
                return true;
            }
        }
        return false;
    }

    public void D()
    {
        if (((RDf)this).T())
        {
            e(125, "Component is busy.");
        }
        // Error 119 is raised unless RBz.w() holds for base.P.
        if (!new RBz(base.P).w())
        {
            e(119, "A valid archive filename must be specified.");
        }
        bool completed = false;
        try
        {
            // A second instance, configured from Y() and Jd(), holds the entries already stored,
            // so each entry in G can be checked against them.
            RDQ existingArchive = new RDQ(kop, new object());
            ((RDV)existingArchive).e(Y());
            existingArchive.iy(Jd());
            if (((RDf)this).T())
            {
                e(125, "Component is busy.");
            }
            if (archiveReader != null)
            {
                CloseArchive();
                archiveReader = null;
            }
            archiveReader = new RjT();
            archiveReader.s(n(), X());
            existingArchive.LoadEntries(archiveReader);
            bool[] toAdd = new bool[G.T()];
            bool[] toReplace = new bool[archiveReader.Y()];
            bool replaceExisting = false;
            int addCount = 0;
            for (int i = 0; i < G.T(); i++)
            {
                toAdd[i] = false;
                // An entry is left out when D(i) is true, or when K reports true for its source
                // path and index.
                if (!D(i))
                {
                    RDP entry = (RDP)G.v(i);
                    if (K(entry.DN(), i))
                    {
                        continue;
                    }
                    bool add = false;
                    if (!existingArchive.T(entry.w()))
                    {
                        add = true;
                    }
                    else
                    {
                        string name = entry.w();
                        string[] names = new string[1] { name };
                        bool[] overwrite = new bool[1] { kot };
                        // The handler may rename the entry or choose to overwrite it, starting
                        // from kot. A rename adds the entry under its new name. An overwrite marks
                        // the first stored entry with that name in toReplace. Otherwise error 133
                        // goes to B.
                        T(names, overwrite);
                        bool renamed = !name.Equals(names[0]);
                        if (overwrite[0] || renamed)
                        {
                            if (renamed)
                            {
                                add = true;
                                entry.M(names[0]);
                            }
                            else if (overwrite[0])
                            {
                                add = true;
                                for (int existing = 0; existing < archiveReader.Y(); existing++)
                                {
                                    if (name.Equals(archiveReader.c(existing).E))
                                    {
                                        toReplace[existing] = true;
                                        break;
                                    }
                                }
                                replaceExisting = true;
                            }
                        }
                        else
                        {
                            add = false;
                        }
                    }
                    if (add)
                    {
                        toAdd[i] = true;
                        addCount++;
                    }
                    else
                    {
                        B("File already exists in the archive.", 133, i, entry.w());
                    }
                }
            }
            existingArchive.CloseArchive();
            CloseArchive();
            RjD writer = new RjD(n(), X());
            RjA entrySource = new RjA(existingArchive);
            entrySource.J(toReplace);
            // Replacement runs first, as its own pass over the stored entries flagged in
            // toReplace. New and overwriting entries are then written in a second pass, using a
            // fresh writer and an entry source over this object.
            if (replaceExisting)
            {
                kon = 2;
                base.y = 0L;
                ((RDf)this).U = 0L;
                writer.c(entrySource, a());
                CloseArchive();
                kon = 1;
            }
            if (addCount > 0)
            {
                kon = 2;
                CloseArchive();
                base.y = 0L;
                ((RDf)this).U = 0L;
                writer = new RjD(n(), X());
                entrySource = new RjA(this);
                writer.w(entrySource, a());
                for (int i = 0; i < G.T() && !((RDf)this).l; i++)
                {
                    if (toAdd[i])
                    {
                        bool[] skip = new bool[1];
                        // X() resets the entry's sizes and PrepareEntry refreshes its attributes
                        // and time before B can skip it. An RDj from the writer ends the loop.
                        RDY entry = (RDY)G.v(i);
                        entry.X();
                        bool isDirectory = PrepareEntry(entry);
                        B(i, skip);
                        if (!skip[0])
                        {
                            try
                            {
                                writer.D(isDirectory, i, entry.w(), entry.R(), entry.DG(), entry.DD(), entry.a(), entry.q());
                                sL(i);
                            }
                            catch (RDj)
                            {
                                break;
                            }
                        }
                    }
                }
                if (!((RDf)this).l)
                {
                    writer.v();
                }
            }
            CloseArchive();
            completed = true;
            kon = 0;
            // G is reloaded from the written archive only when the RDf l flag was not set. The
            // flag is then cleared.
            if (!((RDf)this).l)
            {
                kF();
            }
            ((RDf)this).l = false;
        }
        catch (System.IO.IOException ex)
        {
            T(ex);
        }
        finally
        {
            // A kon left at 2 by an exception is reset to 0. An unfinished run still releases the
            // archive.
            if (kon != 1)
            {
                kon = 0;
            }
            if (!completed)
            {
                try
                {
                    CloseArchive();
                }
                catch (System.IO.IOException ex)
                {
                    T(ex);
                }
            }
        }
    }

    /// <summary>
    /// An entry with no source stream (DG null) takes its directory flag, attributes and
    /// modification time from the file system at DN(). An entry with a stream keeps its stored
    /// values. In both cases the values are written back to the entry.
    /// </summary>
    private bool PrepareEntry(RDY entry)
    {
        bool isDirectory = false;
        long modified = entry.a();
        int attributes = entry.R();
        if (entry.DG() == null)
        {
            isDirectory = iR(entry.DN());
            attributes = K(new RBz(entry.DN()), isDirectory);
            modified = RBB.B(new RBz(entry.DN()).v());
        }
        entry.D(attributes);
        entry.o(modified);
        return isDirectory;
    }

    public void a(string pattern)
    {
        if (((RDf)this).T())
        {
            e(125, "Component is busy.");
        }
        // Refused with error 122 for a non-empty in-memory archive.
        if (archiveData != null && archiveData.Length != 0)
        {
            e(122, "Delete not supported for in-memory archives.");
        }
        try
        {
            if (archiveReader != null)
            {
                CloseArchive();
            }
            // G is reloaded first when kon is not 1, so the flags below refer to the stored
            // entries.
            if (kon != 1)
            {
                kF();
            }
            RjD writer = new RjD(n(), X());
            kon = 2;
            base.y = 0L;
            ((RDf)this).U = 0L;
            bool[] toDelete = new bool[G.T()];
            for (int i = 0; i < G.T(); i++)
            {
                // An entry is flagged when its name matches pattern and does not match koe.
                toDelete[i] = I(((RDP)(G.v(i))).w(), pattern, false) && !I(((RDP)(G.v(i))).w(), koe, false);
            }
            RjA entrySource = new RjA(this);
            entrySource.J(toDelete);
            writer.c(entrySource, a());
            kon = 1;
            // G is reloaded afterwards only when the RDf l flag was not set.
            if (!((RDf)this).l)
            {
                CloseArchive();
                kF();
            }
            ((RDf)this).l = false;
        }
        catch (System.IO.IOException ex)
        {
            T(ex);
        }
    }

    public void J(string pattern)
    {
        if (((RDf)this).T())
        {
            e(125, "Component is busy.");
        }
        if (archiveData != null && archiveData.Length != 0)
        {
            e(122, "Delete not supported for in-memory archives.");
        }
        // Entries are cloned before kF reloads G. When Clone throws, the same object is kept
        // instead.
        RCi entriesCopy = new RCi();
        for (int i = 0; i < G.T(); i++)
        {
            try
            {
                entriesCopy.Add(((RDP)(G.s(i))).Clone());
            }
            catch (System.Exception)
            {
                entriesCopy.Add((RDP)(G.s(i)));
            }
        }
        kF();
        try
        {
            CloseArchive();
        }
        catch (System.IO.IOException ex)
        {
            throw new RBi(ex);
        }
        kon = 2;
        bool[] toUpdate = new bool[G.T()];
        RCi currentEntries = G;
        // Names are matched on the reloaded list, while PrepareEntry and the writer see the copies
        // at the same index.
        G = entriesCopy;
        for (int i = 0; i < currentEntries.T(); i++)
        {
            RDY current = (RDY)(currentEntries.s(i));
            toUpdate[i] = I(current.w(), pattern, false) && !I(current.w(), koe, false);
            if (!toUpdate[i])
            {
                continue;
            }
            RDY entry = (RDY)(G.s(i));
            entry.X();
            PrepareEntry(entry);
            if (beginFileOnUpdate)
            {
                bool[] skip = new bool[1];
                B(i, skip);
                toUpdate[i] = !skip[0];
            }
        }
        base.y = 0L;
        ((RDf)this).U = 0L;
        // After the reload, n() opens the source again for the writer.
        RjD writer = new RjD(n(), X());
        RjA entrySource = new RjA(this);
        entrySource.c(toUpdate);
        writer.I(entrySource, a());
        try
        {
            CloseArchive();
        }
        catch (System.IO.IOException ex)
        {
            throw new RBi(ex);
        }
        kon = 1;
        if (!((RDf)this).l)
        {
            kF();
        }
        ((RDf)this).l = false;
    }

    public override void kA()
    {
        Extract(false, null);
    }

    public override void iE(string pattern)
    {
        Extract(true, pattern);
    }

    public void D(RCD stream)
    {
        Q = stream;
    }

    public void I(RCD stream)
    {
        E = stream;
    }

    public override void kC()
    {
        Rje writer = null;
        try
        {
            // Returns at once when kl() reports false.
            if (!kl())
            {
                return;
            }
            kon = 2;
            Rjj entrySource = new Rjj(this);
            writer = q(entrySource);
            writer.o();
            for (int i = 0; i < G.T(); i++)
            {
                // The l array selects entries, and the RDf l flag stops the loop.
                if (l[i] && !((RDf)this).l)
                {
                    AddEntry(i, writer, entrySource);
                }
            }
            if (!((RDf)this).l)
            {
                writer.c();
            }
            // The writer is closed only when it owns the target, or when o is set for a caller
            // stream E.
            if (E == null || base.o)
            {
                writer.f();
            }
        }
        catch (System.Exception exception)
        {
            try
            {
                if ((E == null || base.o) && writer != null)
                {
                    writer.f();
                }
            }
            catch
            {
            }
            kon = 0;
            if (exception is System.IO.IOException ioException)
            {
                T(ioException);
            }
            else
            {
                // An RBi is rethrown as is. Any other non-IO exception becomes RBi 700, and its
                // message includes the exception's type name.
                if (exception is RBi value)
                {
                    throw value;
                }
                string text = exception.GetType().Name;
                string text2 = "Unknown exception type (" + text + "): " + RBi.U(exception);
                throw new RBi(700, text2);
            }
        }
        kon = 0;
        if (!((RDf)this).l)
        {
            return;
        }
        // When the run was stopped, the output at base.P is passed to RBz.q() and ky() runs.
        try
        {
            new RBz(base.P).q();
        }
        catch
        {
        }
        ky();
    }

    public override void kF()
    {
        if (((RDf)this).T())
        {
            e(125, "Component is busy.");
        }
        // kon is set to 1 before loading. If loading fails, G is cleared and base state reset,
        // while kon stays 1.
        kon = 1;
        try
        {
            if (archiveReader != null)
            {
                CloseArchive();
            }
            archiveReader = new RjT();
            archiveReader.s(n(), X());
            LoadEntries(archiveReader);
            // Closes the cached stream and calls X() on the reader, so no file stays open after
            // loading.
            kW();
        }
        catch (System.Exception ex)
        {
            G.Clear();
            ((RDf)this).v();
            T(ex);
        }
    }

    protected internal override void kt()
    {
        if (archiveReader == null)
        {
            // Without a reader, any stale stream is closed first so that n() opens a fresh one.
            // With a reader, X(n()) hands it the current stream.
            if (archiveStream != null)
            {
                archiveStream.B();
                archiveStream = null;
            }
            archiveReader = new RjT();
            archiveReader.s(n(), X());
        }
        else
        {
            archiveReader.X(n());
        }
    }

    /// <summary>
    /// archiveReader must be non-null. kF and Extract only call this after creating one.
    /// </summary>
    protected internal override void kW()
    {
        if (archiveStream != null)
        {
            archiveStream.q(0L);
            archiveStream.B();
            archiveStream = null;
        }
        archiveReader.X();
    }

    protected internal override void kO()
    {
        if (archiveReader != null)
        {
            CloseArchive();
        }
    }

    public override void ky()
    {
        base.ky();
        // ky also clears the archive password.
        K("");
    }

    public void c(int index, string[] values)
    {
    }

    public RQA n()
    {
        // The source order is stream Q, then file base.P when archiveData is empty, then
        // archiveData. An empty base.P with no other source raises error 119, and IOException
        // becomes RBi.
        if (archiveStream != null)
        {
            return archiveStream;
        }
        try
        {
            if (Q != null)
            {
                archiveStream = new RQA(Q);
            }
            else if (archiveData == null || archiveData.Length == 0)
            {
                if (base.P.Equals(""))
                {
                    e(119, "A valid archive filename must be specified.");
                }
                archiveStream = new RQA(base.P, "r");
            }
            else
            {
                archiveStream = new RQA(archiveData);
            }
            archiveStream.q(0L);
        }
        catch (System.IO.IOException ex)
        {
            throw new RBi(ex);
        }
        return archiveStream;
    }

    public void f(bool value)
    {
        enableFilter = value;
    }

    public bool J()
    {
        return enableFilter;
    }

    public bool o()
    {
        return enableHeaderCompression;
    }

    public void n(bool value)
    {
        enableHeaderCompression = value;
    }

    public bool f()
    {
        return enableHeaderEncryption;
    }

    public void R(bool value)
    {
        enableHeaderEncryption = value;
    }

    public string a()
    {
        return tempPath;
    }

    public void X(string value)
    {
        tempPath = value;
    }

    /// <summary>
    /// The target is E, else the file base.P opened "rw" through RBQ, else the Rje constructor that
    /// takes only the entry source.
    /// </summary>
    public Rje q(RjC entrySource)
    {
        RBz archiveFile = ((!base.P.Equals("")) ? new RBz(base.P) : null);
        Rje result = null;
        if (E != null)
        {
            result = new Rje(E, entrySource, a());
        }
        else if (archiveFile != null)
        {
            try
            {
                result = new Rje(new RBQ(archiveFile, "rw"), entrySource, a());
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
        }
        else
        {
            result = new Rje(entrySource, a());
        }
        return result;
    }

    public RCH z(int index)
    {
        // Opens the entry's source path DN() for reading. A missing file becomes RBi.
        RDY entry = (RDY)G.s(index);
        try
        {
            return new RCH(entry.DN());
        }
        catch (System.IO.FileNotFoundException ex)
        {
            throw new RBi(ex);
        }
    }

    private void LoadEntries(RjT reader)
    {
        // Rebuilds G in reader order, one RDY per stored entry created through kN, so index i in G
        // matches index i in the reader.
        G.Clear();
        int count = reader.Y();
        for (int i = 0; i < count; i++)
        {
            RYQ entryInfo = reader.c(i);
            kN();
            RDY entry = (RDY)(G.s(i));
            // A zero kws leaves the modification time unset.
            if (entryInfo.kws != 0)
            {
                entry.o(RBB.B(entryInfo.kws));
            }
            // U+00A0 is replaced with 'á' in both name forms, the one from sB and the one from ss.
            entry.M(sB(entryInfo.E).Replace('\u00a0', 'á'));
            entry.ue(ss(entryInfo.E).Replace('\u00a0', 'á'));
            entry.J(entryInfo.N);
            entry.uw(entryInfo.u);
            entry.D(entryInfo.kwp);
            // Every loaded entry receives the current password.
            entry.uo(archivePassword);
            entry.uM(entryInfo.H);
            entry.uv(entryInfo.kwq);
        }
    }

    private void Extract(bool matchPattern, string pattern)
    {
        try
        {
            ((RDf)this).l = false;
            if (((RDf)this).T())
            {
                e(125, "Component is busy.");
            }
            if (kon != 1)
            {
                kF();
            }
            kt();
            base.y = 0L;
            ((RDf)this).U = 0L;
            RjQ extractor = new RjQ(this);
            RQj emptyEntries = new RQj();
            // With a pattern, an entry is selected when it matches pattern and not koe. Otherwise
            // extractor.w() selects all entries. In both cases, entries with DD() of 0 are
            // collected separately.
            if (matchPattern)
            {
                for (int i = 0; i < G.T(); i++)
                {
                    RDY entry = (RDY)(G.s(i));
                    bool selected = I(entry.w(), pattern, false) && !I(entry.w(), koe, false);
                    extractor.ut(i, selected);
                    if (selected && entry.DD() == 0L)
                    {
                        emptyEntries.X(i);
                    }
                }
            }
            else
            {
                extractor.w();
                for (int i = 0; i < G.T(); i++)
                {
                    if (((RDY)(G.s(i))).DD() == 0L)
                    {
                        emptyEntries.X(i);
                    }
                }
            }
            // An entry whose R() shares any bit with base.t is deselected.
            if (base.t != 0)
            {
                for (int i = 0; i < G.T(); i++)
                {
                    if ((((RDY)(G.s(i))).R() & base.t) != 0)
                    {
                        extractor.ut(i, false);
                    }
                }
            }
            extractor.c();
            try
            {
                if (!emptyEntries.Y())
                {
                    // Zero-size entries go to archiveReader.R one at a time before the main pass.
                    // When s() is true, those with attribute bit 16 are left out.
                    for (int i = 0; i < emptyEntries.a(); i++)
                    {
                        if (!((RDf)this).l && (!s() || ((((RDY)(G.s(emptyEntries.s(i)))).R() & 16) != 16)))
                        {
                            archiveReader.R(extractor, emptyEntries.s(i));
                        }
                    }
                }
                archiveReader.T(extractor, a(), n());
            }
            catch (RDj)
            {
            }
            kW();
        }
        catch (System.Exception ex)
        {
            // Any other failure clears G and resets base state before T(ex).
            G.Clear();
            ((RDf)this).v();
            T(ex);
        }
    }

    private void AddEntry(int index, Rje writer, RjC entrySource)
    {
        RDY entry = (RDY)(G.v(index));
        bool isDirectory = PrepareEntry(entry);
        // skip starts as the result of K for the entry's source path, and the B callback may
        // change it.
        bool[] skip = new bool[1] { K(entry.DN(), index) };
        B(index, skip);
        if (skip[0])
        {
            return;
        }
        try
        {
            RYQ entryInfo = writer.U(entrySource, isDirectory, index, entry.w(), entry.R(), entry.DG(), entry.DD(), entry.a());
            // Unless the RDf l flag is set, the writer's returned info is copied into the entry
            // and sL fires.
            if (!((RDf)this).l)
            {
                entry.uv(entryInfo.kwq);
                entry.J(entryInfo.N);
                entry.uw(entryInfo.u);
                entry.uM(entryInfo.H);
                sL(index);
            }
        }
        catch (RDj)
        {
        }
    }

    private void CloseArchive()
    {
        // The reader is dropped without any close call on it. Only the cached stream is closed.
        archiveReader = null;
        if (archiveStream != null)
        {
            archiveStream.B();
            archiveStream = null;
        }
    }
}
