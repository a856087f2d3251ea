namespace Ixvazo
{
	using Exception = System.Exception;
	using IOException = System.IO.IOException;

	/// <summary>
	/// A decompressor for bzip2 data.
	/// </summary>
	internal sealed class BZip2InputStream : ByteStream2, ICounter
	{
		internal int emittedCount;
		internal int runCount;
		internal int previousSymbol;
		internal int currentSymbol;
		internal int blockIndex;
		internal int nextPosition;
		internal int randomCountdown;
		internal int randomIndex;
		internal int runCopied;
		private int lastIndex;				// index of the last char in the block
		private int originalPointer;		// Original index of line
		private int blockSize100k;			// Block size in multiples of 100,000.
		internal char runRepeatCount;
		/// <summary>Just how many bytes have we read, total?</summary>
		private long totalLength;
		private int symbolsInUse;
		private BlockCrc crc = new BlockCrc();
		private bool[] inUse = new bool[256];
		private char[] seqToUnseq = new char[256];
		private char[] unseqToSeq = new char[256];
		private char[] selectors = new char[Bzip2Constants.MaxSelectors];
		private char[] selectorMtf = new char[Bzip2Constants.MaxSelectors];
		private int[] symbolCounts = new int[256];
		private int[][] limit = new int[Bzip2Constants.NumGroups][];
		private int[][] baseTable = new int[Bzip2Constants.NumGroups][];
		private int[][] perm = new int[Bzip2Constants.NumGroups][];
		/// <summary>
		/// Positions of the symbols of the current block, in sorted order.
		/// </summary>
		private int[] positions;
		private char[] blockData;			// The decoded symbols of the current block.
		private ByteStream2 input;  // We decompress from this stream.
		private bool streamEnded;   // We've finished reading everything compressed.
		private bool blockRandomised = false;	// Is this a randomised block?
		private int currentOutput = -1;		// This is output data.
		private int bitBuffer = 0;			// Store up bits until we have a byte to read.
		private int[] minLens = new int[Bzip2Constants.NumGroups];
		private int state = 1;  // block reading state
		private const int StartBlockState = 1;
		private const int RandPartAState = 2;
		private const int RandPartBState = 3;
		private const int RandPartCState = 4;
		private const int NoRandPartAState = 5;
		private const int NoRandPartBState = 6;
		private const int NoRandPartCState = 7;
		private bool closeSource = true;  // close the input stream in Close()?
		private int bitsAvailable = 0;			// The number of un-read pending bits.
		private int storedBlockCrc;        // Reported end of block crc.
		private int storedCombinedCrc;     // Reported end of stream crc.
		private int computedBlockCrc;      // Computed end of block crc.
		private int computedCombinedCrc = 0;

		private static void ThrowChecksumError()
		{
			throw new PgpException(127, "The checksum is incorrect.");
		}
		
		private static void CompressedStreamEof()
		{
			ThrowChecksumError();
		}
		
		private void MakeMaps()
		{
			symbolsInUse = 0;
			for (int i = 0; i < 256; i++)
			{
				if (inUse[i])
				{
					seqToUnseq[symbolsInUse] = (char) i;
					unseqToSeq[i] = (char) symbolsInUse;
					symbolsInUse++;
				}
			}
		}
		
		/// <param name="source">Data to read Bzip2 data from
		/// </param>
		public BZip2InputStream(ByteStream2 source) : this(source, - 1L)
		{
		}
		/// <param name="source">Data to read Bzip2 data from
		/// </param>
		/// <param name="length">Source length in bytes
		/// </param>
		public BZip2InputStream(ByteStream2 source, long length)
		{
			for (int i = 0; i < Bzip2Constants.NumGroups; i++)
			{
				limit[i] = new int[Bzip2Constants.MaxAlphaSize];
			}
			for (int i = 0; i < Bzip2Constants.NumGroups; i++)
			{
				baseTable[i] = new int[Bzip2Constants.MaxAlphaSize];
			}
			for (int i = 0; i < Bzip2Constants.NumGroups; i++)
			{
				perm[i] = new int[Bzip2Constants.MaxAlphaSize];
			}
			SetInput(source);
			if (length == - 1L)
			{
				try
				{
					totalLength = source.Available();
				}
				catch (IOException)
				{
					totalLength = 0L;
				}
			}
			else
			{
				totalLength = length;
			}
		}
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				int value = ReadByte();
				if (value == - 1)
				{
					return i;
				}
				buffer[i + offset] = (byte) value;
			}
			return count;
		}
		
		public override int ReadByte()
		{
			if (streamEnded)
			{
				return - 1;
			}
			int result = currentOutput;
			switch (state)
			{
				
				case 3:  this.SetupRandPartB();
					break;
				
				case 4:  this.SetupRandPartC();
					break;
				
				case 6:  this.SetupNoRandPartB();
					break;
				
				case 7:  SetupNoRandPartC();
					break;
				
				case 1: 
				case 2: 
					break;
				}
			return result;
		}
		
		public override void Close()
		{
			try
			{
				if (input != null && closeSource)
				{
					input.Close();
					input = null;
				}
			}
			catch (IOException)
			{
			}
		}

		
		/// <exception cref="IOException">
		/// Either something went wrong reading, or there wasn't
		/// enough bits in the stream for the decompress to function (so premature
		/// eof).
		/// </exception>
		public void ReadStreamHeader()
		{
			blockData = null;
			positions = null;
			streamEnded = false;
			this.bitsAvailable = 0;
			bitBuffer = 0;
			
			char first = this.ReadUChar();
			char second = this.ReadUChar();
			char third = this.ReadUChar();
			if (first != 'B' || second != 'Z' || third != 'h')
			{
				throw new PgpException(104, "The BZIP2 header is invalid.");
			}
		}
		
		/// <returns>The number of bytes left in the bzip2 file.
		/// </returns>
		public override int Available()
		{
			if (input != null)
			{
				return input.Available();
			}
			return 0;
		}
		
		/// <returns>Actual length in the file, if available.</returns>
		public long GetTotalLength()
		{
			return totalLength;
		}
		
		/// <summary>Returns true if there are more bytes to read; does not actually
		/// read them if they haven't been read yet.
		/// </summary>
		public bool HasMoreData()
		{
			try
			{
				return this.Available() > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void StartWithHeader()
		{
			BeginStream(true);
		}
		
		/// <summary>Starts reading the stream, optionally reading the Bzip2 header
		/// first.
		/// </summary>
		/// <param name="readHeader">Whether to read the header info
		/// </param>
		/// <exception cref="IOException">Either something bad happened reading the stream
		/// or there was an error with Bzip2 format.
		/// </exception>
		public void BeginStream(bool readHeader)
		{
			// reset state
			blockData = null;
			positions = null;
			streamEnded = false;
			bitsAvailable = 0;
			bitBuffer = 0;
			if (readHeader)
			{
				ReadStreamHeader();
			}
			ReadBlockSize();
			this.InitBlock();
			this.SetupBlock();
		}
		
		/// <summary>Returns the number of bytes from the input so far.
		/// </summary>
		public long NextCount()
		{
			try
			{
				return totalLength - this.Available();
			}
			catch (IOException)
			{
				return totalLength;
			}
		}
		
		internal void SetCloseSource(bool value)
		{
			closeSource = value;
		}

		
		/// <exception cref="IOException">Something bad happened reading the stream.</exception>
		private void ReadBlockSize()
		{
			char blockSizeChar = this.ReadUChar();
			if (blockSizeChar < '1' || blockSizeChar > '9')
			{
				this.FinishedWithStream();
				streamEnded = true;
				return;
			}
			else
			{
				this.SetBlockSize(blockSizeChar - '0');
			}
			computedCombinedCrc = 0;
		}
		
		/// <exception cref="IOException">
		/// Something bad happened reading the stream,
		/// most likely that the end of the stream came early.
		/// </exception>
		private void InitBlock()
		{
			char magic1 = this.ReadUChar();
			char magic2 = this.ReadUChar();
			char magic3 = this.ReadUChar();
			char magic4 = this.ReadUChar();
			char magic5 = this.ReadUChar();
			char magic6 = this.ReadUChar();
			if (magic1 == 0x17 && magic2 == 'r' && magic3 == 'E' && magic4 == '8' && magic5 == 'P' && magic6 == 0x90)
			{
				this.Complete();
				return ;
			}
			if (magic1 != '1' || magic2 != 'A' || magic3 != 'Y' || magic4 != '&' || magic5 != 'S' || magic6 != 'Y')
			{
				BadBlockHeader();
				streamEnded = true;
				return ;
			}
			storedBlockCrc = this.ReadCrc();
			if (this.ReadBits(1) == 1)
			{
				blockRandomised = true;
			}
			else
			{
				blockRandomised = false;
			}
			try
			{
				this.GetAndMoveToFrontDecode();
			}
			catch (IOException)
			{
				CompressedStreamEof();
			}
			crc.Reset();
			state = 1;
		}
		
		private void EndBlock()
		{
			computedBlockCrc = crc.GetFinalCrc();
			if (storedBlockCrc != computedBlockCrc)
			{
				CrcError();
			}
			computedCombinedCrc = (computedCombinedCrc << 1) | ((int) (((uint) computedCombinedCrc) >> 31));
			computedCombinedCrc ^= computedBlockCrc;
		}
		
		/// <summary>Checks the stream checksum at the end of the stream.</summary>
		private void Complete()
		{
			this.storedCombinedCrc = this.ReadCrc();
			if (this.storedCombinedCrc != computedCombinedCrc)
			{
				CrcError();
			}
			this.FinishedWithStream();
			streamEnded = true;
		}
		
		private static void BlockOverrun()
		{
			ThrowChecksumError();
		}
		
		private static void BadBlockHeader()
		{
			ThrowChecksumError();
		}
		
		private static void CrcError()
		{
			ThrowChecksumError();
		}
		
		private void FinishedWithStream()
		{
		}
		
		private void SetInput(ByteStream2 source)
		{
			input = source;
			this.bitsAvailable = 0;
			bitBuffer = 0;
		}
		
		/// <param name="count">
		/// Number of bits of interest from the stream.
		/// 1 to 24 are sensible options
		/// </param>
		/// <exception cref="IOException">Something bad happened reading the stream.</exception>
		/// <returns>An integer formed from the interesting bits, starting with the MSB
		/// </returns>
		private int ReadBits(int count)
		{
			while (this.bitsAvailable < count)
			{
				int value;
				int nextByte = 0;
				try
				{
					nextByte = input.ReadByte();
				}
				catch (IOException)
				{
					CompressedStreamEof();
				}
				
				if (nextByte == - 1)
				{
					CompressedStreamEof();
				}
				
				// store up our byte.
				value = nextByte;
				// shift left by 8 the current value, then or to pick up the latest byte
				// that we read in.
				bitBuffer = (bitBuffer << 8) | (value & 255);
				// we have just stored up 8 bits
				this.bitsAvailable += 8;
			}
			
			int result = (((int) (((uint) bitBuffer) >> (this.bitsAvailable - count))) & ((1 << count) - 1));
			this.bitsAvailable -= count;
			return result;
		}
		
		/// <exception cref="IOException">Something bad happened reading the stream.</exception>
		/// <returns>The next 8 bits from the input stream.</returns>
		private char ReadUChar()
		{
			return (char) this.ReadBits(8);
		}
		
		/// <exception cref="IOException">Something bad happened reading the stream.</exception>
		/// <returns>The next 32 bits from the input stream.</returns>
		private int ReadInt32()
		{
			return ((((0 << 8 | this.ReadBits(8)) << 8 | this.ReadBits(8)) << 8 | this.ReadBits(8)) << 8 | this.ReadBits(8));
		}
		
		/// <exception cref="IOException">Something bad happened reading the stream.</exception>
		/// <returns>The requested number of bits from the input stream.</returns>
		private int GetBits(int count)
		{
			return this.ReadBits(count);
		}
		
		/// <exception cref="IOException">Something bad happened reading the stream.</exception>
		/// <returns>The next 32 bits from the input stream.</returns>
		private int ReadCrc()
		{
			return this.ReadInt32();
		}
		
		private void CreateDecodeTables(int[] limitTable, int[] baseValues, int[] permTable, char[] lengths, int minLength, int maxLength, int alphaSize)
		{
			int pp = 0;
			int i;
			i = minLength;
			for (;i <= maxLength; i++)
			{
				for (int j = 0; j < alphaSize; j++)
				{
					if (lengths[j] == i)
					{
						permTable[pp] = j;
						pp++;
					}
				}
			}
			i = 0;
			for (;i < Bzip2Constants.MaxCodeLength; i++)
			{
				baseValues[i] = 0;
			}
			i = 0;
			for (;i < alphaSize; i++)
			{
				baseValues[lengths[i] + 1]++;
			}
			i = 1;
			for (;i < Bzip2Constants.MaxCodeLength; i++)
			{
				baseValues[i] += baseValues[i - 1];
			}
			i = 0;
			for (;i < Bzip2Constants.MaxCodeLength; i++)
			{
				limitTable[i] = 0;
			}
			int vec = 0;
			i = minLength;
			for (;i <= maxLength; i++)
			{
				vec += baseValues[i + 1] - baseValues[i];

				limitTable[i] = vec - 1;
				vec <<= 1;
			}
			i = minLength + 1;
			for (;i <= maxLength; i++)
			{
				baseValues[i] = ((limitTable[i - 1] + 1) << 1) - baseValues[i];
			}
		}
		
		private void ReceiveDecodingTables()
		{
			char[][] lengths = new char[Bzip2Constants.NumGroups][];
			int i, j, group, groupCount, selectorCount, alphaSize, minLength, maxLength;
			bool[] inUse16;
			int k;
			for (k = 0; k < Bzip2Constants.NumGroups; k++)
			{
				lengths[k] = new char[Bzip2Constants.MaxAlphaSize];
			}
			
			inUse16 = new bool[16];
			for (i = 0; i < 16; i++)
			{
				if (this.ReadBits(1) == 1)
				{
					inUse16[i] = true;
				}
				else
				{
					inUse16[i] = false;
				}
			}
			
			for (i = 0; i < 256; i++)
			{
				inUse[i] = false;
			}
			for (i = 0; i < 16; i++)
			{
				if (inUse16[i])
				{
					for (j = 0; j < 16; j++)
					{
						if (this.ReadBits(1) == 1)
						{
							inUse[i * 16 + j] = true;
						}
					}
				}
			}
			
			this.MakeMaps();
			alphaSize = symbolsInUse + 2;
			groupCount = this.ReadBits(3);
			selectorCount = this.ReadBits(15);
			
			for (i = 0; i < selectorCount; i++)
			{
				j = 0;
				while (this.ReadBits(1) == 1)
				{
					j++;
				}
				selectorMtf[i] = (char) j;
			}
			
			char[] position = new char[Bzip2Constants.NumGroups];

			char value;

			char index;
			
			for (index = (char) 0; index < groupCount; index++)
			{
				position[index] = index;
			}
			
			for (i = 0; i < selectorCount; i++)
			{
				index = selectorMtf[i];
				value = position[index];
				for (; index > (char) 0; index--)
				{
					position[index] = position[index - 1];
				}
				position[0] = value;
				selectors[i] = value;
			}
			
			for (group = 0; group < groupCount; group++)
			{
				int currentLength = this.ReadBits(5);
				i = 0;
				while (i < alphaSize)
				{
					while (this.ReadBits(1) == 1)
					{
						if (this.ReadBits(1) == 0)
						{
							currentLength++;
						}
						else
						{
							currentLength--;
						}
					}
					lengths[group][i] = (char) currentLength;
					i++;
				}
			}
			
			for (group = 0; group < groupCount; group++)
			{
				minLength = 32;
				maxLength = 0;
				for (i = 0; i < alphaSize; i++)
				{
					if (lengths[group][i] > maxLength)
						maxLength = lengths[group][i];
					if (lengths[group][i] < minLength)
						minLength = lengths[group][i];
				}
				CreateDecodeTables(limit[group], baseTable[group], perm[group], lengths[group], minLength, maxLength, alphaSize);
				minLens[group] = minLength;
			}
		}
		
		/// <summary>
		/// Decodes the Huffman and move-to-front coded symbols of one block.
		/// </summary>
		private void GetAndMoveToFrontDecode()
		{
			int[] mtf = new int[256];
			int i, shiftCount, nextSymbol;
			int limitLast = Bzip2Constants.BaseBlockSize * blockSize100k;
			originalPointer = GetBits(24);
			
			this.ReceiveDecodingTables();
			
			int endOfBlock = symbolsInUse + 1;
			
			int groupIndex = - 1;
			
			int groupPosition = 0;
			
			for (i = 0; i <= 255; i++)
			{
				symbolCounts[i] = 0;
				mtf[i] = i;
			}
			lastIndex = - 1;
			if (groupPosition == 0)
			{
				groupIndex++;
				groupPosition = Bzip2Constants.GroupSize;
			}
			
			groupPosition--;
			int table = selectors[groupIndex];

			int length = minLens[table];
			int code = this.ReadBits(length);
			
			while (code > limit[table][length])
			{
				length++;
				int bit;
				while (bitsAvailable < 1)
				{
					// We need to know that 1 more bit is available to read in.
					int value;
					int nextByte = 0;
					try
					{
						nextByte = input.ReadByte();
					}
					catch (IOException)
					{
						CompressedStreamEof();
					}
					if (nextByte == - 1)
					{
						CompressedStreamEof();
					}
					value = nextByte;
					bitBuffer = (bitBuffer << 8) | (value & 255);
					bitsAvailable += 8;
				}
				
				bit = (((int) (((uint) bitBuffer) >> (this.bitsAvailable - 1))) & 1);
				bitsAvailable--;
				code = (code << 1) | bit;
			}
			
			nextSymbol = perm[table][code - baseTable[table][length]];

			while (true)
			{
				if (nextSymbol == endOfBlock)
				{
					break;
				}
				
				if (nextSymbol == Bzip2Constants.RunA || nextSymbol == Bzip2Constants.RunB)
				{
					char symbol;
					int runLength = - 1;
					int weight = 1;
					
					do
					{
						if (nextSymbol == Bzip2Constants.RunA)
						{
							runLength += weight;
						}
						else if (nextSymbol == Bzip2Constants.RunB)
						{
							runLength = runLength + (2 * weight);
						}
						weight <<= 1;
						if (groupPosition == 0)
						{
							groupIndex++;
							groupPosition = Bzip2Constants.GroupSize;
						}
						groupPosition--;
						int runTable = selectors[groupIndex];

						int runCodeLength = minLens[runTable];
						int runCode = this.ReadBits(runCodeLength);
						while (runCode > limit[runTable][runCodeLength])
						{
							runCodeLength++;
							int runBit;
							while (bitsAvailable < 1)
							{
								int nextByte = input.ReadByte();
								if (nextByte == - 1)
								{
									CompressedStreamEof();
								}
								bitBuffer = (bitBuffer << 8) | (nextByte & 255);
								bitsAvailable += 8;
							}
							runBit = (((int) (((uint) bitBuffer) >> (this.bitsAvailable - 1))) & 1);
							bitsAvailable--;
							runCode = (runCode << 1) | runBit;
						}
						nextSymbol = perm[runTable][runCode - baseTable[runTable][runCodeLength]];
					}
					while (nextSymbol == Bzip2Constants.RunA || nextSymbol == Bzip2Constants.RunB);
					runLength++;
					symbol = seqToUnseq[mtf[0]];
					symbolCounts[symbol] += runLength;
					System.Array.Fill(blockData, symbol, lastIndex + 1, runLength);
					lastIndex += runLength;
					runLength = 0;
					if (lastIndex >= limitLast)
					{
						BlockOverrun();
					}
				}
				else
				{
					lastIndex++;
					if (lastIndex >= limitLast)
					{
						BlockOverrun();
					}
					
					int mtfValue = mtf[nextSymbol - 1];
					
					symbolCounts[seqToUnseq[mtfValue]]++;
					
					blockData[lastIndex] = seqToUnseq[mtfValue];
					
					shiftCount = nextSymbol - 1;
					// move the value to the front of the list.
					SystemUtils.CopyElements(mtf, 0, mtf, 1, shiftCount);
					mtf[0] = mtfValue;
					
					// read next compressed symbol
					if (groupPosition == 0)
					{
						groupIndex++;
						groupPosition = Bzip2Constants.GroupSize;
					}
					groupPosition--;
					int symbolTable = selectors[groupIndex];
					
					int symbolCodeLength = minLens[symbolTable];
					int symbolCode = this.ReadBits(symbolCodeLength);
					while (symbolCode > limit[symbolTable][symbolCodeLength])
					{
						symbolCodeLength++;
						int symbolBit;
						while (bitsAvailable < 1)
						{
							int nextByte = input.ReadByte();
							if (nextByte == - 1)
							{
								CompressedStreamEof();
							}
							bitBuffer = (bitBuffer << 8) | (nextByte & 255);
							bitsAvailable += 8;
						}
						symbolBit = (((int) (((uint) bitBuffer) >> (this.bitsAvailable - 1))) & 1);
						bitsAvailable--;
						symbolCode = (symbolCode << 1) | symbolBit;
					}
					nextSymbol = perm[symbolTable][symbolCode - baseTable[symbolTable][symbolCodeLength]];
				}
			}
		}
		
		private void SetupBlock()
		{
			int[] cumulative = new int[257];
			cumulative[0] = 0;
			blockIndex = 1;
			while (blockIndex <= 256)
			{
				cumulative[blockIndex] = symbolCounts[blockIndex - 1];
				blockIndex++;
			}
			blockIndex = 1;
			while (blockIndex <= 256)
			{
				cumulative[blockIndex] += cumulative[blockIndex - 1];
				blockIndex++;
			}
			blockIndex = 0;
			while (blockIndex <= lastIndex)
			{
				char symbol = blockData[blockIndex];
				positions[cumulative[symbol]] = blockIndex;
				cumulative[symbol]++;
				blockIndex++;
			}
			cumulative = null;
			nextPosition = positions[originalPointer];
			runCount = 0;
			emittedCount = 0;
			currentSymbol = 256;
			
			if (blockRandomised)
			{
				randomCountdown = 0;
				randomIndex = 0;
				this.SetupRandPartA();
			}
			else
			{
				SetupNoRandPartA();
			}
		}
		
		private void SetupRandPartA()
		{
			if (emittedCount <= lastIndex)
			{
				previousSymbol = currentSymbol;
				currentSymbol = blockData[nextPosition];
				nextPosition = positions[nextPosition];
				
				if (randomCountdown == 0)
				{
					randomCountdown = Bzip2Constants.RandomNumbers[randomIndex];
					randomIndex++;
					if (randomIndex == 512)
					{
						randomIndex = 0;
					}
				}
				randomCountdown--;
				// the next character to output.
				currentSymbol ^= (randomCountdown == 1 ? 1 : 0);
				emittedCount++;
				currentOutput = currentSymbol;
				state = 3;
				crc.Update(currentSymbol);
			}
			else
			{
				EndBlock();
				InitBlock();
				SetupBlock();
			}
		}
		
		private void SetupNoRandPartA()
		{
			if (emittedCount <= lastIndex)
			{
				previousSymbol = currentSymbol;
				currentSymbol = blockData[nextPosition];
				nextPosition = positions[nextPosition];
				emittedCount += 1;
				currentOutput = currentSymbol;
				state = 6;
				crc.Update(currentSymbol);
				return ;
			}
			else
			{
				EndBlock();
				InitBlock();
				SetupBlock();
				return ;
			}
		}
		
		private void SetupRandPartB()
		{
			if (currentSymbol != previousSymbol)
			{
				state = 2;
				runCount = 1;
				this.SetupRandPartA();
			}
			else
			{
				runCount++;
				if (runCount >= 4)
				{
					runRepeatCount = blockData[nextPosition];
					nextPosition = positions[nextPosition];
					
					if (randomCountdown == 0)
					{
						randomCountdown = Bzip2Constants.RandomNumbers[randomIndex];
						randomIndex++;
						if (randomIndex == 512)
						{
							randomIndex = 0;
						}
					}
					randomCountdown--;
					runRepeatCount ^= (char) ((randomCountdown == 1 ? 1 : 0));
					
					runCopied = 0;
					// setup count symbol entry
					state = 4;
					this.SetupRandPartC();
				}
				else
				{
					state = 2;
					this.SetupRandPartA();
				}
			}
		}
		
		private void SetupRandPartC()
		{
			if (runCopied < runRepeatCount)
			{
				currentOutput = currentSymbol;
				crc.Update(currentSymbol);
				runCopied++;
			}
			else
			{
				// exit back to state 2.
				state = 2;
				emittedCount++;
				runCount = 0;
				this.SetupRandPartA();
			}
		}
		
		private void SetupNoRandPartB()
		{
			if (currentSymbol != previousSymbol)
			{
				state = 5;
				runCount = 1;
				SetupNoRandPartA();
			}
			else
			{
				runCount++;
				if (runCount >= 4)
				{
					runRepeatCount = blockData[nextPosition];
					nextPosition = positions[nextPosition];
					state = 7;
					runCopied = 0;
					SetupNoRandPartC();
				}
				else
				{
					state = 5;
					SetupNoRandPartA();
				}
			}
		}

		private void SetupNoRandPartC()
		{
			if (runCopied < runRepeatCount)
			{
				currentOutput = currentSymbol;
				crc.Update(currentSymbol);
				runCopied++;
			}
			else
			{
				state = 5;
				emittedCount++;
				runCount = 0;
				SetupNoRandPartA();
			}
		}
		
		/// <param name="size">
		/// 1-9; block sizes are multiples of 100,000.
		/// </param>
		private void SetBlockSize(int size)
		{
			blockSize100k = size;
			if (size == 0)
			{
				return ;
			}
			int length = Bzip2Constants.BaseBlockSize * size;
			blockData = new char[length];
			positions = new int[length];
		}
	}
}
