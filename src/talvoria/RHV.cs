using System.IO;

namespace talvoria
{
	/// <summary>
	/// RHV reads a bounded section of a random access source as a stream.
	/// <p/>
	/// This implementation is not synchronized, and only one instance is allowed to access one stream.
	/// Multiple instances can share a random access source if necessary.
	/// </summary>
	sealed internal class RHV : RCD
	{
        internal RQA u;
        internal long T;
        internal long J;

        /// <param name="mRandomAccessFile"> - class that can give bytes at a specified location </param>
        /// <param name="startPos"> - location to start at, relative to mRandomAccessFile start </param>
        /// <param name="length"> - length of the section </param>
        public RHV(RQA mRandomAccessFile, long startPos, long length)
        {
            u = mRandomAccessFile;
            T = startPos;
            J = startPos + length;
        }
        public RHV(RBQ mIRandomAccessFile, long startPos, long length)
        {
            u = new RQA(mIRandomAccessFile);
            T = startPos;
            J = startPos + length;
        }


        public override int tS()
        {
            // T advances as bytes are read, so this is the number of bytes left, not the full
            // length.
            return (int)(J - T);
        }

        public override int tm()
        {
            if (T == J)
            {
                return -1; // EOF
            }
            u.q(T++);
            return u.h() & 0xFF; // get as unsigned
        }

        public override int EF(byte[] buffer, int st, int nD) // throws IOException
        {
            if (nD > (J - T))
            { //test if past end of chunk
                nD = (int)(J - T); //If so, then read just to end of chunk
                if (nD == 0)
                {
                    return -1;
                }
            }
            u.q(T);

            int count = u.a(buffer, st, nD); // throws IOException
            if (count > 0)
            {
                // Advances by the number of bytes actually read.
                T += count;
            }
            return count;
        }

        public override long dP(long count)
        {
            if (count < 0)
            {
                return 0;
            }
            if (count > (J - T))
            {
                count = J - T; // skip to end of chunk, bytes requested is too high
            }
            T += count;
            return count;
        }
	}

}
