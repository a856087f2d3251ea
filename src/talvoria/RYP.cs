/*
 * Runs a block filter, chosen by coder id, over input 0 and writes the result to output 0.
 * CreateFilter picks RYO for the id RYV.f names BCJ and RYe for the one named Delta, handing the
 * stored properties to the filter when decoding. Process keeps a 128 KiB work buffer: it tops it
 * up from the input, lets the filter convert a prefix, writes that prefix, and slides the
 * unconverted tail to the front for the next round.
 */
namespace talvoria
{
    
    
    internal sealed class RYP : RYs
    {
        
        private const int BufferSize = 131072;
        
        private byte[] buffer;
        
        private bool limited;
        
        private long limit;
        
        private long processed;
        
        private RYA filter;
        
        private bool encode;
        
        /// <summary>
        /// Starts empty and is replaced through ii, which RYs.s calls with the info's stored
        /// properties.
        /// </summary>
        private byte[] properties = new byte[0];
        
        /// <summary>
        /// Builds the coder info from the id alone, so its name comes from RYV.f.
        /// </summary>
        public RYP(bool encode, long id) : 
                this(encode, Rjz.f(id))
        {
        }
        
        public RYP(bool encode, Rjz info) : 
                base(info)
        {
            buffer = new byte[RYP.BufferSize];
            this.encode = encode;
        }
        
        private void Reset()
        {
            this.processed = 0;
            limited = false;
            // Runs at the start of every Process call, so the filter and the written count start
            // fresh each time.
            filter.PA();
        }
        
        private void CreateFilter()
        {
            long id = this.D().U;
            if ((id == 50528515))
            {
                filter = new RYO();
            }
            else
            {
                if ((id == 3))
                {
                    filter = new RYe();
                }
            }
            if (((this.encode == false) 
                        && (filter != null)))
            {
                filter.iH(properties);
            }
        }
        
        /// <summary>
        /// Passes 0, so the output is not capped and the loop ends only through its return
        /// statements.
        /// </summary>
        public override void kH()
        {
            this.CreateFilter();
            Process(0);
        }
        
        /// <summary>
        /// With a limit, the count is clipped to what is still allowed: limit 1000, processed 900
        /// and count 200 write only 100 bytes.
        /// </summary>
        private void WriteOutput(RYz output, int count)
        {
            if (limited)
            {
                long remaining = (limit - this.processed);
                if ((count > remaining))
                {
                    count = ((int)(remaining));
                }
            }
            WriteBytes(output, buffer, 0, count);
            this.processed += count;
        }
        
        private void WriteBytes(RYz output, byte[] data, int offset, int count)
        {
            output.Write(data, offset, count);
        }
        
        private void Process(long size)
        {
            Reset();
            int bufferPosition = 0;
            limited = (size != 0);
            if (limited)
            {
                limit = size;
            }
            while ((!limited 
                        || (this.processed < limit)))
            {
                // Bytes already at 0 to bufferPosition are the tail left from the last round; new
                // input fills the space behind them.
                int free = (RYP.BufferSize - bufferPosition);
                int read = u.U(0).Read(buffer, bufferPosition, free);
                if ((read < 0))
                {
                    read = 0;
                }
                int end = (bufferPosition + read);
                // Qx returns how far the buffer was converted.
                bufferPosition = filter.Qx(buffer, end, encode);
                // A position past the data end is handled by zero-filling the gap up to it and
                // running Qx again over the padded length.
                if ((bufferPosition > end))
                {
                    {
                        for (; (end < bufferPosition); end++)
                        {
                            buffer[end] = 0;
                        }
                    }
                    bufferPosition = filter.Qx(buffer, end, encode);
                }
                RYz output = c.s(0);
                // A zero position means the filter converted nothing: with an empty buffer the run
                // ends, otherwise the remaining bytes are written as they are and the run ends.
                if ((bufferPosition == 0))
                {
                    if ((end == 0))
                    {
                        return;
                    }
                    WriteOutput(output, end);
                    return;
                }
                WriteOutput(output, bufferPosition);
                // Example: end 100 and bufferPosition 96 write 96 bytes and move the last 4 to
                // indices 0 to 3, so the next read fills from index 4.
                int target = 0;
                while ((bufferPosition < end))
                {
                    buffer[target++] = buffer[bufferPosition++];
                }
                bufferPosition = target;
            }
        }
        
        /// <summary>
        /// Once a filter exists, its own properties take precedence over the stored ones.
        /// </summary>
        public override byte[] kj()
        {
            if ((filter != null))
            {
                return filter.PN();
            }
            return properties;
        }
        
        public override void ii(byte[] value)
        {
            properties = value;
        }
    }
}
