/*
 * Compresses one input into a single target through RlR, and decompresses one archive entry at a
 * time through Rli into a file whose name BuildOutputName works out. The input can be a file name,
 * a caller stream, or a byte array wrapped in RCj. L() and a() refuse to start while T() reports
 * busy, clear the l flag, and then call Compress or Decompress; each of those sets kon to 2 or 3
 * while working and back to 1 in finally. The reader field is shared by q(), OpenReader,
 * Decompress and kO(), and entryIndex counts entries read from that reader until it is dropped.
 */
using System.Runtime.CompilerServices;
namespace talvoria;

internal sealed class RDH : RDf, RAT
{
    public const int P = 0;

    public const int t = 1;

    public const int kpt = 0;

    /// <summary>
    /// Count of entries handled on the current reader. Only OpenReader resets it to 0, when it
    /// builds a new reader. It is the index for the B and sL callbacks and the numeric prefix in
    /// output names.
    /// </summary>
    private int entryIndex;

    private bool readerOpened;

    /// <summary>
    /// When true, every entry after the first goes to L with the append flag set, and its output
    /// name gets no numeric prefix.
    /// </summary>
    private bool mergeExtractedData;

    private RCD inputStream;

    private Rli reader;

    /// <summary>
    /// Passed unchanged to both the RlR compressor and the Rli reader.
    /// </summary>
    private int blockSize;

    private string inputFileName = "";

    private string outputPath = "";

    /// <summary>
    /// Last array given to q(byte[]). U() returns RHH.kzw in place of null.
    /// </summary>
    private byte[] inputData = RHH.kzw;

    /// <summary>
    /// An owner is stored in kop only when it is an RAj.
    /// </summary>
    public RDH(object owner, object context) : base(context)
    {
        if (owner is RAj)
        {
            kop = (RAj)owner;
        }
    }

    public void a(int value)
    {
        blockSize = value;
    }

    public int v()
    {
        return blockSize;
    }

    /// <summary>
    /// For each of the two names handled here, setting.T() selects a read, which returns the value
    /// as text. Otherwise setting.U() is stored and an empty string is returned. Any other name
    /// goes to the base class.
    /// </summary>
    protected internal override string QZ(RHB setting)
    {
        if (setting.w("writetoprogressevent"))
        {
            if (setting.T())
            {
                return string.Empty + JJ();
            }
            c(setting.U());
            return "";
        }
        if (setting.w("MergeExtractedData"))
        {
            if (setting.T())
            {
                return string.Empty + mergeExtractedData;
            }
            mergeExtractedData = setting.U();
            return "";
        }
        return base.QZ(setting);
    }

    public string M()
    {
        return inputFileName;
    }

    public void e(string fileName)
    {
        // kon is 2 only during a Compress run.
        if (kon == 2)
        {
            e(125, "Component is busy.");
        }
        inputFileName = ss(fileName);
    }

    public void L(RCD stream)
    {
        inputStream = stream;
    }

    /// <summary>
    /// Dropping the reader makes the next OpenReader build a new one from the current Q or base.P.
    /// </summary>
    public override void iy(string value)
    {
        base.iy(value);
        kO();
    }

    public void v(byte[] data)
    {
        if (T())
        {
            e(125, "Component is busy.");
        }
        base.v();
        n(data);
        // base.P is cleared last, so the data supplied here is not paired with an archive file
        // name.
        base.P = "";
    }

    public void q(byte[] data)
    {
        if (T())
        {
            e(125, "Component is busy.");
        }
        base.v();
        // The bytes become the compression source stream. The array is kept so that U() can return
        // it.
        RCD stream = new RCj(data);
        inputData = data;
        L(stream);
    }

    public byte[] U()
    {
        if (inputData == null)
        {
            return RHH.kzw;
        }
        return inputData;
    }

    public void B(RCD stream)
    {
        Q = stream;
        // A new archive stream makes any reader built on the old one useless, so it is released.
        kO();
    }

    public void J(RCD stream)
    {
        base.E = stream;
    }

    public string B()
    {
        return outputPath;
    }

    public void g(string path)
    {
        outputPath = ss(path);
        // The separator test looks at the raw path, not at the result of ss. For example, "out/"
        // and "" are stored as given, while "out" gets RDf.kor appended.
        if (path.Equals("") || EndsWithSeparator(path))
        {
            return;
        }
        outputPath += RDf.kor;
    }

    public void L()
    {
        if (T())
        {
            e(125, "Component is busy.");
        }
        l = false;
        try
        {
            // Passing false lets PrepareTarget resolve base.P through Qm. Any exception escaping
            // Compress is wrapped in RBi.
            Compress(false);
        }
        catch (System.Exception ex)
        {
            throw new RBi(ex);
        }
    }

    public void a()
    {
        if (T())
        {
            e(125, "Component is busy.");
        }
        l = false;
        // q() opens the reader if needed and runs reader.c() again on a held reader, because
        // Decompress always clears readerOpened.
        q();
        Decompress();
        // Overrides the 1 that Decompress leaves in its finally.
        kon = 0;
    }

    public void h()
    {
        // iy("") also releases the reader through kO. blockSize and mergeExtractedData keep their
        // values.
        iy("");
        M(false);
        c(false);
        g("");
        K("");
        l = false;
        readerOpened = false;
        entryIndex = 0;
        inputStream = null;
        inputFileName = "";
        inputData = RHH.kzw;
    }

    protected internal override void kO()
    {
        if (reader == null)
        {
            return;
        }
        try
        {
            reader.tG();
        }
        catch (System.Exception ex)
        {
            throw new RBi(ex);
        }
        finally
        {
            // The field is nulled in finally, so the reader is dropped even when tG throws.
            reader = null;
        }
    }

    public void q()
    {
        if (T())
        {
            e(125, "Component is busy.");
        }
        // Either an archive stream Q or a non-empty base.P is required, or error 119 is raised.
        if (Q == null && base.P.Equals(""))
        {
            e(119, "A valid archive filename must be specified.");
        }
        if (readerOpened)
        {
            return;
        }
        try
        {
            OpenReader();
            try
            {
                reader.c();
            }
            catch (System.Exception ex)
            {
                throw new RBi(ex);
            }
            readerOpened = true;
        }
        catch (RBi)
        {
            if (reader != null)
            {
                if (Q == null)
                {
                    try
                    {
                        reader.tG();
                    }
                    catch (System.Exception ex)
                    {
                        throw new RBi(ex);
                    }
                }
                reader = null;
            }
            throw;
        }
    }

    public void Qd(byte[] buffer, int offset, int count)
    {
        // Only the count is forwarded, together with the archive name base.P and the running total
        // y. The buffer contents are not passed on.
        J(buffer, count, base.P, y);
    }

    private void Compress(bool targetResolved)
    {
        y = 0L;
        RCD source = inputStream;
        RCD target = base.E;
        RlR compressor = null;
        long totalSize = 0L;
        // The size of a caller stream is read up front. For a file source it comes from RBz after
        // PrepareTarget has run.
        if (source != null)
        {
            totalSize = source.tS();
        }
        try
        {
            bool[] skip = new bool[1];
            // A handler can set skip[0] to abandon the run before any target is touched. kon still
            // ends at 1 through finally.
            B(0, skip);
            if (skip[0])
            {
                return;
            }
            PrepareTarget(targetResolved);
            if (source == null)
            {
                source = new RCH(inputFileName);
                totalSize = new RBz(inputFileName).t;
            }
            base.U = totalSize;
            kon = 2;
            if (target == null)
            {
                // When there is no caller target E and base.P is empty, target stays null and RlR
                // is given null.
                target = ((!base.P.Equals("")) ? new RCB(base.P, targetResolved) : null);
            }
            // This object is the compressor's progress sink only when kou is set. Otherwise the
            // loop below reports progress itself after each block.
            compressor = new RlR(target, kou ? this : null, totalSize, blockSize);
            byte[] buffer = new byte[RDf.f];
            int read;
            // Reads up to RDf.f bytes per pass and stops at end of input or once l becomes true. y
            // accumulates the bytes read; for example, a 10-byte source with a larger buffer takes
            // one pass and ends with y = 10.
            while ((read = source.EF(buffer, 0, RDf.f)) > 0 && !l)
            {
                y += read;
                if (!kou)
                {
                    J(null, 0, base.P, y);
                }
                compressor.B(buffer, 0, read);
                this.kk(0);
            }
            source.tG();
            compressor.D();
            // A caller-supplied target E is closed only when o is set. A target created here is
            // always closed.
            if (base.E == null || o)
            {
                target?.tG();
            }
            // When the loop stopped on l and S is set, the partial output at base.P is passed to
            // RBz.q(), and l is cleared.
            if (l && base.S)
            {
                new RBz(base.P).q();
                l = false;
            }
            sL(0);
            this.kk(0);
        }
        catch (System.Exception ex)
        {
            try
            {
                // Cleanup errors are swallowed so the original exception still reaches T(ex).
                source?.tG();
                target?.tG();
                compressor?.D();
            }
            catch
            {
            }
            T(ex);
        }
        finally
        {
            kon = 1;
        }
    }

    private void Decompress()
    {
        if (Q == null && base.P.Equals(""))
        {
            e(119, "A valid archive stream or filename must be specified.");
        }
        string savedFileName = inputFileName;
        string outputName = BuildOutputName();
        // inputFileName temporarily holds the derived output name, so the B callback can see it
        // and change it. finally restores the caller's value.
        inputFileName = outputName;
        try
        {
            y = 0L;
            OpenReader();
            base.U = reader.K();
            kon = 3;
            bool[] skip = new bool[1];
            string requestedName = inputFileName;
            B(entryIndex, skip);
            // If the callback changed the name, the output name is rebuilt from the new value.
            if (!RHz.It(inputFileName, requestedName))
            {
                outputName = BuildOutputName();
            }
            bool skipped = skip[0];
            if (skipped)
            {
                SkipRemaining();
            }
            else
            {
                long timestamp = RBB.D(System.DateTime.Now.Ticks);
                // The append flag is true only for entries after the first when merging is on.
                // When L returns false, the rest of the entry is drained.
                if (!L(outputName, outputName, reader, timestamp, 0, entryIndex != 0 && mergeExtractedData))
                {
                    SkipRemaining();
                }
            }
            // sL fires only for an entry that was neither skipped nor stopped by l. entryIndex
            // advances in every case.
            if (!l && !skipped)
            {
                sL(entryIndex);
                this.kk(0);
            }
            entryIndex++;
        }
        catch (System.Exception ex)
        {
            try
            {
                if (reader != null)
                {
                    reader.tG();
                }
                reader = null;
            }
            catch
            {
            }
            T(ex);
        }
        finally
        {
            inputFileName = savedFileName;
            kon = 1;
            // Clearing readerOpened makes the next q() call reader.c() again on the held reader.
            readerOpened = false;
        }
    }

    private bool EndsWithSeparator(string path)
    {
        if (path.Length == 0)
        {
            return false;
        }
        // Both '/' and '\' count as separators on any platform.
        char last = path[path.Length - 1];
        if (last != '/')
        {
            return last == '\\';
        }
        return true;
    }

    private void PrepareTarget(bool targetResolved)
    {
        if (base.P.Equals(""))
        {
            return;
        }
        if (!targetResolved)
        {
            string[] names = new string[1] { base.P };
            this.Qm(names, 0, false);
            base.P = names[0];
        }
        string targetPath = new RBz(base.P).bb();
        string sourcePath = ((inputStream == null) ? new RBz(inputFileName).bb() : "");
        // Error 112 is raised when the resolved target path equals the input file's path. With a
        // stream input, the target is compared against an empty string.
        if (targetPath.Equals(sourcePath))
        {
            e(112, "File cannot be compressed to itself.");
        }
    }

    private void SkipRemaining()
    {
        if (reader == null)
        {
            return;
        }
        // Calls tm() until it returns -1 and discards every value it returns.
        while (reader.tm() != -1)
        {
        }
    }

    private void OpenReader()
    {
        if (reader == null)
        {
            try
            {
                // The stream Q is preferred, and base.I is also passed to it through reader.f. If
                // neither Q nor base.P is set, reader stays null.
                if (Q != null)
                {
                    reader = new Rli(Q, blockSize);
                    reader.f(base.I);
                }
                else if (base.P.Length > 0)
                {
                    _ = new RBz(base.P);
                    reader = new Rli(new RCH(base.P), blockSize);
                }
            }
            catch (System.IO.IOException ex)
            {
                // On IOException, a partly built reader is closed and the error is rethrown as
                // RBi.
                try
                {
                    if (reader != null)
                    {
                        reader.tG();
                    }
                }
                catch
                {
                }
                throw new RBi(ex);
            }
            // These resets happen only when a new reader is created.
            entryIndex = 0;
            readerOpened = false;
        }
    }

    private string BuildOutputName()
    {
        // Returns an empty string when both outputPath and inputFileName are empty. When only
        // inputFileName is set, it is used unchanged.
        if (outputPath.Length == 0 && inputFileName.Length == 0)
        {
            return "";
        }
        string text = "";
        if (outputPath.Length > 0)
        {
            Y(outputPath);
            text = outputPath;
        }
        string folder = sF(inputFileName);
        if (outputPath.Length == 0 && inputFileName.Length > 0)
        {
            text += inputFileName;
        }
        else
        {
            // The input name is used when sF finds no folder in it; otherwise the archive name
            // base.P is used. For example, if sV returns "data.BZ2" with entryIndex 2 and merging
            // off, the ".bz2" suffix is matched case-insensitively and cut, and the result is
            // outputPath followed by "2_data".
            bool useInputName = folder.Length == 0 && inputFileName.Length > 0;
            string fileName = sV(useInputName ? inputFileName : base.P);
            if (fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".bz2", System.StringComparison.Ordinal))
            {
                fileName = RHz.Nv(fileName, 0, fileName.Length - 4);
            }
            if (entryIndex > 0 && !useInputName && !mergeExtractedData)
            {
                text = text + entryIndex + "_";
            }
            text += fileName;
        }
        if (text.Length == 0)
        {
            // Used when outputPath is set but the derived file name is empty.
            text = "noname";
        }
        return text;
    }
}
