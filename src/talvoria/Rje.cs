namespace talvoria
{

    /// <summary>
    /// Thin front end over an archive writer that adds entries and writes the header.
    /// </summary>
    internal sealed class Rje
    {
        public Rje(RBQ file, RjC handler, string path)
        {
            callback = handler;
            writer = new RjO(file, handler, path);
            return;
        }

        public Rje(RCD stream, RjC handler, string path)
        {
            callback = handler;
            writer = new RjO(stream, handler, path);
            return;
        }

        public Rje(RjC handler, string path)
        {
            callback = handler;
            writer = new RjO(handler, path);
            return;
        }

        public RYQ U(RjC handler, bool isDirectory, int index, string name, int attributes, RCD stream,
            long size, long time)
        {
            return (T(writer, this.prefix, handler, isDirectory, index, name, attributes, stream, size, time));
        }

        public static RYQ T(RjO target, string prefix, RjC handler, bool isDirectory, int index, string name,
            int attributes, RCD stream, long size, long time)
        {
            RYQ entry = new RYQ();
            entry.kwr = index;
            if (isDirectory)
            {
                // Directory names have one trailing separator removed before they are stored.
                if (name.EndsWith("\\", System.StringComparison.Ordinal) ||
                    name.EndsWith("/", System.StringComparison.Ordinal))
                {
                    name = RHz.Nv(name, 0, name.Length - 1);
                }
            }
            entry.E = name;
            entry.kwp = attributes;
            entry.kwo = true;
            if (size >= 0)
            {
                entry.u = size;
            }
            else if (stream != null)
            {
                entry.u = stream.tS();
            }
            else
            {
                entry.u = 0;
            }
            entry.kws = (time == 0 ? 0 : RBB.D(time));
            entry.U = stream;
            // A negative size from the stream is turned into long.MaxValue so the entry is still
            // treated as having data.
            if (entry.u < 0 && entry.U != null)
            {
                entry.u = long.MaxValue;
            }
            entry.Q = isDirectory;
            target.p(entry);
            return (entry);
        }

        public void f()
        {
            writer.L();
            return;
        }

        public void c()
        {
            // Index -1 picks the job-wide password for the header.
            writer.p(callback.ki(), callback.kb(), callback.iS(-1));
            return;
        }

        public void o()
        {
            // Clears the collected entry lists and writes a fresh signature with an empty start
            // header.
            writer.e();
            writer.D();
            return;
        }

        private RjC callback;
        private RjO writer;
        private string prefix = "";
    }
}
