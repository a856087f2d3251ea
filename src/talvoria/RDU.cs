namespace talvoria
{
	internal sealed class RDU
	{
		
		internal int c = 0;
		internal int j = 0;
		internal byte[] B = new byte[65536];

		public RDU(){}
		
		
		public void M()
		{
			int consumed = c/8;
			j -= consumed;
			RBH.Y(B, consumed, B, 0, j);
			c %= 8;
		}
		
		
        public bool Y(int bits)
        {
			int aligned = j - (j % bits), limit = aligned << 3;
			return c >= limit;
        }

		public int a(RCD input)
		{
			M();
			int bytes = input.EF(B, j, B.Length-j-1);
			if (bytes <= 0)
				return bytes;
			j += bytes;
			return bytes;
		}
		
		
		public int g()
		{
			return (j-c/8)*8-c%8;
		}
		
        
        public int I(int p)
		{
			int offset = c/8;
			int value = (int)(
				(int)(
					(B[offset] & 0xff) |
					((B[offset + 1] & 0xff) << 8) |
					((B[offset + 2] & 0xff) << 16))
				>> (c % 8) & 0xffffffff >> (-p));
			c += p;
			return value;	
		}
        
        
        /// <summary>
        /// Rounds c up to a multiple of p bytes; for p 9, c moves from 100 to 144.
        /// </summary>
        public void T(int p)
		{
			int groupBits = p << 3;
			c = ((c - 1 + groupBits) / groupBits) * groupBits;
		}
	}
}
