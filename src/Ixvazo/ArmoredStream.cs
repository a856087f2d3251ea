using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// ASCII Armor.
	/// <para>Low level routines for ASCII Armor wrappers.
	/// This class implements ASCII Armor as defined by RFC-2440. The architecture
	/// is stream based, and handles large amounts of data in a streaming manner.
	/// </para>
	/// </summary>
	internal sealed class ArmoredStream : AtomBase, IReadCounter, IChunkWriter
	{
		/// <summary>
		/// private message </summary>
		public const int Message = 0;

		/// <summary>
		/// public keys </summary>
		public const int PublicKey = 1;

		/// <summary>
		/// private keys </summary>
		public const int PrivateKey = 2;

		/// <summary>
		/// multi-part message, part X </summary>
		public const int PartMessage = 3;

		/// <summary>
		/// multi-part message, last part </summary>
		public const int PartMessageLast = 4;

		/// <summary>
		/// signature </summary>
		public const int Signature = 5;

		/// <summary>
		/// clear signed message </summary>
		public const int SignedMessage = 6;

		/// <summary>
		/// first value that is not an ASCII Armor block type </summary>
		public const int KindReserved = 7;

		/// <summary>
		/// raw (no ASCII Armor) </summary>
		public const int PassThrough = 99;

		/// <summary>
		/// Header delimiter; dash </summary>
		private const string DashPrefix = "-";

		/// <summary>
		/// Block delimiter; five dashes </summary>
		private const string FiveDashes = "-----";

		/// <summary>
		/// Block header delimiter; prefix </summary>
		private const string BeginPrefix = "-----BEGIN ";

		/// <summary>
		/// Block footer delimiter; prefix </summary>
		private const string EndPrefix = "-----END ";

		/// <summary>
		/// Key-Value header field separator </summary>
		private const string HeaderSeparator = ": ";

		/// <summary>
		/// Checksum delimiter; equals </summary>
		private const string ChecksumPrefix = "=";

		/// <summary>
		/// Line escape prefix; dash-space </summary>
		private const string EscapePrefix = "- ";

		/// <summary>
		/// Armor header line; lists the hash algorithms of a clear signed message </summary>
		private const string HashHeader = "Hash";

		/// <summary>
		/// Decoder state; read ASCII Armor block header </summary>
		private const int StateVersion = 0;

		/// <summary>
		/// Decoder state; read ASCII Armor Headers </summary>
		private const int StateHeaders = 1;

		/// <summary>
		/// Decoder state; read clear signed text </summary>
		private const int StateCleartext = 2;

		/// <summary>
		/// Decoder state; read ASCII Armor Data </summary>
		private const int StateData = 3;

		/// <summary>
		/// Decoder state; read ASCII Armor Checksum </summary>
		private const int StateChecksum = 4;

		/// <summary>
		/// Decoder state; read ASCII Armor block Terminator </summary>
		private const int StateTerminator = 5;

		/// <summary>
		/// type of data contained in the ASCII Armor </summary>
		private int kind;

		/// <summary>
		/// decoder's or encoder's state </summary>
		private int state;

		/// <summary>
		/// when encoding, maximum output line length </summary>
		private int lineLength;

		/// <summary>
		/// when decoding, whether the next clear signed text line is the first one </summary>
		private bool firstCleartextLine;

		/// <summary>
		/// when encoding, whether header lines longer than the line length are wrapped </summary>
		private bool wrapHeaders;

		/// <summary>
		/// next read offset of the data cache </summary>
		private int dataReadPos;

		/// <summary>
		/// number of bytes held in the data cache </summary>
		private int dataLength;

		/// <summary>
		/// next read offset of the line cache </summary>
		private int lineBufferPos;

		/// <summary>
		/// number of bytes held in the line cache </summary>
		private int lineBufferLength;

		/// <summary>
		/// when encoding and decoding, the cumulative checksum </summary>
		private int crc;

		/// <summary>
		/// when decoding, the source of armored data </summary>
		private ByteStream2 source;

		/// <summary>
		/// when encoding, the target of encoded data </summary>
		private ByteStream2 target;

		/// <summary>
		/// when decoding, receives the number of bytes read </summary>
		private ITimestampSink progressListener;

		/// <summary>
		/// armor headers </summary>
		private ValueStack headerKeys = new ValueStack();

		/// <summary>
		/// armor header values </summary>
		private ValueStack headerValues = new ValueStack();

		/// <summary>
		/// ASCII Armor payload </summary>
		private TextBuffer payload = new TextBuffer();

		/// <summary>
		/// ASCII Armor Message Digest Algorithms </summary>
		private TextBuffer hashes = new TextBuffer();

		/// <summary>
		/// clear signed text </summary>
		private TextBuffer cleartext = new TextBuffer();

		/// <summary>
		/// a binary read/write cache to/from source/sink </summary>
		private byte[] dataBuffer = new byte[0x180000];

		/// <summary>
		/// a character read/write cache to/from source/sink </summary>
		private TextBuffer pending = new TextBuffer();

		/// <summary>
		/// a binary line cache to/from source/sink </summary>
		private byte[] lineBuffer = new byte[0x180000];

		/// <summary>
		/// Initializes a new instance of the ArmoredStream class
		/// </summary>
		public ArmoredStream()
		{
			this.Reset();
			string productInfo = PgpCryptoHelper.GetProductInfo();
			// The Version header is added only when product info is present.
			if (!StringHelper.IsEmpty(productInfo))
			{
				headerKeys.PushString("Version");
				headerValues.PushString(productInfo);
			}
			dataReadPos = 0;
			dataLength = 0;

			lineBufferPos = 0;
			lineBufferLength = 0;
			crc = 0;
			source = null;
			target = null;
			progressListener = null;
		}

		/// <returns> the number of armor headers </returns>
		public int HeaderCount()
		{
			return headerKeys.Count();
		}

		/// <summary>
		/// Sets the number of key-value pairs for ASCII Armor headers.
		/// </summary>
		/// <param name="count"> the desired number of key-value pairs </param>
		public void ResizeHeaders(int count)
		{
			headerKeys.RemoveItem(count);
			headerValues.RemoveItem(count);
		}

		/// <param name="index">
		///            The index of the ASCII Armor header to return. </param>
		/// <returns> the ASCII Armor header at a given index </returns>
		public string HeaderKey(int index)
		{
			return headerKeys.ItemAsText(index);
		}

		/// <summary>
		/// sets the header at a given index
		/// </summary>
		/// <param name="index">  the zero-based ordinal index </param>
		/// <param name="header">  the actual header (not including the colon) </param>
		public void SetHeaderKey(int index, string header)
		{
			headerKeys.InsertString(index, header);
		}

		/// <param name="index">
		///            The index of the ASCII Armor header whose value should be
		///            returned. </param>
		/// <returns> the value for the ASCII Armor header at a given index </returns>
		public string HeaderValue(int index)
		{
			return headerValues.ItemAsText(index);
		}

		/// <summary>
		/// sets the value at a given index </summary>
		/// <param name="index">  the zero-based ordinal index </param>
		/// <param name="value">  the actual value (not including the "colon-space") </param>
		public void SetHeaderValue(int index, string value)
		{
			headerValues.InsertString(index, value);
		}

		/// <returns> the datatype contained in the ASCII Armor </returns>
		public int GetKind()
		{
			return this.kind;
		}

		/// <summary>
		/// Sets the datatype contained in the ASCII Armor.
		/// </summary>
		/// <param name="type"> the datatype </param>
		public void SetKind(int type)
		{
			this.kind = type;
		}

		/// <returns> the line length when encoding </returns>
		public int GetLineLength()
		{
			return this.lineLength;
		}

		/// <summary>
		/// Sets the maximum number of characters for an output line.
		/// </summary>
		/// <param name="length">  the maximum line length </param>
		public void SetLineLength(int length)
		{
			this.lineLength = length;
		}

		/// <returns> whether header lines longer than the line length are wrapped </returns>
		public bool GetWrapHeaders()
		{
			return wrapHeaders;
		}

		/// <summary>
		/// sets whether header lines longer than the line length are wrapped </summary>
		public void SetWrapHeaders(bool wrap)
		{
			this.wrapHeaders = wrap;
		}

		/// <returns> the clear signed text </returns>
		public string GetCleartext()
		{
			return this.cleartext.GetText();
		}

		/// <summary>
		/// Sets the clear signed text
		/// </summary>
		/// <param name="contents">  the new value </param>
		public void SetCleartext(string contents)
		{
			this.cleartext.SetText(contents);
		}

		/// <returns> the message digest algorithms used in the message </returns>
		public string GetHashes()
		{
			return hashes.GetText();
		}

		/// <summary>
		/// Sets the message digest algorithms to sign the message
		/// </summary>
		/// <param name="values">  the new value </param>
		public void SetHashes(string values)
		{
			hashes.SetText(values);
		}

		/// <returns> the ASCII Armor payload </returns>
		public byte[] GetPayloadBytes()
		{
			return this.payload.GetBytes();
		}

		/// <returns> the length of the payload, in bytes </returns>
		public int GetPayloadLength()
		{
			return payload.GetLength();
		}

		/// <summary>
		/// Sets the payload.
		/// </summary>
		/// <param name="bytes">  the new payload </param>
		/// <param name="length">  the number of bytes </param>
		public void SetPayload(byte[] bytes, int length)
		{
			this.payload.Assign(bytes, length);
		}

		/// <returns> always zero </returns>
		public int GetMarkLimit()
		{
			return 0;
		}

		/// <summary>
		/// decodes ASCII Armor held in a buffer </summary>
		/// <param name="armored"> the source buffer </param>
		/// <param name="consume"> if true, an incomplete block is accepted and the
		///               decoded part is removed from the buffer </param>
		public void DecodeLines(TextBuffer armored, bool consume)
		{
			if (armored.GetLength() <= 0)
			{
				throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
			}
			this.Reset();
			TextBuffer sLine = new TextBuffer();
			TextBuffer mLine = new TextBuffer();
			int sBegin = 0, sEnd = 0;

			string s = armored.GetText();

			do
			{
				sBegin = sEnd;
				sEnd = s.IndexOf("\n", sBegin, System.StringComparison.Ordinal);
				// If no newline is left, the last line runs to the end of the buffer. The
				// following sEnd++ then pushes sEnd past N, which ends the loop.
				sEnd = sEnd < 0 ? armored.GetLength() : sEnd;
				sLine.SetText(StringHelper.Substring(s, sBegin, sEnd));
				PgpCryptoHelper.TrimLineEndings(sLine);
				mLine.Clear();
				FilterLine(sLine, mLine);
				switch (state)
				{
				case StateCleartext:
					// [clear signed text]
					cleartext.Append(mLine.GetBytes(), mLine.GetLength());
					break;
				case StateData:
					// [ascii armored data block]
					payload.Append(mLine.GetBytes(), mLine.GetLength());
					break;
				case StateChecksum:
				{
					// [ascii armored checksum]
					TextBuffer compareBuffer = new TextBuffer();
					// The base64 payload collected so far is decoded in place before its CRC is
					// compared with the checksum line.
					payload.DecodeBase64();
					ComputeChecksum(payload, compareBuffer);
					if (!compareBuffer.Equal(mLine.GetText()))
					{
						throw new PgpException(103, PgpCryptoHelper.GetErrorDescription(103));
					}
					break;
				}
				}
				sEnd++;
			} while (sEnd <= armored.GetLength() && state != StateTerminator);

			if (state != StateTerminator)
			{
				// An incomplete block is tolerated only in consume mode, and only if no BEGIN line
				// was seen (state still StateVersion).
				if (!consume || state != ArmoredStream.StateVersion)
				{
					throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
				}
			}
			if (consume)
			{
				// Removes the decoded block and its END line (up to sEnd) so the next call can
				// start at the following block.
				armored.RemoveStart(sEnd);
			}
		}

		/// <summary>
		/// encodes the payload as an ASCII Armor block </summary>
		/// <param name="output"> the buffer that receives the encoded block </param>
		public void WriteBlock(TextBuffer output)
		{
			TextBuffer checksum = new TextBuffer();
			int blockKind = this.kind;
			if (blockKind == ArmoredStream.SignedMessage)
			{
				WriteArmorHeader(blockKind, output, true);
				int begin, end = 0;
				do
				{
					begin = end;
					end = cleartext.IndexOfFrom("\n", begin);
					end = end < 0 ? cleartext.GetLength() : end;
					TextBuffer line = new TextBuffer();
					line.AppendFirstChars(cleartext.Substring(begin), end-begin);
					EscapeLine(line);
					output.Add(line.GetText());
					end++;
				} while (end <= cleartext.GetLength());
				// A clear signed message is written as cleartext followed by a separate SIGNATURE
				// block, and the payload goes into that block.
				blockKind = ArmoredStream.Signature;
			}

			WriteArmorHeader(blockKind, output, false);
			output.Add(Convert.ToBase64String(payload.GetBytes(), 0, payload.GetLength(), Base64FormattingOptions.InsertLineBreaks));
			// The checksum line must start on its own line, so a newline is added if the encoded
			// body does not already end with one.
			if (output.GetCharAt(output.GetLength() - 1) != '\n')
			{
				output.Add(PlatformInfo.NewLineString);
			}
			output.Add("=");
			ComputeChecksum(payload, checksum);
			output.Add(checksum.GetText());
			output.Add(PlatformInfo.NewLineString);
			output.Add("-----END ");
			output.Add(GetArmorLabel(blockKind));
			output.Add("-----");
			output.Add(PlatformInfo.NewLineString);
		}

		/// <param name="header"> the header name </param>
		/// <returns> the index of the header, or -1 if it is not present </returns>
		public int FindHeader(string header)
		{
			if (PgpCryptoHelper.IsNullOrEmptyText(header))
			{
				return -1;
			}
			for (int i = 0; i < HeaderCount(); ++i)
			{
				if (header.Equals(HeaderKey(i)))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Register a callback that is notified of the number of bytes read.
		/// </summary>
		/// <param name="listener">  the callback object to notify </param>
		public void SetProgressListener(ITimestampSink listener)
		{
			progressListener = listener;
		}

		/// <summary>
		/// starts decoding from a source; data without ASCII Armor is passed through </summary>
		/// <param name="input"> the source of armored data </param>
		/// <param name="allowEmpty"> whether an empty source is accepted </param>
		public void BeginRead(ByteStream2 input, bool allowEmpty)
		{
			this.Reset();
			source = input;
			// 0xB704CE is the CRC24 initial value; it must be set before any data byte reaches
			// Crc24, because FillReadBuffer folds each decoded chunk into crc as it goes.
			crc = 0xB704CE;
			byte[] firstByte = new byte[1];
			try
			{
				int r = source.Read(firstByte, 0, 1);
				if (!allowEmpty && r < 1)
				{
					throw new PgpException(141, PgpCryptoHelper.GetErrorDescription(141));
				}
				NotifyProgress(r);
				// Only a first byte for which IsOneOctetLength is false, or an empty source,
				// switches to pass-through. That byte is kept in dataBuffer so it is not lost to
				// the first Read.
				if (r < 1 || !PgpCryptoHelper.IsOneOctetLength((byte)(firstByte[0] & 255)))
				{
					// When nothing was read, no byte is stored and dataLength stays 0.
					if (r > 0)
					{
						dataBuffer[dataLength++] = (byte)(firstByte[0] & 255);
					}
					this.kind = ArmoredStream.PassThrough;
					return;
				}
			}
			catch (System.IO.IOException e)
			{
				throw new PgpException(115, "An I/O exception has occurred: " + PgpException.GetMessage(e));
			}

			TextBuffer sLine = new TextBuffer();
			// The first byte was already taken from the source to choose between armor and
			// pass-through, so it seeds the first line before ReadLine appends the rest.
			sLine.Assign(firstByte, 1);
			TextBuffer mLine = new TextBuffer();
			do
			{
				if (ReadLine(sLine) < 0)
				{
					throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
				}
				FilterLine(sLine, mLine);
				sLine.Clear();
				mLine.Clear();
			} while (state != ArmoredStream.StateCleartext && (state != ArmoredStream.StateData && state != ArmoredStream.StateChecksum));
		}

		/// <summary>
		/// grants read access </summary>
		/// <param name="bytes"> to read into </param>
		/// <param name="length"> the number of bytes to read </param>
		/// <returns> the number of bytes read or -1 if EOF </returns>
		public int Read(byte[] bytes, int length)
		{
			return this.ReadBytes(bytes, length, false);
		}

		/// <summary>
		/// grants read access </summary>
		/// <param name="bytes"> to read into </param>
		/// <param name="length"> the number of bytes to read </param>
		/// <param name="clear"> whether to read the clear signed text instead of the armored data </param>
		/// <returns> the number of bytes read or -1 if EOF </returns>
		public int ReadBytes(byte[] bytes, int length, bool clear)
		{
			int octet = ReadSingleByte(clear);
			if (octet == -1)
			{
				return octet;
			}
			bytes[0] = (byte) octet;
			octet = 1;
			--length;

			int min = 0;
			while (length > 0)
			{
				if (dataReadPos >= dataLength)
				{
					FillReadBuffer(clear);
					if (dataLength == 0)
					{
						return octet;
					}
				}
				min = length < dataLength - dataReadPos ? length : dataLength - dataReadPos;
				PgpCryptoHelper.TransformBytes(dataBuffer, dataReadPos, bytes, octet, min);
				length -= min;
				dataReadPos += min;
				octet += min;
			}
			return octet;
		}

		/// <summary>
		/// grants read access </summary>
		/// <returns> the byte read or -1 if EOF </returns>
		public int ReadByte()
		{
			return ReadSingleByte(false);
		}

		/// <summary>
		/// grants read access </summary>
		/// <param name="clear"> whether to read the clear signed text instead of the armored data </param>
		/// <returns> the byte read or -1 if EOF </returns>
		public int ReadSingleByte(bool clear)
		{
			int octet = -1;
			if (dataReadPos >= dataLength)
			{
				FillReadBuffer(clear);
				if (dataLength == 0)
				{
					return octet;
				}
			}
			octet = dataBuffer[dataReadPos++] & 255;
			return octet;
		}

		/// <summary>
		/// grants write access </summary>
		/// <param name="output">  the ByteStream2 to write into </param>
		public void BeginWrite(ByteStream2 output)
		{
			this.target = output;
			pending.Clear();
			dataReadPos = 0;
			dataLength = 0;

			lineBufferPos = 0;
			lineBufferLength = 0;
			// The encoder seeds the same CRC24 initial value, because Close writes this running
			// crc as the checksum line without recomputing it over the payload.
			crc = 0xB704CE;
			if (this.kind == ArmoredStream.PassThrough)
			{
				return;
			}
			state = (this.kind == ArmoredStream.SignedMessage) ? ArmoredStream.StateCleartext : ArmoredStream.StateData;
			TextBuffer cache = new TextBuffer();
			WriteArmorHeader(this.kind, cache, (this.kind == ArmoredStream.SignedMessage));
			WriteToTarget(cache.GetBytes(), 0, cache.GetLength());
		}

		/// <summary>
		/// writes the remaining data, the checksum and the block footer </summary>
		public void Close(bool complete)
		{
			if (this.kind == ArmoredStream.PassThrough)
			{
				return;
			}
			EncodeCached(false);
			if (pending.GetLength() > 0)
			{
				// The last, shorter base64 line must be terminated before the "=" checksum line.
				pending.Add(PlatformInfo.NewLineString);
				WriteToTarget(pending.GetBytes(), 0, pending.GetLength());
				pending.Clear();
			}

			TextBuffer cache = new TextBuffer();
			TextBuffer buf = new TextBuffer();
			cache.Add("=");

			EncodeChecksum(crc, buf);
			cache.Add(buf.GetText());
			cache.Add(PlatformInfo.NewLineString);

			cache.Add("-----END ");
			// A clear signed message ends with the signature block, so the footer uses the
			// SIGNATURE label.
			cache.Add(GetArmorLabel((this.kind == ArmoredStream.SignedMessage) ? ArmoredStream.Signature : this.kind));
			cache.Add("-----");
			cache.Add(PlatformInfo.NewLineString);

			WriteToTarget(cache.GetBytes(), 0, cache.GetLength());
			state = ArmoredStream.StateTerminator;
		}

		/// <summary>
		/// writes data to be armored </summary>
		public void Write(byte[] bytes, int length)
		{
			WriteBytes(bytes, length, false);
		}

		/// <summary>
		/// writes data to be armored, or clear signed text if clear is true </summary>
		public void WriteBytes(byte[] bytes, int length, bool clear)
		{
			if (this.kind == ArmoredStream.PassThrough)
			{
				WriteToTarget(bytes, 0, length);
				return;
			}
			int offset = 0;
			while (length > 0)
			{
				// When a cache is full it is encoded and flushed before more bytes are copied.
				// This holds each cache to its 0x180000-byte array.
				if ((clear ? lineBufferLength : dataLength) >= 0x180000)
				{
					EncodeCached(clear);
				}
				int count = PgpCryptoHelper.MinimumOf(length, 0x180000 - (clear ? lineBufferLength : dataLength));
				PgpCryptoHelper.TransformBytes(bytes, offset, clear ? lineBuffer : dataBuffer, clear ? lineBufferLength : dataLength, count);
				if (clear)
				{
					lineBufferLength += count;
				}
				else
				{
					dataLength += count;
				}
				offset += count;
				length -= count;
			}
		}

		/// <summary>
		/// writes a byte to be armored </summary>
		public void WriteByte(int octet)
		{
			AppendByte(octet, false);
		}

		/// <summary>
		/// writes a byte to be armored, or a byte of clear signed text if clear is true </summary>
		public void AppendByte(int octet, bool clear)
		{
			if (this.kind == ArmoredStream.PassThrough)
			{
				WriteOctetToTarget(octet);
				return;
			}
			if ((clear ? lineBufferLength : dataLength) >= 0x180000)
			{
				EncodeCached(clear);
			}
			if (clear)
			{
				lineBuffer[lineBufferLength++] = (byte)octet;
				return;
			}
			dataBuffer[dataLength++] = (byte)octet;
		}

		/// <summary>
		/// flushes the target </summary>
		public void Flush()
		{
			if (dataLength >= 0x180000)
			{
				EncodeCached(false);
			}
			try
			{
				target.hA();
			}
			catch (System.IO.IOException e)
			{
				TextBuffer eb = new TextBuffer();
				eb.SetText("An I/O exception has occurred: ");
				eb.Add(PgpException.GetMessage(e));
				throw new PgpException(e, 116, eb.GetText());
			}
		}

		/// <summary>
		/// Clears all fields. Useful when reusing the instance.
		/// </summary>
		private void Reset()
		{
			this.headerKeys.Clear();
			this.headerValues.Clear();
			this.payload.Clear();
			this.hashes.Clear();
			this.cleartext.Clear();
			this.kind = 0;
			this.state = 0;
			this.lineLength = 64;
			this.firstCleartextLine = true;
			this.wrapHeaders = true;
			this.pending.Clear();
			this.dataReadPos = 0;
			this.dataLength = 0;
			this.lineBufferPos = 0;
			this.lineBufferLength = 0;
			this.crc = 0;
		}

		/// <summary>
		/// fills the data cache from the source, decoding ASCII Armor </summary>
		/// <param name="clear"> whether to read the clear signed text instead of the armored data </param>
		private void FillReadBuffer(bool clear)
		{
			dataReadPos = 0;
			dataLength = 0;
			if (this.kind == ArmoredStream.PassThrough)
			{
				try
				{
					// In pass-through mode at most 101 bytes are read per refill, even though
					// dataBuffer holds 0x180000.
					dataLength = source.Read(dataBuffer, 0, 101);
					if (dataLength < 0)
					{
						dataLength = 0;
					}
					NotifyProgress(dataLength);
				}
				catch (System.IO.IOException e)
				{
					throw new PgpException(115, "An I/O exception has occurred: " + PgpException.GetMessage(e));
				}
				return;
			}
			if (source == null)
			{
				throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
			}

			// Decoded bytes that did not fit in the last refill were parked in pending; they are
			// moved first so the output order is kept.
			if (pending.GetLength() >= 0x180000)
			{
				PgpCryptoHelper.TransformBytes(pending.GetBytes(), 0, dataBuffer, dataLength, 0x180000);
				dataLength += 0x180000;
				// After this copy dataLength equals 0x180000, so exactly the bytes just copied are
				// dropped from pending.
				pending.RemoveStart(dataLength);
			}
			else if (pending.GetLength() > 0)
			{
				PgpCryptoHelper.TransformBytes(pending.GetBytes(), 0, dataBuffer, dataLength, pending.GetLength());
				dataLength += pending.GetLength();
				pending.Clear();
			}

			TextBuffer sLine = new TextBuffer();
			TextBuffer mLine = new TextBuffer();
			TextBuffer cLine = new TextBuffer();
			while (state != ArmoredStream.StateTerminator && dataLength < 0x180000)
			{
				// Refill stops at a change between cleartext and armored data, so one call never
				// mixes clear signed text with payload bytes. The caller picks the section with
				// the clear flag.
				if (state == ArmoredStream.StateData || state == ArmoredStream.StateCleartext)
				{
					if (state != (clear ? ArmoredStream.StateCleartext : ArmoredStream.StateData))
					{
						break;
					}
				}
				sLine.Clear();
				mLine.Clear();

				if (ReadLine(sLine) < 0)
				{
					if (state == ArmoredStream.StateTerminator)
					{
						break;
					}

					throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
				}

				FilterLine(sLine, mLine);

				if (state == ArmoredStream.StateData || state == ArmoredStream.StateCleartext)
				{
					int maxlen = 0x180000 - dataLength;
					// A line longer than the remaining cache space is split; the tail goes to
					// pending and is delivered on the next refill.
					if (mLine.GetLength() > maxlen)
					{
						pending.Assign(mLine.GetBytesFrom(maxlen), mLine.GetLength() - maxlen);
					}
					else
					{
						maxlen = mLine.GetLength();
					}
					PgpCryptoHelper.TransformBytes(mLine.GetBytes(), 0, dataBuffer, dataLength, maxlen);
					dataLength += maxlen;
				}
				else if (state == ArmoredStream.StateChecksum)
				{
					cLine.Assign(mLine);
				}
			}

			// Armored data arrives as base64 text; here it is decoded in place with DecodeBase64(). The CRC
			// is updated over the decoded bytes, because CRC24 covers the binary payload and not
			// its armor text.
			if (!clear && dataLength > 0)
			{
				TextBuffer cacheBytes = new TextBuffer();
				cacheBytes.Assign(dataBuffer, dataLength);
				cacheBytes.DecodeBase64();
				crc = Crc24(cacheBytes, crc);
				PgpCryptoHelper.TransformBytes(cacheBytes.GetBytes(), 0, dataBuffer, 0, cacheBytes.GetLength());
				dataLength = cacheBytes.GetLength();
			}

			// The checksum line is compared only after the CRC has absorbed every data byte
			// decoded in this call. The data before the "=" line is therefore complete when the
			// check runs.
			if (cLine.GetLength() > 0)
			{
				TextBuffer csumBytes = new TextBuffer();
				EncodeChecksum(crc, csumBytes);
				if (!cLine.Equal(csumBytes.GetText()))
				{
					throw new PgpException(103, PgpCryptoHelper.GetErrorDescription(103));
				}
			}
		}

		/// <summary>
		/// reads a single line from the source into a TextBuffer </summary>
		/// <returns> the line length, or -1 if EOF has been reached </returns>
		private int ReadLine(TextBuffer line)
		{
			int length = -1;
			while (true)
			{
				for (; lineBufferPos < lineBufferLength; ++lineBufferPos)
				{
					line.Append(lineBuffer[lineBufferPos]);
					if (lineBuffer[lineBufferPos] == '\n')
					{
						break;
					}
				}
				if (lineBufferPos < lineBufferLength)
				{
					++lineBufferPos;
					PgpCryptoHelper.TrimLineEndings(line);
					length = line.GetLength();
					break;
				}
				lineBufferPos = 0;
				// A full-size read is requested whenever the line cache is empty.
				lineBufferLength = 0x180000;
				try
				{
					lineBufferLength = source.Read(lineBuffer, 0, lineBufferLength);
					NotifyProgress(lineBufferLength);
				}
				catch (System.IO.IOException e)
				{
					throw new PgpException(115, "An I/O exception has occurred: " + PgpException.GetMessage(e));
				}

				// At end of source a last line with no terminator is still returned; -1 is
				// returned only if nothing at all was read.
				if (lineBufferLength <= 0)
				{
					if (line.GetLength() > 0)
					{
						length = line.GetLength();
					}
					break;
				}
			}
			return length;
		}

		/// <summary>
		/// decodes ASCII Armor </summary>
		/// <param name="sLine"> the line to parse, without line terminator </param>
		/// <param name="mLine"> receives the decoded content of the line </param>
		private void FilterLine(TextBuffer sLine, TextBuffer mLine)
		{
			if (state != ArmoredStream.StateCleartext)
			{
				// Trimming is skipped for clear signed text, because whitespace in that text is
				// part of the signed content.
				sLine.Trim();
			}

			switch (state)
			{
			default:
				return;
			case ArmoredStream.StateVersion:
				if (sLine.GetLength() > 0)
				{
					if (!sLine.StartsWith("-----BEGIN "))
					{
						throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
					}
					sLine.RemoveStart(PgpCryptoHelper.GetStringLengthOrZero("-----BEGIN "));
					for (this.kind = ArmoredStream.Message; this.kind < ArmoredStream.KindReserved; this.kind++)
					{
						if (sLine.StartsWith(GetArmorLabel(this.kind)))
						{
							// Part labels share the "PGP MESSAGE, PART " prefix. A '/' after it
							// (as in "PART 1/3") marks an inner part, and its absence marks the
							// last part.
							if (this.kind != ArmoredStream.PartMessage && this.kind != ArmoredStream.PartMessageLast)
							{
								break;
							}
							this.kind = sLine.IndexOf("/") > 0 ? ArmoredStream.PartMessage : ArmoredStream.PartMessageLast;
							break;
						}
					}
					if (this.kind >= ArmoredStream.KindReserved)
					{
						throw new PgpException(102, PgpCryptoHelper.GetErrorDescription(102));
					}
					state = ArmoredStream.StateHeaders;
				}
				break;
			case ArmoredStream.StateHeaders:
				if (sLine.GetLength() > 0)
				{
					int index = sLine.IndexOf(ArmoredStream.HeaderSeparator);
					if (index < 0)
					{
						throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
					}
					TextBuffer header = new TextBuffer(), value = new TextBuffer();
					header.AppendFirstChars(sLine.GetText(), index);
					// The value starts after ": ", which is 2 characters past the separator index.
					value.SetText(sLine.Substring(index+2));

					if (this.kind == ArmoredStream.SignedMessage)
					{
						// In a clear signed block only "Hash" headers are accepted. Repeated Hash
						// lines are joined with commas into one list.
						if (!header.Equal(ArmoredStream.HashHeader))
						{
							throw new PgpException(104, PgpCryptoHelper.GetErrorDescription(104));
						}
						if (hashes.GetLength() > 0)
						{
							hashes.Add(",");
						}
						hashes.Add(value.GetText());
					}
					else
					{
						int col = FindHeader(header.GetText());
						if (col >= 0)
						{
							TextBuffer comment = new TextBuffer();
							comment.SetText(this.HeaderValue(col));
							comment.Add(value.GetText());
							value.SetText(comment.GetText());
						}
						else
						{
							col = this.HeaderCount();
							ResizeHeaders(col + 1);
						}
						this.SetHeaderKey(col, header.GetText());
						SetHeaderValue(col, value.GetText());
					}
				}
				else
				{
					// The empty line after the headers ends the header section. Signed messages
					// continue with cleartext, and other kinds with the base64 body.
					state = (this.kind == ArmoredStream.SignedMessage) ? ArmoredStream.StateCleartext : ArmoredStream.StateData;
				}
				break;
			case ArmoredStream.StateCleartext:
				if (this.kind != ArmoredStream.SignedMessage)
				{
					throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
				}

				if (sLine.StartsWith("-----BEGIN "))
				{
					sLine.RemoveStart(PgpCryptoHelper.GetStringLengthOrZero("-----BEGIN "));
					// Inside clear signed text, only a "BEGIN PGP SIGNATURE" line may start a new
					// block. The kind becomes Signature so the later END line is matched against
					// that label.
					if (!sLine.StartsWith(GetArmorLabel(ArmoredStream.Signature)))
					{
						throw new PgpException(104, PgpCryptoHelper.GetErrorDescription(104));
					}
					this.kind = ArmoredStream.Signature;
					state = ArmoredStream.StateHeaders;
				}
				else
				{
					// Lines starting with a dash are escaped as "- " in clear signed text; the
					// escape is removed here to restore the original line.
					if (sLine.StartsWith("- "))
					{
						sLine.RemoveStart(PgpCryptoHelper.GetStringLengthOrZero("- "));
					}

					// A newline goes before every line except the first, so the text has no
					// trailing line break.
					if (firstCleartextLine)
					{
						firstCleartextLine = false;
					}
					else
					{
						mLine.Add(PlatformInfo.NewLineString);
					}
					mLine.Append(sLine.GetBytes(), sLine.GetLength());
				}
				break;
			case ArmoredStream.StateData:
				// A checksum line is "=" plus four base64 characters, five in all, the same length
				// as FiveDashes. Only that length counts, so a data line that merely begins with
				// "=" is not taken as a checksum.
				if (sLine.StartsWith(ArmoredStream.ChecksumPrefix) && sLine.GetLength() == ArmoredStream.FiveDashes.Length)
				{
					mLine.Append(sLine.GetBytesFrom(1), ArmoredStream.FiveDashes.Length - 1);
					state = ArmoredStream.StateChecksum;
				}
				else
				{
					mLine.Append(sLine.GetBytes(), sLine.GetLength());
				}
				break;
			case ArmoredStream.StateChecksum:
				if (sLine.GetLength() > 0)
				{
					if (!sLine.StartsWith(EndPrefix))
					{
						throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
					}
					sLine.RemoveStart(PgpCryptoHelper.GetStringLengthOrZero(EndPrefix));
					if (!sLine.StartsWith(GetArmorLabel(this.kind)))
					{
						throw new PgpException(101, PgpCryptoHelper.GetErrorDescription(101));
					}
					state = ArmoredStream.StateTerminator;

					// firstCleartextLine is false only if some clear signed text was read. In that
					// case the kind is set back to SignedMessage after the signature's END line.
					if (!firstCleartextLine)
					{
						this.kind = ArmoredStream.SignedMessage;
					}
				}
				break;
			}
		}

		/// <summary>
		/// encodes the ASCII Armor block header </summary>
		/// <param name="type"> the type of structure that is ASCII Armored </param>
		/// <param name="cache"> the output buffer </param>
		/// <param name="clear"> true if the header is clear-signed </param>
		private void WriteArmorHeader(int type, TextBuffer cache, bool clear)
		{
			cache.Add("-----BEGIN ");
			cache.Add(GetArmorLabel(type));
			cache.Add("-----");
			cache.Add(PlatformInfo.NewLineString);
			if (clear)
			{
				if (hashes.GetLength() > 0)
				{
					cache.Add(ArmoredStream.HashHeader);
					cache.Add(": ");
					cache.Add(hashes.GetText());
					if (cache.GetCharAt(cache.GetLength() - 1) != '\n')
					{
						cache.Add(PlatformInfo.NewLineString);
					}
				}
			}
			else
			{
				TextBuffer headerk = new TextBuffer();
				TextBuffer headerv = new TextBuffer();
				for (int index = 0; index < this.HeaderCount(); ++index)
				{
					headerk.SetText(this.HeaderKey(index));
					headerv.SetText(this.HeaderValue(index));
					// Values that are too long are written in pieces, each line repeating the key,
					// so that key + ": " + value fits lineLength. Example: lineLength 64 and key
					// "Comment" (7) leave 55 value characters per line.
					while (wrapHeaders && headerv.GetLength() + headerk.GetLength() + PgpCryptoHelper.GetStringLengthOrZero(": ") > this.lineLength)
					{
						cache.Add(headerk.GetText());
						cache.Add(": ");
						cache.SetFirstChars(headerv.GetText(), this.lineLength - headerk.GetLength() - PgpCryptoHelper.GetStringLengthOrZero(": "));
						if (cache.GetCharAt(cache.GetLength() - 1) != '\n')
						{
							cache.Add(PlatformInfo.NewLineString);
						}
						headerv.RemoveStart(this.lineLength - headerk.GetLength() - PgpCryptoHelper.GetStringLengthOrZero(": "));
					}
					cache.Add(headerk.GetText());
					cache.Add(": ");
					cache.Add(headerv.GetText());
					if (cache.GetCharAt(cache.GetLength() - 1) != '\n')
					{
						cache.Add(PlatformInfo.NewLineString);
					}
				}
			}
			// The empty line ends the armor headers; decoders rely on it to find where the body
			// starts.
			cache.Add(PlatformInfo.NewLineString);
		}

		/// <summary>
		/// writes bytes to target </summary>
		/// <param name="bytes"> the byte array to write </param>
		/// <param name="off"> the initial offset in bytes </param>
		/// <param name="length"> the number of bytes to write </param>
		private void WriteToTarget(byte[] bytes, int off, int length)
		{
			try
			{
				target.bJ(bytes, off, length);
			}
			catch (System.IO.IOException e)
			{
				TextBuffer eb = new TextBuffer();
				eb.SetText("An I/O exception has occurred: ");
				eb.Add(PgpException.GetMessage(e));
				throw new PgpException(e, 116, eb.GetText());
			}
		}

		/// <summary>
		/// writes a byte to target </summary>
		/// <param name="octet"> the byte to write </param>
		private void WriteOctetToTarget(int octet)
		{
			try
			{
				target.kG(octet);
			}
			catch (System.IO.IOException e)
			{
				TextBuffer eb = new TextBuffer();
				eb.SetText("An I/O exception has occurred: ");
				eb.Add(PgpException.GetMessage(e));
				throw new PgpException(e, 116, eb.GetText());
			}
		}

		/// <summary>
		/// This method writes the cached clear signed text and encodes the
		/// cached bytes in ASCII Armor format. It also computes the working CRC24
		/// checksum.
		/// </summary>
		private void EncodeCached(bool clear)
		{
			// Cached clear text is written line by line with dash-escaping. A partial final line
			// is kept in pending while more clear text may follow, and is only written (and
			// terminated) once data writing begins.
			if (lineBufferLength > 0)
			{
				TextBuffer xtra = new TextBuffer();
				xtra.Assign(pending);
				pending.Clear();
				for (int n = 0; n < lineBufferLength; n++)
				{
					xtra.Append(lineBuffer[n]);
					if (lineBuffer[n] == '\n')
					{
						EscapeLine(xtra);
						WriteToTarget(xtra.GetBytes(), 0, xtra.GetLength());
						xtra.Clear();
					}
				}
				lineBufferLength = 0;
				if (xtra.GetLength() > 0)
				{
					if (clear)
					{
						pending.Assign(xtra);
					}
					else
					{
						EscapeLine(xtra);
						WriteToTarget(xtra.GetBytes(), 0, xtra.GetLength());
					}
				}
				else if (!clear)
				{
					WriteToTarget(PlatformInfo.CrLfBytes, 0, 2);
				}
			}
			// The first data written after clear text closes the cleartext section by emitting the
			// SIGNATURE block header.
			if (!clear && state == ArmoredStream.StateCleartext)
			{
				TextBuffer cache = new TextBuffer();
				WriteArmorHeader(ArmoredStream.Signature, cache, false);
				WriteToTarget(cache.GetBytes(), 0, cache.GetLength());
				state = ArmoredStream.StateData;
			}
			if (dataLength > 0)
			{
				crc = Crc24(dataBuffer, dataLength, crc);
				pending.Append(StringHelper.EncodeBase64(dataBuffer, 0, dataLength, false));
				dataLength = 0;
				int n = 0, length = pending.GetLength();
				byte[] chunk = pending.GetBytes();
				// Only whole lines of lineLength characters are written; the remainder stays in
				// pending so the next call continues the same line, and Close writes it as the
				// last line.
				for (; length >= this.lineLength; length -= this.lineLength)
				{
					WriteToTarget(chunk, n, this.lineLength);
					WriteToTarget(PlatformInfo.CrLfBytes, 0, 2);
					n += this.lineLength;
				}
				// n is the count of characters already written; this removes them and leaves the
				// partial line.
				pending.RemoveStart(n);
			}
		}

		/// <summary>
		/// utility; dash-escapes a line of clear signed text and terminates it </summary>
		/// <param name="line"> the line to escape </param>
		private void EscapeLine(TextBuffer line)
		{
			PgpCryptoHelper.TrimLineEndings(line);
			// A clear signed line starting with a dash gets a "- " prefix, so it cannot be
			// mistaken for an armor delimiter line.
			if (line.StartsWith(DashPrefix))
			{
				TextBuffer temp = new TextBuffer();
				temp.SetText(ArmoredStream.EscapePrefix);
				temp.Add(line.GetText());
				line.SetText(temp.GetText());
			}
			line.Add(PlatformInfo.NewLineString);
		}

		/// <summary>
		/// utility; invokes application defined callback for read events
		/// </summary>
		private void NotifyProgress(long count)
		{
			if (progressListener != null)
			{
				progressListener.AdvanceReadProgress(count);
			}
		}

		/// <summary>
		/// lookup armor label tokens </summary>
		private static string GetArmorLabel(int type)
		{
			switch (type)
			{
			case 0:
				return "PGP MESSAGE";
			case 1:
				return "PGP PUBLIC KEY BLOCK";
			case 2:
				return "PGP PRIVATE KEY BLOCK";
			case 3:
			case 4:
				return "PGP MESSAGE, PART ";
			case 5:
				return "PGP SIGNATURE";
			case 6:
				return "PGP SIGNED MESSAGE";
			default:
				return "";
			}
		}

		/// <summary>
		/// computes the CRC24 checksum for message bytes
		/// </summary>
		private static int Crc24(TextBuffer cache, int value)
		{
			return Crc24(cache.GetBytes(), cache.GetLength(), value);
		}

		/// <summary>
		/// computes the CRC24 checksum for message bytes
		/// </summary>
		private static int Crc24(byte[] bytes, int length, int value)
		{
			int n = value;
			if (length <= 0)
			{
				return n;
			}
			int i = 0;
			while (i < length)
			{
				// Table-driven CRC24: shift the running value left 8 bits and XOR the table entry
				// picked by the top byte (bits 16..23) XOR the next input byte. Bits above 24 are
				// never cleared here, so callers mask with 0xffffff before encoding.
				n = (n << 8) ^ PgpCryptoHelper.crc24Table[(n >> 16 ^ bytes[i++]) & 255];
			}
			return n;
		}

		/// <summary>
		/// utility; encodes the three octets of a CRC24 value into the output </summary>
		/// <param name="value"> the CRC24 value </param>
		/// <param name="output"> receives the encoded checksum </param>
		private static void EncodeChecksum(int value, TextBuffer output)
		{
			// Only the low 24 bits are a CRC24 value; the shifts in Crc24 leave higher bits set in
			// the int. The three big-endian bytes are then base64-encoded, giving a
			// 4-character checksum.
			value &= 0xffffff;
			TextBuffer tempBytes = new TextBuffer();
			PgpCryptoHelper.AppendLongBigEndian(tempBytes, value, 3);
			output.Clear();
			output.AppendBase64(tempBytes.GetBytes(), 3);
		}

		/// <summary>
		/// utility; computes and encodes the CRC24 checksum of a buffer </summary>
		/// <param name="cache"> the cumulative message contents </param>
		/// <param name="output"> receives the encoded checksum </param>
		private static void ComputeChecksum(TextBuffer cache, TextBuffer output)
		{
			EncodeChecksum(Crc24(cache, 0xB704CE), output);
		}

		/// <summary>
		/// encodes a payload as an ASCII Armor block of the given type </summary>
		public static void EncodeBlock(TextBuffer output, byte[] bytes, int length, int type)
		{
			ArmoredStream armor = new ArmoredStream();
			armor.SetPayload(bytes, length);
			armor.SetKind(type);
			armor.WriteBlock(output);
		}
	}
}
