namespace Ixvazo
{
	/// <remarks>Encodes and decodes ASN.1 data (BER/DER).</remarks>
	internal sealed class BerCodec
	{
		/// <summary>
		/// Error in encoding.
		/// </summary>
		public const int ErrorEncoding = 445;

		/// <summary>
		/// Error in decoding.
		/// </summary>
		public const int ErrorDecoding = 446;

		/// <summary>No more data.</summary>
		public const int ErrorNoMoreData = 447;

		public const int ErrorUnsupportedVersion = 305;

		/// <summary>
		/// BOOLEAN.
		/// </summary>
		public const int TagBoolean = 1;

		/// <summary>
		/// INTEGER.
		/// </summary>
		public const int TagInteger = 2;

		/// <summary>
		/// BIT STRING.
		/// </summary>
		public const int TagBitString = 3;

		/// <summary>
		/// OCTET STRING.
		/// </summary>
		public const int TagOctetString = 4;

		/// <summary>
		/// NULL.
		/// </summary>
		public const int TagNull = 5;

		/// <summary>
		/// OBJECT IDENTIFIER.
		/// </summary>
		public const int TagObjectId = 6;

		/// <summary>
		/// ENUMERATED.
		/// </summary>
		public const int TagEnumerated = 10;

		/// <summary>
		/// UTF8String.
		/// </summary>
		public const int TagUtf8String = 12;

		/// <summary>
		/// SEQUENCE.
		/// </summary>
		public const int TagSequence = 16;

		/// <summary>
		/// SET.
		/// </summary>
		public const int TagSet = 17;

		/// <summary>
		/// PrintableString.
		/// </summary>
		public const int TagPrintableString = 19;

		/// <summary>
		/// IA5String.
		/// </summary>
		public const int TagIA5String = 22;

		/// <summary>
		/// UTC Time.
		/// </summary>
		public const int TagUtcTime = 23;

		/// <summary>
		/// Generalized Time.
		/// </summary>
		public const int TagGeneralizedTime = 24;

		/// <summary>
		/// Universal class.
		/// </summary>
		public const int ClassUniversal = (0) << 6;

		/// <summary>
		/// Application class.
		/// </summary>
		public const int ClassApplication = 1 << 6;

		/// <summary>
		/// Context-specific class, example [3] = 0x83.
		/// </summary>
		public const int ClassContext = 2 << 6;

		/// <summary>
		/// Private class.
		/// </summary>
		public const int ClassPrivate = 3 << 6;

		/// <summary>
		/// Primitive form.
		/// </summary>
		public const int PrimitiveForm = 0;

		/// <summary>
		/// CONSTRUCTED if this bit is set, PRIMITIVE if it is not.
		/// </summary>
		public const int ConstructedFlag = (1) << 5;

		/// <summary>
		/// Long form of the length field.
		/// </summary>
		public const int LongFormFlag = 1 << 7;

		/// <summary>
		/// BMPString.
		/// </summary>
		public const int TagBmpString = 30;

		/// <summary>
		/// High tag number form.
		/// </summary>
		public const int TagMask = 31;

		/// <summary>
		/// Context-specific class bit.
		/// </summary>
		public const int ContextTagFlag = 1 << 7;

		/// <summary>
		/// -1.
		/// </summary>
		internal const int NoValue = -1;

		/// <summary>
		/// Maximum number of object identifier arcs: 255.
		/// </summary>
		internal const int MaxArcCount = 255;

		/// <summary>
		/// Size of an int in bytes.
		/// </summary>
		private const int IntegerSize = 4;

		/// <summary>
		/// Maximum number of octets of the length field value.
		/// </summary>
		private const int MaxLengthOctets = 4;

		/// <summary>
		/// Size of a long in bytes.
		/// </summary>
		private const int LongSize = 8;

		/// <summary>
		/// The position of the next octet to decode.
		/// </summary>
		protected internal int readOffset;

		/// <summary>
		/// Position of the identifier reached by SkipElements.
		/// </summary>
		private int indexOffset;

		/// <summary>
		/// Index of the identifier reached by SkipElements.
		/// </summary>
		private int currentIndex;

		/// <summary>
		/// Length of complete stream.
		/// </summary>
		protected internal int dataLength;

		/// <summary>
		/// Identifier field (Tag field).
		/// </summary>
		protected internal int tagByte;

		/// <summary>
		/// Length of content (contents length field).
		/// </summary>
		protected internal int contentLength;

		/// <summary>
		/// INDEFINITE.
		/// </summary>
		protected internal bool isIndefinite;

		/// <summary>
		/// The enclosing element has indefinite length.
		/// </summary>
		protected internal bool inheritsIndefinite;

		/// <summary>
		/// Current ASN1-PDU is zero length.
		/// </summary>
		protected internal bool isEndOfContent;

		/// <summary>
		/// Tag for the next encoding.
		/// </summary>
		private int pendingTag;

		/// <summary>
		/// The encoder stream needed for encoding.
		/// </summary>
		private MemoryOutputStream output;

		/// <summary>
		/// The decoder this one was created from.
		/// </summary>
		protected internal BerCodec parent;

		/// <summary>
		/// Prefix length of an indefinite length encoded part.
		/// </summary>
		internal int prefixLength;

		/// <summary>
		/// What decoding functions use.
		/// </summary>
		protected internal byte[] data = SecurityProvider.EmptyBytes;

		/// <summary>
		/// Whether definite length encoding is used.
		/// </summary>
		internal bool useDefiniteLength = true;

		/// <summary>
		/// Start positions of the constructed types not yet ended.
		/// </summary>
		private ObjectList lengthPositions = new ObjectList();

		/// <summary>
		/// Elements found by ParseChildren.
		/// </summary>
		private ObjectList children;

		/// <param name="data">Encoded or to be encoded bytes.</param>
		internal BerCodec(byte[] data, int tag, BerCodec parent)
		{
			// A child decoder shares the parent's array. It takes over the parent's indefinite
			// flag, which makes HasMoreElements stop at end-of-contents octets instead of checking
			// the length.
			this.data = data;
			pendingTag = tag;
			inheritsIndefinite = parent.isIndefinite;
			dataLength = data.Length;
			this.parent = parent;
		}

		/// <param name="data">Encoded or to be encoded bytes.</param>
		internal BerCodec(byte[] data, int tag)
		{
			this.data = data;
			pendingTag = tag;
			dataLength = data.Length;
		}

		/// <param name="data">Encoded or to be encoded bytes.</param>
		internal BerCodec(byte[] data)
		{
			this.data = data;
			dataLength = data.Length;
		}

		internal void Reset()
		{
			output = new MemoryOutputStream();
			data = SecurityProvider.EmptyBytes;
			pendingTag = 0;
			parent = null;
			readOffset = 0;
			indexOffset = 0;
			currentIndex = 0;
			dataLength = 0;
			tagByte = 0;
			contentLength = 0;
			lengthPositions.Clear();
		}

		/// <returns>Length of the content of the current ASN1-PDU.</returns>
		public int GetContentLength()
		{
			return contentLength;
		}

		/// <returns>Tag written before the next encoding.</returns>
		internal int GetPendingTag()
		{
			return pendingTag;
		}

		/// <returns>Identifier field.</returns>
		internal int GetTagByte()
		{
			return tagByte;
		}

		/// <returns>The data to be decoded.</returns>
		internal byte[] GetData()
		{
			return data;
		}

		/// <summary>
		/// Appends data to the decoder.
		/// </summary>
		/// <param name="bytes">Data to be appended to the decoder.</param>
		internal void AppendData(byte[] bytes)
		{
			// A null argument is treated as an empty array. The read position is kept, so appended
			// bytes are read after what is already there.
			if (bytes == null)
			{
				bytes = new byte[0];
			}
			byte[] previous = data;
			dataLength += bytes.Length;
			data = new byte[dataLength];
			SystemUtils.CopyElements(previous, 0, data, 0, previous.Length);
			SystemUtils.CopyElements(bytes, 0, data, previous.Length, bytes.Length);
		}

		/// <summary>
		/// Queries the end of data.
		/// </summary>
		/// <returns>
		/// <tt>true</tt>,  if decoding cannot proceed; <tt>false</tt>,  otherwise.
		/// </returns>
		internal bool IsAtEnd()
		{
			return !HasMoreElements();
		}

		/// <summary>
		/// Whether or not a further complete ASN1-PDU follows.
		/// </summary>
		/// <returns>
		/// <tt>true</tt>,  if decoding can proceed; <tt>false</tt>,  otherwise.
		/// </returns>
		protected internal bool HasMoreElements()
		{
			int savedOffset = readOffset;
			int savedLength = contentLength;
			int savedTag = tagByte;

			bool hasMore;
			try
			{
				if (readOffset < dataLength)
				{
					ReadHeader();
					if (isEndOfContent)
					{
						hasMore = false;
					}
					else
					{
						// A decoder inside an indefinite-length parent cannot bound its content by
						// length. It reports more elements until it meets the end-of-contents
						// octets.
						if (inheritsIndefinite)
						{
							hasMore = true;
						}
						else
						{
							// The element counts as present only when its last content octet lies
							// inside the data. For example, content starting at offset 2 with
							// length 3 ends at offset 4, which fits in 5 bytes of data.
							hasMore = readOffset + contentLength - 1 < data.Length;
						}
					}
				}
				else
				{
					hasMore = false;
				}
			}
			catch (PgpException ex)
			{
				// Only running out of bytes means "no further element". Every other decoding error
				// is rethrown to the caller.
				if (ex.GetErrorCode() == ErrorNoMoreData)
				{
					hasMore = false;
				}
				else
				{
					throw ex;
				}
			}
			// The position, length and tag are restored, so this check never moves the decoder.
			readOffset = savedOffset;
			contentLength = savedLength;
			tagByte = savedTag;
			return hasMore;
		}

		/// <summary>
		/// Removes the data on the front of the data to be decoded.
		/// </summary>
		internal void TrimConsumed()
		{
			// This drops everything before readOffset. Afterwards readOffset is 0, and any saved
			// offset refers to the old start of the array.
			dataLength -= readOffset;
			byte[] previous = data;
			data = new byte[dataLength];
			SystemUtils.CopyElements(previous, readOffset, data, 0, dataLength);
			readOffset = 0;
		}

		/// <summary>Keeps only the content of the current ASN1-PDU.</summary>
		internal void KeepContentOnly()
		{
			// The header is consumed first, so only the content octets are kept. Index tracking
			// restarts at element 0 of that content.
			ReadHeader();
			if (readOffset + contentLength > data.Length)
			{
				throw new PgpException(ErrorNoMoreData, "No more data.");
			}
			byte[] content = new byte[contentLength];
			SystemUtils.CopyElements(data, readOffset, content, 0, contentLength);
			data = content;
			dataLength = contentLength;
			readOffset = indexOffset = currentIndex = 0;
		}

		/// <returns>Dot separated decimal value.</returns>
		internal static string FormatObjectId(int[] arcs)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for (int count = arcs.Length, index = 0; index < count; index++)
			{
				// The mask prints every arc as unsigned. For example, an arc stored as -1 prints
				// as 4294967295.
				builder.Append(0xFFFFFFFFL & arcs[index]);
				if (index < count - 1)
				{
					builder.Append('.');
				}
			}
			return builder.ToString();
		}

		/// <summary>Removes the next ASN1-PDU from the data and returns it.</summary>
		/// <returns>The encoded ASN1-PDU.</returns>
		internal byte[] ReadContentBytes()
		{
			if (HasMoreElements())
			{
				// Skipping one element leaves indexOffset at that element's end. The copy starts
				// at offset 0, so indexOffset is also the element's total length.
				SkipElements(1);
				byte[] element = new byte[indexOffset];
				SystemUtils.CopyElements(data, 0, element, 0, element.Length);
				this.TrimConsumed();
				// After TrimConsumed, readOffset is 0, so index tracking restarts from the new
				// start.
				indexOffset = readOffset;
				currentIndex = 0;
				tagByte = 0;
				contentLength = 0;
				pendingTag = 0;
				return element;
			}
			return null;
		}

		/// <summary>
		/// Next ASN1-PDU is returned as new decoder independent of this one.
		/// </summary>
		/// <returns>
		/// New decoder containing the contents of the next ASN1-PDU.
		/// </returns>
		internal BerCodec ReadNextChild()
		{
			if (!HasMoreElements())
			{
				return null;
			}
			// Arguments are evaluated left to right. ReadRawValue reads the header first, so
			// tagByte is already the tag of the element being returned.
			return new BerCodec(ReadRawValue(), tagByte);
		}

		/// <summary>
		/// Current ASN1-PDU is returned as new decoder independent of this one.
		/// </summary>
		/// <returns>
		/// New decoder containing the contents of the current ASN1-PDU.
		/// </returns>
		/// <exception cref="PgpException"></exception>
		internal BerCodec ReadNestedBuffer()
		{
			return new BerCodec(ReadRawValue(), tagByte);
		}

		/// <summary>
		/// Decodes the ASN1-PDU at index as new decoder.
		/// </summary>
		/// <param name="index">Position of the ASN1-PDU.</param>
		/// <returns>New decoder containing the contents of the ASN1-PDU.</returns>
		/// <exception cref="PgpException"></exception>
		internal BerCodec ReadNestedAt(int index)
		{
			return new BerCodec(ReadBytesAt(index), tagByte);
		}

		/// <summary>
		/// Decodes the ASN1-PDU at index if present.
		/// </summary>
		/// <param name="index">Position of the ASN1-PDU.</param>
		/// <param name="errorCode">
		/// Error code that means the ASN1-PDU is not present.
		/// </param>
		/// <returns>
		/// New decoder containing the contents of the ASN1-PDU; <tt>null</tt>,  otherwise.
		/// </returns>
		internal BerCodec TryReadNestedAt(int index, int errorCode)
		{
			try
			{
				// A missing element shows up either as null or as the given error code. Both yield
				// null, and other codes are rethrown.
				byte[] content = TryReadBytesAt(index, errorCode);
				if (content == null)
				{
					return null;
				}
				return new BerCodec(content, tagByte);
			}
			catch (PgpException ex)
			{
				if (ex.GetErrorCode() != errorCode)
				{
					throw ex;
				}
			}
			return null;
		}

		/// <summary>
		/// Decodes the ASN1-PDU at index when present.
		/// </summary>
		/// <param name="index">Position of the ASN1-PDU to be decoded.</param>
		/// <returns>
		/// New decoder containing the contents of the ASN1-PDU; <tt>null</tt>,  otherwise.
		/// </returns>
		internal BerCodec ReadNestedIfPresent(int index)
		{
			SkipElements(index);
			// Returning null here means the index lies past the end of the data.
			if (readOffset >= data.Length)
			{
				return null;
			}
			return new BerCodec(ReadRawValue(), tagByte);
		}

		/// <summary>Decodes the integer at index.</summary>
		/// <param name="index">Position of identifier of integer.</param>
		/// <returns>Decoded integer.</returns>
		/// <exception cref="PgpException"></exception>
		internal int ReadIntegerAt(int index)
		{
			SkipElements(index);
			return ReadInteger();
		}

		/// <summary>Decodes the current integer.</summary>
		/// <returns>Decoded integer.</returns>
		/// <exception cref="PgpException"></exception>
		internal int ReadInteger()
		{
			ReadHeader();
			int value;
			int remaining = contentLength;
			if (contentLength > MaxLengthOctets)
			{ //int > 32 bits
				// Content longer than four octets is accepted only when the extra leading octets
				// are zero. For example, 00 00 00 00 01 decodes to 1.
				for (int extra = 0; extra < contentLength - MaxLengthOctets; extra++)
				{
					if (ReadByte() != 0)
					{
						throw new PgpException(ErrorDecoding, "Error decoding.");
					}
				}
				remaining = MaxLengthOctets;
			}
			// The sign is taken from the first octet that remains and seeds all high bits. For
			// example, content 80 gives (-1 << 8) | 0x80 = -128.
			value = ((PeekByte() & LongFormFlag) != 0 ? NoValue : 0); //negative
			for (int k = 0; k < remaining; k++)
			{
				value = (value << 8) | ReadByte();
			}
			return value;
		}

		/// <summary>Decodes the unsigned integer at index.</summary>
		/// <param name="index">Position of identifier of unsigned integer.</param>
		/// <returns>Decoded unsigned integer.</returns>
		/// <exception cref="PgpException"></exception>
		internal long ReadUInt32At(int index)
		{
			SkipElements(index);
			ReadHeader();
			int first = PeekByte(); // may be 0 but value may not exceed 0xFFFFFFFF
			// Five octets are allowed only with a leading zero pad. For example, 00 FF FF FF FF
			// gives 4294967295 after the mask.
			if (contentLength > 5 || (contentLength == 5 && first != 0))
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			int value = ((first & LongFormFlag) != 0 ? NoValue : 0); //negative
			for (int k = 0; k < contentLength; k++)
			{
				value = (value << 8) | ReadByte();
			}
			// The mask turns the 32-bit pattern into its unsigned value. For example, -1 becomes
			// 4294967295.
			return value & 0xFFFFFFFFL;
		}

		/// <summary>
		/// Decodes the unsigned integer at index.
		/// </summary>
		/// <returns>Decoded unsigned integer.</returns>
		internal long ReadInt32At(int index)
		{
			SkipElements(index);
			ReadHeader();
			int value = ((PeekByte() & LongFormFlag) != 0 ? NoValue : 0); //negative
			for (int k = 0; k < contentLength; k++)
			{
				value = (value << 8) | ReadByte();
			}
			return value & 0xFFFFFFFFL;
		}

		/// <summary>Decodes the long at index.</summary>
		/// <param name="index">Position of identifier of long.</param>
		/// <returns>Decoded long.</returns>
		/// <exception cref="PgpException"></exception>
		internal long ReadInt64At(int index)
		{
			SkipElements(index);
			ReadHeader();
			int first = PeekByte();
			// Nine octets are allowed only when the first one is a zero pad in front of a 64-bit
			// value.
			if (contentLength > 9 || (contentLength == 9 && first != 0))
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			long value = ((first & LongFormFlag) != 0 ? -1L : 0L); //negative
			for (int k = 0; k < contentLength; k++)
			{
				value = (value << 8) | ReadByte();
			}
			return value;
		}

		/// <summary>
		/// Decodes the content octets of the ASN1-PDU at index.
		/// </summary>
		/// <param name="index">Position of identifier.</param>
		/// <returns>Decoded content octets.</returns>
		/// <exception cref="PgpException"></exception>
		internal byte[] ReadBytesAt(int index)
		{
			SkipElements(index);
			return ReadRawValue();
		}

		/// <summary>
		/// Decodes the content octets of the ASN1-PDU at index if present.
		/// </summary>
		/// <param name="index">Position of identifier.</param>
		/// <param name="errorCode">Error code that means the ASN1-PDU is not present.</param>
		/// <returns>
		/// Decoded content octets or <tt>null</tt> if the ASN1-PDU was not present.
		/// </returns>
		internal byte[] TryReadBytesAt(int index, int errorCode)
		{
			try
			{
				SkipElements(index);
				if (readOffset >= dataLength)
				{
					return null;
				}
				return ReadRawValue();
			}
			catch (PgpException ex)
			{
				if (ex.GetErrorCode() != errorCode)
				{
					throw ex;
				}
			}
			return null;
		}

		/// <summary>
		/// Decodes the content of the ASN1-PDU as new decoder dependent of this one.
		/// 
		/// <para>Is used for decoding constructed types.</para>
		/// </summary>
		/// <returns>
		/// New decoder containing the contents of the ASN1-PDU.
		/// </returns>
		protected internal BerCodec CreateSubBuffer()
		{
			ReadHeader();
			BerCodec sub = null;
			sub = new BerCodec(data, tagByte, this);
			// The sub-decoder starts at the first content octet of this element. For definite
			// length it ends where the content ends. For indefinite length it may read to the end
			// of the data and stops at end-of-contents.
			sub.readOffset = readOffset; //decoding start on first byte of current ASN1-PDU
			if (!isIndefinite)
			{
				sub.dataLength = readOffset + contentLength;
			}
			return sub;
		}

		/// <summary>Decodes the end-of-contents octets at the end of an indefinite length constructed type.</summary>
		protected internal void SkipEndOfContent()
		{
			if (!IsAtEnd())
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			if (inheritsIndefinite)
			{
				// Two octets are skipped here: the zero tag and the zero length of the
				// end-of-contents marker.
				readOffset += 2; //skip the end contents of the constructed type
			}
			if (parent != null)
			{
				// The parent resumes right after the constructed element that was just read.
				parent.readOffset = readOffset; //continue decoding after the constructed type
			}
		}

		/// <summary>
		/// Decodes the octets of the octet string (either primitive or constructed form
		/// with definite or indefinite length).
		/// </summary>
		/// <returns>Decoded octet string.</returns>
		internal byte[] ReadRawValue()
		{
			ReadHeader();
			byte[] content;
			if (!isIndefinite)
			{
				// A definite length that runs past the data is reported as missing data rather
				// than a decoding error.
				if (readOffset + contentLength > data.Length)
				{
					throw new PgpException(ErrorNoMoreData, "No more data.");
				}
				content = new byte[contentLength];
				SystemUtils.CopyElements(data, readOffset, content, 0, contentLength);
				readOffset += contentLength;
				return content;
			}
			if ((tagByte | ConstructedFlag) == 0)
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			// constructed form with indefinite length: the primitive parts are collected
			readOffset -= 2; // back to indefinite length length field
			BerCodec contentDecoder = CreateSubBuffer();
			ByteBuffer2 collected = new ByteBuffer2();
			// Each inner segment is read as an octet string, and their contents are joined in
			// order.
			while (!contentDecoder.IsAtEnd())
			{
				collected.Append(contentDecoder.ReadRawValue());
			}
			contentDecoder.SkipEndOfContent(); // skip the end contents of the constructed form
			return collected.ToByteArray();
		}

		/// <summary>
		/// Decodes the IP address at index.
		/// </summary>
		/// <param name="index">Position of identifier of ip address.</param>
		/// <returns>Decoded IP address.</returns>
		/// <exception cref="PgpException"></exception>
		internal string ReadIPv4AddressAt(int index)
		{ 
			byte[] bytes = this.ReadBytesAt(index);
			if (bytes.Length != 4)
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			return (bytes[0]&0xFF).ToString() + "." + (bytes[1] & 0xFF).ToString() + "." + (bytes[2] & 0xFF).ToString() + "." + (bytes[3] & 0xFF).ToString();
		}

		/// <summary>
		/// Decodes the octets of the bit string.
		/// </summary>
		/// <returns>Decoded bit string without leading information octet.</returns>
		internal byte[] ReadBitStringBytes()
		{
			byte[] content = ReadRawValue(); // leading octet holds the number of unused bits
			// The first octet must give 0 to 7 unused bits. For example, content 03 A8 returns the
			// single octet A8.
			if ((contentLength == 0) || (content[0] > 7))
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			// A bit string made of only the count octet yields an empty array.
			if (content.Length == 1)
			{
				return SecurityProvider.EmptyBytes;
			}
			// copy without leading information octet
			byte[] bits = new byte[content.Length - 1];
			SystemUtils.CopyElements(content, 1, bits, 0, bits.Length);
			return bits;
		}

		/// <summary>
		/// Decodes the object identifier at index.
		/// </summary>
		/// <param name="index">Position of identifier of object identifier.</param>
		/// <returns>Decoded object identifier.</returns>
		/// <exception cref="PgpException"></exception>
		internal int[] ReadObjectIdArcsAt(int index)
		{
			SkipElements(index);
			return ReadObjectIdArcs();
		}

		/// <summary>
		/// Decodes the object identifier and returns it as human-readable String.
		/// </summary>
		/// <returns>human-readable String decoded object identifier.</returns>
		internal string ReadObjectIdString()
		{
			return FormatObjectId(ReadObjectIdArcs());
		}

		/// <summary>Decodes the object identifier of the current ASN1-PDU.</summary>
		/// <returns>Decoded object identifier arcs.</returns>
		/// <exception cref="PgpException"></exception>
		internal int[] ReadObjectIdArcs()
		{
			int arc;
			int count = 1;
			// Slot 0 stays free, because the first subidentifier is split into two arcs at the
			// end. The fixed capacity limits the total to MaxArcCount arcs.
			int[] arcs = new int[MaxArcCount];
			ReadHeader();
			if (contentLength == 0)
			{
				// Empty content decodes to the single arc 0.
				return new int[1];
			}
			int remaining = contentLength;
			while (remaining > 0)
			{
				arc = 0;
				int octet;
				do
				{
					octet = ReadByte();
					// If any of the top seven bits is set, the next 7-bit shift would overflow 32
					// bits, so the value is rejected before shifting.
					if ((arc & 0xFE000000L) != 0)
					{
						throw new PgpException(ErrorDecoding, "Error decoding: subidentifier too long.");
					}
					arc = (arc << 7) + (octet & 0x7F);
					remaining--;
				}
				while ((octet & LongFormFlag) != 0);
				if (count == MaxArcCount)
				{
					throw new PgpException(ErrorDecoding, "Error decoding: MaxObjID value " + "(" + MaxArcCount.ToString() + ")" + " has been reached.");
				}
				arcs[count++] = arc;
			}
			// adjust size
			int[] result = new int[count];
			SystemUtils.CopyElements(arcs, 0, result, 0, count);
			// The first subidentifier holds two arcs as 40 * first + second. For example, 42
			// becomes 1 and 2, so 2A 86 48 decodes to 1.2.840. From 80 on the first arc is 2.
			arc = result[1];
			result[0] = arc < 80 ? arc / 40 : 2;
			result[1] = arc < 80 ? arc % 40 : arc - 80;
			return result;
		}

		/// <returns>Human-readable String decoded object identifier.</returns>
		internal string ReadObjectIdStringAt(int index)
		{
			return FormatObjectId(ReadObjectIdArcsAt(index));
		}

		/// <summary>
		/// Checks the current identifier field and decodes the NULL.
		/// </summary>
		/// <exception cref="PgpException"></exception>
		internal void ReadNull()
		{
			ReadHeader();
			if (contentLength != 0)
			{
				throw new PgpException(ErrorDecoding, "Error decoding: malformed NULL.");
			}
		}

		/// <summary>Returns the identifier octet at index without consuming it.</summary>
		/// <param name="index">Position of identifier.</param>
		/// <returns>Identifier octet.</returns>
		/// <exception cref="PgpException"></exception>
		internal int PeekByteAt(int index)
		{
			SkipElements(index);
			return PeekByte();
		}

		/// <summary>Returns the current octet.</summary>
		/// <returns>Current octet or -1 if there is none.</returns>
		internal int TryPeekByte()
		{
			try
			{
				return PeekByte();
			}
			catch (PgpException)
			{
			}
			return -1;
		}

		/// <summary>Decodes the identifier field and then decodes the content length field.</summary>
		/// <exception cref="PgpException"></exception>
		internal void ReadHeader()
		{
			tagByte = ReadByte();
			// decode the first octet of the identifier field
			if ((tagByte & TagMask) == TagMask)
			{
				throw new PgpException(ErrorUnsupportedVersion, "Unsupported version.");
			}
			ReadLength();
		}

		/// <summary>Decodes the content length field.</summary>
		/// <exception cref="PgpException"></exception>
		internal void ReadLength()
		{
			int lengthField = ReadByte(); // decode the first octet of the content length field
			// End-of-contents is detected when both the tag and the length octet are zero,
			// ignoring bit 5. In that case no length is read.
			isEndOfContent = ((tagByte & ~(1 << 5)) == 0) && ((lengthField & ~(1 << 5)) == 0);
			if (isEndOfContent)
			{
				return;
			}
			if ((lengthField & LongFormFlag) > 0)
			{ // 1 = long form
				// The low seven bits give the number of length octets, and zero means indefinite.
				// For example, 82 01 00 gives a length of 256.
				lengthField = (byte)(lengthField & ~LongFormFlag);
				isIndefinite = (lengthField == 0);
				if (isIndefinite)
				{
					return;
				}
				if (lengthField > MaxLengthOctets)
				{ //length must not exceed number of octets for representing an int
					throw new PgpException(ErrorDecoding, "Error decoding.");
				}
				contentLength = 0;
				for (int k = 0; k < lengthField; k++)
				{
					contentLength = (contentLength << 8) | (ReadByte());
				}
			}
			else
			{ // 0 = short definite form
				isIndefinite = false;
				contentLength = lengthField;
			}
			// Four length octets with the top bit set overflow into a negative int and are
			// rejected.
			if (contentLength < 0)
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
		}

		/// <summary>
		/// Returns the current octet without changing the position.
		/// </summary>
		/// <returns>Current octet.</returns>
		protected internal int PeekByte()
		{
			if (readOffset < dataLength)
			{
				return data[readOffset] & 0xFF; //& 0xFF to convert to unsigned int
			}
			throw new PgpException(ErrorNoMoreData, "No more data.");
		}

		/// <returns>Current position within the stream.</returns>
		internal int GetOffset()
		{
			return readOffset;
		}

		/// <returns>Current octet and increments the position.</returns>
		/// <exception cref="PgpException"></exception>
		internal int ReadByte()
		{
			if (readOffset < dataLength)
			{
				return data[readOffset++] & 0xFF; //& 0xFF to convert to unsigned
			}
			throw new PgpException(ErrorNoMoreData, "No more data.");
		}

		/// <summary>Points to the field with the indexth identifier.</summary>
		/// <param name="index">Position of the identifier in the stream.</param>
		/// <exception cref="PgpException"></exception>
		internal void SkipElements(int index)
		{
			// Requests for a lower index restart from element 0. Increasing indexes continue from
			// the cached position.
			if (index < currentIndex)
			{ //if calls are not sequential start at beginning
				currentIndex = indexOffset = 0;
			}
			readOffset = indexOffset;
			while (currentIndex < index)
			{
				//sequential from last position
				ReadHeader();
				// Skipping relies on contentLength, so each skipped element needs a definite
				// length.
				readOffset += contentLength; //skip contents
				currentIndex++;
			}
			indexOffset = readOffset; //store the position of the identifier
		}

		internal BerCodec()
		{
			output = new MemoryOutputStream();
		}

		/// <param name="text">String of integer values seperated by "."</param>
		/// <returns>Decoded object identifier.</returns>
		internal static int[] ParseObjectIdText(string text)
		{
			int[] result = new int[MaxArcCount];
			int count = 0, start = 0, end = 0, last = text.Length;
			while (end < last)
			{
				start = end;
				// Any run of non-digits separates arcs. For example, "1.2.840" and "1 2 840" both
				// give [1, 2, 840].
				for (; ((start < last) && !(char.IsDigit((text[start])))); start++)
				{
				}
				end = start;
				for (; ((end < last) && (char.IsDigit((text[end])))); end++)
				{
				}
				if (start != end)
				{
					// The value is parsed as a long and then truncated to 32 bits. More than
					// MaxArcCount arcs overflow the fixed array.
					result[count++] = (int)(long.Parse(StringHelper.Substring(text, start, end)));
				}
			}
			int[] arcs = new int[count];
			SystemUtils.CopyElements(result, 0, arcs, 0, count);
			return arcs;
		}

		internal void SetPendingTag(int tag)
		{
			pendingTag = tag;
		}

		internal void WriteEncodedPart(EncodedPart part)
		{
			if (part.PrefixLength > 0)
			{
				// The prefix length is recorded relative to the start of this encoder's output, so
				// the offset of what was already written is added.
				prefixLength = part.PrefixLength + ((int)(output.GetLength()));
			}
			try
			{
				output.kG(part.Bytes);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		internal void WriteRaw(byte[] bytes)
		{
			try
			{
				output.kG(bytes);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		internal void WriteOctetString(byte[] bytes)
		{
			WriteTaggedBytes(bytes, TagOctetString);
		}

		internal void WriteInteger(int value)
		{
			WriteIntegerValue(value, TagInteger);
		}

		internal void WriteConstructedInteger(int tag, int value)
		{
			BeginConstructed(tag);
			WriteInteger(value);
			EndConstructed();
		}

		internal void WriteUnsigned(int value)
		{
			this.WriteUnsignedWithTag(value, TagInteger);
		}

		internal void WriteLong(long value)
		{
			WriteLongWithTag(value, TagInteger);
		}

		internal void WriteBoolWithTag(bool value, int tag)
		{
			try
			{
				WriteHeader(output, tag, 1);
				// TRUE is written as FF and FALSE as 00, always as one content octet.
				output.kG((value ? 255 : 0));
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		internal void WriteBool(bool value)
		{
			WriteBoolWithTag(value, TagBoolean);
		}

		internal void WriteTaggedBool(int tag, bool value)
		{
			BeginConstructed(tag);
			WriteBool(value);
			EndConstructed();
		}

		internal void WriteIntegerWithTag(int value, int tag)
		{
			WriteIntegerValue(value, tag);
		}

		internal void WriteEnumerated(int value)
		{
			this.WriteUnsignedWithTag(value, TagEnumerated);
		}

		internal void WriteBytesWithTag(byte[] bytes, int tag)
		{
			WriteTaggedBytes(bytes, tag);
		}

		internal void WriteOctetBytes(byte[] bytes)
		{
			WriteTaggedBytes(bytes, TagOctetString);
		}

		internal void WriteIpAddress(string address)
		{
			WriteIpAddressWithTag(address, TagOctetString);
		}

		internal void WriteNull()
		{
			WriteEmptyWithTag(TagNull);
		}

		internal void WriteObjectIdText(string text, int tag)
		{
			EncodeObjectId(ParseObjectIdText(text), tag);
		}

		internal void WriteObjectId(string text)
		{
			EncodeObjectId(ParseObjectIdText(text), TagObjectId);
		}

		internal void SetSequenceTag()
		{
			// This is 0x30: SEQUENCE (16) with the constructed bit 0x20.
			pendingTag = 48;
		}

		internal void SetSetTag()
		{
			// This is 0x31: SET (17) with the constructed bit 0x20.
			pendingTag = 49;
		}

		internal void WriteIntegerValue(int value, int tag)
		{
			uint mask = 0xFF800000;
			int byteCount = IntegerSize;
			// A leading octet is dropped while the top nine bits are all zeros or all ones, since
			// it adds no value or sign. For example, 127 gives 7F, 128 gives 00 80, and -1 gives
			// FF.
			for (; (((value & mask) == 0) || ((value & mask) == mask)) && byteCount > 1; byteCount--, value <<= 8)
			{
			}
			try
			{
				WriteHeader(output, tag, byteCount);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
			mask = 0xFF000000;
			for (; byteCount > 0; byteCount--)
			{
				// The octets are written from the top byte of the shifted value. At least one
				// octet is always written.
				output.kG((int)((byte)((value & mask) >> 24)));
				value <<= 8;
			}
		}

		internal void WriteUnsignedWithTag(int value, int tag)
		{
			bool pad = false;
			int byteCount = IntegerSize;
			uint mask = 0xFF000000;
			// If the top bit of the highest octet is set, a zero octet is added so the value reads
			// as positive. For example, 0x80000000 gives 00 80 00 00 00.
			if (((((value & mask) >> 24) & LongFormFlag) != 0))
			{
				pad = true;
				byteCount += 1;
			}
			mask = 0xFF800000;
			// Only leading zero octets are stripped here, never leading FF. For example, 200 gives
			// 00 C8.
			for (; (value & mask) == 0 && byteCount > 1; byteCount--, value <<= 8)
			{
			}
			try
			{
				WriteHeader(output, tag, byteCount);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
			if (pad)
			{
				output.kG(0);
				byteCount -= 1;
			}
			mask = 0xFF000000;
			for (; byteCount > 0; byteCount--)
			{
				output.kG((int)((byte)((value & mask) >> 24)));
				value <<= 8;
			}
		}

		internal void WriteLongWithTag(long value, int tag)
		{
			bool pad = false;
			// Longs are never shortened: they always take 8 octets, or 9 when padded. For example,
			// 1 gives seven 00 octets followed by 01.
			int byteCount = LongSize;
			uint low = (uint)(value & 0xFFFFFFFFL);
			uint high = (uint)(value >> 32);
			uint mask = 0xFF000000;
			if (((((high & mask) >> 24) & LongFormFlag) > 0))
			{
				pad = true;
				byteCount += 1;
			}
			try
			{
				WriteHeader(output, tag, byteCount);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
			if (pad)
			{
				output.kG(0);
				byteCount -= 1;
			}
			while (byteCount > 0)
			{
				output.kG((int)((byte)((high & mask) >> 24)));
				// The low word shifts into the high word, so the 64 bits come out as one
				// big-endian sequence.
				high = ((high << 8) | ((low & mask) >> 24));
				low <<= 8;
				byteCount -= 1;
			}
		}

		internal void WriteTaggedBytes(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new PgpException(ErrorEncoding, "Error encoding.");
			}
			try
			{
				WriteHeader(output, tag, bytes.Length);
				output.kG(bytes);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		internal void WriteIntegerBytes(byte[] bytes)
		{
			WriteIntegerBytesWithTag(bytes, TagInteger);
		}

		internal void WriteIntegerBytesWithTag(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new PgpException(ErrorEncoding, "Error encoding.");
			}
			// A zero pad is added only for two or more octets with the top bit set. A single octet
			// such as 80 is written as it is.
			bool pad = ((bytes.Length > 1) && (!(((bytes[0] & 0xFF) < LongFormFlag))));
			try
			{
				// "If [the integer] is to be encoded in a form having a high-order
				// bit set to one, then an octet containing all zero bits" (8.3.2)
				WriteHeader(output, tag, bytes.Length + (pad ? 1 : 0));
				if (pad)
				{
					output.kG(0);
				}
				output.kG(bytes);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		internal void WriteUnsignedBytes(byte[] bytes, int tag)
		{
			if ((bytes == null) || (bytes.Length == 0))
			{
				throw new PgpException(ErrorEncoding, "Error encoding.");
			}
			// A zero octet is always put in front, so the bytes read as a non-negative integer
			// even when the first is below 0x80.
			byte[] buffer = new byte[1 + bytes.Length];
			buffer[0] = 0;
			SystemUtils.CopyElements(bytes, 0, buffer, 1, bytes.Length);
			WriteTaggedBytes(buffer, tag);
		}

		internal void WriteBitStringBytes(byte[] bytes, int tag)
		{
			// The caller supplies the unused-bits octet first, and it must be 0 to 7.
			if ((bytes == null) || (bytes.Length == 0) || (bytes[0] > 7))
			{
				throw new PgpException(ErrorEncoding, "Error encoding.");
			}
			WriteTaggedBytes(bytes, tag);
		}

		internal void WriteIpAddressWithTag(string address, int tag)
		{
			try
			{
				WriteTaggedBytes(IpAddressCodec.GetAddressBytes(IpAddressCodec.Resolve(address)), tag);
			}
			catch (IpAddressException)
			{
				throw new PgpException(ErrorEncoding, "Error encoding: IPAddress not known.");
			}
		}

		internal void WriteEmptyWithTag(int tag)
		{
			try
			{
				WriteHeader(output, tag, 0);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		private void EncodeObjectId(int[] arcs, int tag)
		{
			int length = arcs.Length;
			int i = 0; // counter
			uint subidentifier, mask, result;
			int shift, bits;
			MemoryOutputStream osEncoder = new MemoryOutputStream();
			// With fewer than two arcs, a single 00 octet is written first and encoding continues
			// after the first arc.
			if (length < 2)
			{
				osEncoder.kG(0);
				i++;
			}
			else
			{
				// The first two arcs share one subidentifier as 40 * first + second. For example,
				// 1.2 gives 2A.
				i += 1;
			}
			while (i < length)
			{
				subidentifier = (uint)(i == 1 ? 40 * arcs[0] + arcs[i++] : arcs[i++]);
				if ((0 <= subidentifier) && (subidentifier < 127))
				{
					osEncoder.WriteByte((long)subidentifier);
				}
				else
				{
					mask = 127;
					shift = 0;
					result = 127;
					bits = 0;
					// This finds the highest 7-bit group that holds a set bit, along with its
					// shift.
					for (; result != 0; result <<= 7, bits += 7)
					{
						if ((subidentifier & result) != 0)
						{
							mask = result;
							shift = bits;
						}
					}
					for (; ((int)mask) != 0x7F; mask >>= 7, shift -= 7)
					{
						// At 28 bits, 127 << 28 keeps only four bits (F0000000). Shifting that
						// right gives 01E00000, so the full 7-bit group 0FE00000 is restored here.
						if (mask == 0x01E00000)
						{
							mask = 0x0FE00000; // mask possibly wrapped around
						}
						// Every group except the last carries the continuation bit. For example,
						// 840 gives 86 48.
						osEncoder.WriteByte((long)(((subidentifier & mask) >> shift) | 0x80));
					}
					osEncoder.WriteByte((long)(subidentifier & mask));
				}
			}
			byte[] contents = osEncoder.ToArray();
			try
			{
				WriteHeader(output, tag, contents.Length);
				output.kG(contents);
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Appends the encoding of another encoder, with its tag if it has one.
		/// </summary>
		/// <param name="input">Encoder containing its encoded data to be written.</param>
		internal void WriteBuffer(BerCodec input)
		{
			try
			{
				if (input.pendingTag != 0)
				{
					// The inner output is wrapped in a definite-length header using the inner
					// encoder's pending tag. With no tag, it is appended as it is.
					WriteHeader(output, input.pendingTag, (int)input.output.GetLength());
				}
				output.kG(input.output.ToArray()); // append the already encoded data
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
		}

		private static void WriteHeader(MemoryOutputStream stream, int tag, int length)
		{
			stream.kG(tag);
			WriteLengthField(stream, length);
		}

		private static void WriteIndefiniteHeader(MemoryOutputStream stream, int tag)
		{
			stream.kG(tag);
			stream.kG(LongFormFlag); //long form with zero length: indefinite length
		}

		private static void WriteLengthField(MemoryOutputStream stream, int length)
		{
			// Lengths below 128 use one octet. Otherwise the fewest big-endian octets are used.
			// For example, 300 gives 82 01 2C.
			if (length < LongFormFlag)
			{
				stream.kG(length);
			}
			else
			{
				int len = 0;
				for (int i = 0; i < IntegerSize; i++)
				{
					if (((length >> (8 * i)) != 0))
					{
						len = i + 1;
					}
				}
				stream.kG((len | LongFormFlag));
				for (int j = len; j > 0; j--)
				{
					stream.kG((length >> (8 * (j - 1))) & 0xFF);
				}
			}
		}

		/// <returns>Whether definite length encoding is used.</returns>
		internal bool IsDefiniteLengthMode()
		{
			return useDefiniteLength;
		}

		/// <param name="definite">Whether definite length encoding is used.</param>
		internal void SetDefiniteLengthMode(bool definite)
		{
			useDefiniteLength = definite;
		}

		/// <returns>
		/// Encoded octets of the encoder.
		/// </returns>
		internal byte[] GetEncodedBytes()
		{
			return EncodeToPart().Bytes;
		}

		/// <returns>Encoded part with encoding and prefix length information.</returns>
		internal EncodedPart EncodeToPart()
		{
			EncodedPart part = new EncodedPart();
			if (pendingTag != 0)
			{ // the tag has to be written first
				MemoryOutputStream tagged = new MemoryOutputStream();
				try
				{
					// Indefinite form is used when a nested part was indefinite or definite mode
					// is off. The two header octets are added to the prefix length.
					if ((prefixLength > 0) || (!useDefiniteLength))
					{ // indefinite length encoding
						WriteIndefiniteHeader(tagged, pendingTag);
						part.PrefixLength = (prefixLength + 2);
					}
					else
					{ // definite length encoding
						WriteHeader(tagged, pendingTag, (int)output.GetLength()); // then write id tag, len
					}
					tagged.kG(output.ToArray()); // then write content
					if (part.PrefixLength != 0)
					{ // indefinite length encoding
						// Indefinite content is closed by the two zero end-of-contents octets.
						tagged.kG(new byte[2]); // end-of-contents octets = 2 bytes
					}
					part.Bytes = tagged.ToArray();
				}
				catch (System.IO.IOException ex)
				{
					throw new PgpException(ex);
				}
			}
			else
			{ // raw data written to the encoder
				// Without a pending tag, the output goes out unwrapped and keeps the recorded
				// prefix length.
				part.Bytes = output.ToArray();
				part.PrefixLength = prefixLength;
			}
			return part;
		}

		/// <summary>
		/// Checks whether the array holds exactly one complete ASN.1 element.
		/// </summary>
		/// <param name="stream">Input array to be validated.</param>
		/// <returns>Whether the array is valid.</returns>
		public static bool IsCompleteEncoding(byte[] stream)
		{
			return IsCompleteEncodingChecked(stream, false);
		}

		/// <summary>
		/// Checks the validity of an stream ASN.1 structure
		/// <para>
		/// Stream can contain
		/// <ul>
		/// <li><code>Simple Tag/Length/Value structure</code></li>
		/// <li><code>Complex Constructed Tag</code> which
		/// includes other Tags that also need validation</li>
		/// </ul>
		/// </para>
		/// </summary>
		/// <param name="stream">stream to check for ASN.1 validity.</param>
		/// <param name="allowLonger">
		/// <tt>true</tt> Allows the stream to hold more bytes than the element needs.
		/// </param>
		/// <returns>
		/// <tt>true</tt> if the stream forms a valid
		/// ASN.1 structure. <tt>false</tt> otherwise.
		/// </returns>
		public static bool IsCompleteEncodingChecked(byte[] stream, bool allowLonger)
		{

			int start = 0;                    // current position in the stream

			// Fewer than two bytes never form an element, so the result is false.
			int streamLength = stream.Length;		// Length of Stream

			int[] tag = new int[1];             // first octet identifier
			int[] contentStart = new int[1];    // position of contents
			int[] contentEnd = new int[1];      // position after contents
			int[] tagPosition = new int[1];     // position of tag
			int[] end = new int[1];             // position after the element

			if (!ScanElement(stream, start, streamLength, tag, contentStart, contentEnd, tagPosition, end))
			{
				return false;
			}

			if (allowLonger)
			{
				// The element must start at offset 0. Without allowLonger it must also end exactly
				// at the last byte.
				return ((tagPosition[0] == start) && (end[0] <= streamLength));
			}
			else
			{
				// If no extra length is allowed we invalidate Streams that are longer than the element.
				return ((tagPosition[0] == start) && (end[0] == streamLength));
			}
		}

		/// <summary>
		/// Scans one element starting at the given position.
		/// </summary>
		private static bool ScanElement(byte[] stream, int start, int limit, int[] tag, int[] contentStart, int[] contentEnd, int[] tagPosition, int[] end)
		{
			int i = start; // current id index
			// The tag and the first length octet must both lie within the limit.
			if (i < 0 || limit > stream.Length || limit - i < 2)
			{ // identifier and first length octet must be present
				return false;
			}
			int length = 0; // length value of id.  
			bool indefiniteform = false;
			tagPosition[0] = i;
			tag[0] = (stream[i++]) & 0xFF;                                // first octet identifier                  
			int cld = (stream[i++]) & 0xFF;                             // first octet content length field (helps to decide next steps)
			// A 00 00 pair is accepted as a two-octet end-of-contents element with no content.
			if (tag[0] == 0 && cld == 0)
			{                           // if all zero, skip rest, because there is no content then
				contentStart[0] = i;
				contentEnd[0] = i;
				end[0] = i;
				return true;
			}
			if ((cld & LongFormFlag) > 0)
			{
				cld = (ushort)(cld & ~LongFormFlag);                      // indicates long form
				if (cld > MaxLengthOctets)
				{                                        // length must not exceed number of octets for representing an int
					return false;
				}
				if (cld == 0)
				{                                     // determine length
					indefiniteform = true;
				}
				else
				{
					// Long-form length octets must lie inside the limit before they are read.
					if (cld > limit - i)
					{ // length octets must be present
						return false;
					}
					for (int j = 0; (j < cld); j++)
					{
						length = (length << 8) | (((stream[i++]) & 0xFF));
					}
				}
			}
			else
			{
				length = cld;                                       // indicated short definite form
			}
			if (length < 0)
			{
				return false;
			}
			contentStart[0] = i; // contents field position

			if (indefiniteform)
			{
				if ((tag[0] & ConstructedFlag) == ConstructedFlag)
				{                   // indefinite form only for constructed type 
					int[] childTag = new int[1];
					int[] childContentStart = new int[1];
					int[] childContentEnd = new int[1];
					int[] childTagPosition = new int[1];
					int[] childEnd = new int[1];
					// Children are scanned until a 00 00 marker is found. If no marker appears
					// before the limit, or a child is malformed, the result is false.
					for (int pos = i, len = limit; ((pos < len) && (ScanElement(stream, pos, len, childTag, childContentStart, childContentEnd, childTagPosition, childEnd))); pos = childEnd[0])
					{
						if ((childTag[0] == 0) && ((childEnd[0] - childTagPosition[0]) == 2))
						{ // end-of-contents of the constructed type (tag must be zero and length 0)
							// The content ends before the marker, and the element ends after it.
							contentEnd[0] = childEnd[0] - 2;
							end[0] = childEnd[0];
							return true;
						}
					}
					return false;
				}
				// primitive type in indefinite form: search the end-of-contents octets
				for (int pos = i; pos < limit - 1; pos++)
				{
					byte idOctet = stream[pos];
					byte cdlOctet = stream[pos + 1];
					if (((idOctet & ~((1 << 5))) == 0) && ((cdlOctet & ~(1 << 5)) == 0))
					{
						contentEnd[0] = pos; // position after the contents
						end[0] = pos + 2; // position after the end-of-contents octets
						return true;
					}
				}
				return false;
			}

			// The declared length must fit between the content start and the limit.
			if (length <= limit - i) // the length may claim more than is available
			{
				contentEnd[0] = i + length; // position after the contents
				end[0] = i + length; // position after the element
				return true;
			}
			// wrong length
			return false;
		}

		/// <summary>
		/// Validates the current element and splits a constructed element into its children.
		/// </summary>
		/// <exception cref="PgpException"></exception>
		public void ParseChildren()
		{
			int[] tag = new int[1]; // first octet identifier
			int[] contentStart = new int[1]; // position of contents
			int[] contentEnd = new int[1]; // position after contents
			int[] tagPosition = new int[1]; // position of tag
			int[] end = new int[1]; // position after the element
			// The remaining data must hold exactly one element. Trailing bytes cause an error.
			if (!ScanChild(readOffset, dataLength, tag, contentStart, contentEnd, tagPosition, end))
			{
				throw new PgpException(ErrorDecoding, "No more data.");
			}
			if (end[0] != dataLength)
			{
				throw new PgpException(ErrorDecoding, "Too much data.");
			}
			tagByte = tag[0];
			if ((tagByte & ConstructedFlag) == ConstructedFlag)
			{ // decompose Constructed Type
				children = new ObjectList();
				int pos = contentStart[0], len = contentEnd[0];
				while (pos < len)
				{
					if (!ScanChild(pos, len, tag, contentStart, contentEnd, tagPosition, end))
					{
						throw new PgpException(ErrorDecoding, "No more data.");
					}
					// Each child gets its own copy of its whole encoding, tag included. The
					// parent's array is not shared.
					BerCodec child = new BerCodec(
						StringHelper.CopyRange(data, tagPosition[0], end[0] - tagPosition[0])
					);
					child.tagByte = tag[0];
					children.Add(child);
					pos = end[0];
				}
			}
		}

		/// <summary>
		/// Validates the current element and all elements nested in it.
		/// </summary>
		/// <exception cref="PgpException"></exception>
		public void ParseRecursively()
		{
			// Every level is checked before its children are parsed. The first malformed element
			// throws.
			ParseChildren();
			for (int pos = 0; pos < GetChildCount(); pos++)
			{
				GetChild(pos).ParseRecursively();
			}
		}

		/// <returns>Number of children.</returns>
		public int GetChildCount()
		{
			if (children != null)
			{
				return children.GetCount();
			}
			return 0;
		}

		/// <param name="index">int index.</param>
		/// <returns>Decoder of the child.</returns>
		public BerCodec GetChild(int index)
		{
			// This is only valid after ParseChildren found a constructed element.
			return (BerCodec)children.Get(index);
		}

		/// <summary>Searches the children for an identifier.</summary>
		/// <param name="tag">int identifier.</param>
		/// <returns>Decoder of the child.</returns>
		public BerCodec FindChildByTag(int tag)
		{
			for (int i = 0; i < GetChildCount(); i++)
			{
				if (GetChild(i).GetTagByte() == tag)
				{
					return GetChild(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Scans one element of the data starting at the given position.
		/// </summary>
		private bool ScanChild(int start, int limit, int[] tag, int[] contentStart, int[] contentEnd, int[] tagPosition, int[] end)
		{
			int i = start; // current id index
			if (i < 0 || limit > data.Length || limit - i < 2)
			{ // identifier and first length octet must be present
				return false;
			}
			int length = 0; // length value of id.  
			bool indefiniteform = false;
			tagPosition[0] = i;
			tag[0] = (data[i++]) & 0xFF; // first octet identifier                  
			int cld = (data[i++]) & 0xFF; // first octet content length field (helps to decide next steps)
			if (tag[0] == 0 && cld == 0)
			{ // if all zero, skip rest, because there is no content then
				contentStart[0] = i;
				contentEnd[0] = i;
				end[0] = i;
				return true;
			}
			if ((cld & LongFormFlag) > 0)
			{ // indicates long form
				cld = (byte) (cld & ~LongFormFlag);
				if (cld > MaxLengthOctets)
				{ // length must not exceed number of octets for representing an int
					// Unlike ScanElement, malformed length fields throw here instead of returning
					// false.
					throw new PgpException(ErrorDecoding, "Error decoding.");
				}
				if (cld == 0)
				{ // determine length
					indefiniteform = true;
				}
				else
				{
					if (cld > limit - i)
					{ // length octets must be present
						return false;
					}
					for (int j = 0; j < cld; j++)
					{
						length = (length << 8) | (((data[i++]) & 0xFF));
					}
				}
			}
			else
			{
				length = cld; // indicated short definite form
			}
			if (length < 0)
			{
				throw new PgpException(ErrorDecoding, "Error decoding.");
			}
			contentStart[0] = i;// contents field position
			if (indefiniteform)
			{
				if ((tag[0] & ConstructedFlag) == ConstructedFlag) // indefinite form only for constructed type
				{
					int[] childTag = new int[1];
					int[] childContentStart = new int[1];
					int[] childContentEnd = new int[1];
					int[] childTagPosition = new int[1];
					int[] childEnd = new int[1];
					for (int pos = i, len = limit; pos < len && ScanChild(pos, len, childTag, childContentStart, childContentEnd, childTagPosition, childEnd); pos = childEnd[0])
					{
						if (childTag[0] == 0 && (childEnd[0] - childTagPosition[0]) == 2)
						{ // end-of-contents of the constructed type (tag must be zero and length 0)
							contentEnd[0] = childEnd[0] - 2;
							end[0] = childEnd[0];
							return true;
						}
					}
					return false;
				}
				// primitive type in indefinite form: search the end-of-contents octets
				for (int pos = i; pos < limit - 1; pos++)
				{
					byte idOctet = data[pos];
					byte cdlOctet = data[pos + 1];
					if (((idOctet & ~((1 << 5))) == 0) && ((cdlOctet & ~(1 << 5)) == 0))
					{
						contentEnd[0] = pos; // position after the contents
						end[0] = pos + 2; // position after the end-of-contents octets
						return true;
					}
				}
				return false;
			}
			if (length <= limit - i)
			{ // the length may claim more than is available
				contentEnd[0] = i + length; // position after the contents
				end[0] = i + length; // position after the element
				return true;
			}
			// wrong length
			return false;
		}

		/// <param name="tag">Tag number for this constructed type</param>
		public void BeginConstructed(int tag)
		{
			// The offset of the tag is stacked so that EndConstructedMode can fill in the length
			// later. Constructed elements nest like brackets, and the innermost must end first.
			PushLengthPosition((int)output.GetLength()); // the length is not known yet
			try
			{
				// 0x80 is a placeholder. It stays as the indefinite marker or is replaced by the
				// real length.
				output.kG(new byte[] { (byte)tag, LongFormFlag }); // length 0x80 (indefinite) until the type is ended
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex);
			}
		}

		public void EndConstructed()
		{
			EndConstructedMode(false);
		}

		public void EndConstructedMode(bool indefinite)
		{
			int lengthPosition = PopLengthPosition();
			if (indefinite) // indefinite for constructed types
			{
				try
				{
					// In indefinite mode the 0x80 placeholder stays, and 00 00 closes the content.
					output.kG(new byte[2]); // 2 end-of-content octets
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex);
				}
			}
			else
			{ // go back and put the length field in
				// The content starts two octets after the tag, right after the placeholder.
				int contentStart = lengthPosition + 2;
				int contentSize = (int)output.GetLength() - contentStart;
				byte[] old = output.ToArray();
				if (contentSize < LongFormFlag)
				{ // 1 byte
					// Short lengths fit into the placeholder octet itself.
					old[lengthPosition + 1] = (byte)contentSize;
				}
				else
				{ // 2-5 bytes
					byte[] lengthBytes = new byte[4];
					int byteCount = 0;
					// The length is split into big-endian octets, filled from the end of the
					// four-octet buffer.
					while (contentSize > 0)
					{
						lengthBytes[3 - byteCount] = (byte)(contentSize & 0xFF);
						contentSize >>= 8;
						byteCount++;
					}
					// The placeholder becomes the long-form count. For example, 200 content octets
					// turn 80 into 81, and C8 is inserted after it.
					old[lengthPosition + 1] = (byte)(byteCount | LongFormFlag);
					byte[] expanded = new byte[old.Length + byteCount];
					// copy over other encodings that happened before this type was built
					SystemUtils.CopyElements(old, 0, expanded, 0, lengthPosition + 2);
					SystemUtils.CopyElements(lengthBytes, MaxLengthOctets - byteCount, expanded, lengthPosition + 2, byteCount);
					// Content after the placeholder shifts right by the inserted octets. Any outer
					// constructed element that is still open starts earlier, so its recorded
					// position stays valid.
					SystemUtils.CopyElements(old, lengthPosition + 2, expanded, lengthPosition + 2 + byteCount, old.Length - lengthPosition - 2);
					old = expanded;
				}
				// set new contents
				output.Clear(); // clear current contents
				try
				{
					output.kG(old);
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex);
				}
			}
		}

		public void BeginSequence() //SEQUENCE
		{
			BeginConstructed(48);
		}

		public void EndSequence() //End SEQUENCE constructed form
		{
			EndSequenceMode(false);
		}

		public void EndSequenceMode(bool indefinite)
		{
			EndConstructedMode(indefinite);
		}

		public void BeginConstructedOctetString() //OCTET STRING constructed form
		{
			// This is 0x24: OCTET STRING (4) with the constructed bit 0x20.
			BeginConstructed(36);
		}

		public void EndConstructedOctetString()
		{
			EndConstructedOctetStringMode(false);
		}

		public void EndConstructedOctetStringMode(bool indefinite)
		{
			EndConstructedMode(indefinite);
		}

		public void BeginSet()
		{
			BeginConstructed(49);
		}

		public void EndSet()
		{
			EndSetMode(false);
		}

		public void EndSetMode(bool indefinite)
		{
			EndConstructedMode(indefinite);
		}

		private void PushLengthPosition(int position)
		{
			lengthPositions.Add(position);
		}

		private int PopLengthPosition()
		{
			// An End call without a matching Begin throws instead of reading an empty stack.
			if (lengthPositions.GetCount() <= 0)
			{ // internal error
				throw new PgpException(ErrorEncoding, "Asn encoding error.");
			}
			int lastPosition = (int)lengthPositions.GetLast();
			lengthPositions.RemoveIndex(lengthPositions.GetCount() - 1);
			return lastPosition;
		}
	}
}
