/*
 * Reads and writes BER encoded ASN.1 data with one class that serves as both a decoding cursor and
 * an encoding builder. Decoding walks `buffer` between `position` and `limit`. It reads tag and
 * length headers, skips to the n-th sibling element using a cached index, and returns primitive
 * values or new `BerBuffer`s built over copied value bytes. Indefinite-length constructed values
 * are read through child buffers that share the parent's array and hand their final position back
 * to it. Encoding passes tag, length and value octets to `output`.
 * `BeginConstructed`/`EndConstructed` pairs nest in last-in-first-out order, and `GetEncoded` can
 * add an outer `wrapperTag` header. A separate scanner checks a complete encoding or splits it
 * into a tree of child buffers.
 */
using System;
using System.Text;
namespace talvoria
{
	/// <summary>Reads and writes BER encoded ASN.1 data.</summary>
	internal sealed class BerBuffer
	{
		/// <summary>
		/// Error code 445 is thrown with `RBi` by the encoding paths, such as a null input array or
		/// an end call with no open constructed element.
		/// </summary>
		public const int ErrorEncoding = 445;

		public const int ErrorDecoding = 446;

		/// <summary>
		/// Error code 447 is thrown whenever a read or value copy would pass `limit` or the array
		/// end; `HasNext` and `GetBytesOrNull` compare against the literal 447, which equals this
		/// value.
		/// </summary>
		public const int ErrorNoMoreData = 447;

		/// <summary>
		/// Error code 305 is thrown by `ReadHeader` for an identifier octet whose low five bits are
		/// all set.
		/// </summary>
		public const int ErrorUnsupportedVersion = 305;

		/// <summary>Constant for boolean ASN.1 type.</summary>
		public const int TagBoolean = 1;

		/// <summary>Constant for integer ASN.1 type.</summary>
		public const int TagInteger = 2;

		/// <summary>Constant for bit string ASN.1 type.</summary>
		public const int TagBitString = 3;

		/// <summary>Constant for octet string ASN.1 type.</summary>
		public const int TagOctetString = 4;

		/// <summary>Constant for null ASN.1 type.</summary>
		public const int TagNull = 5;

		/// <summary>Constant for object identifier ASN.1 type.</summary>
		public const int TagObjectId = 6;

		public const int TagEnumerated = 10;

		public const int TagUtf8String = 12;

		/// <summary>Constant for `SEQUENCE' and `SEQUENCE OF' ASN.1 type.</summary>
		public const int TagSequence = 16;

		public const int TagSet = 17;

		/// <summary>Constant for `PrintableString' ASN.1 type.</summary>
		public const int TagPrintableString = 19;

		public const int TagIa5String = 22;

		public const int TagUtcTime = 23;

		public const int TagGeneralizedTime = 24;

		public const int ClassUniversal = 0;

		public const int ClassApplication = 64;

		/// <summary>Constant for context specific tags.</summary>
		public const int ClassContextSpecific = 128;

		/// <summary>Constant for private tags.</summary>
		public const int ClassPrivate = 192;

		/// <summary>Constant for form of the element is primitive.</summary>
		public const int FormPrimitive = 0;

		/// <summary>Constant for form of the element is constructed.</summary>
		public const int FormConstructed = 32;

		public const int Tagged = 128;

		public const int TagBmpString = 30;

		/// <summary>Constant for tag mask bits for tag number.</summary>
		public const int TagNumberMask = 31;

		/// <summary>
		/// Length octet 0x80 marks an indefinite length; the scanners compare the second header
		/// octet with this value to find nested indefinite elements.
		/// </summary>
		public const int LengthLongForm = 128;

		/// <summary>
		/// `PeekByteOrDefault` returns this instead of a byte value when no byte is left.
		/// </summary>
		internal const int NoValue = -1;

		/// <summary>
		/// Masks a byte to 0–255, and also sizes the fixed arrays that hold OID arcs (255 entries).
		/// </summary>
		internal const int ByteMask = 255;

		private const int NibbleShift = 4;

		private const int NibbleStep = 4;

		private const int ByteShift = 8;

		/// <summary>
		/// Index of the next octet to read; every decode step advances it and `HasNext` restores it
		/// afterwards.
		/// </summary>
		protected internal int position = 0;

		/// <summary>
		/// Offset of the element numbered `elementIndex`, cached so forward calls to `SkipTo` do
		/// not rescan from the start.
		/// </summary>
		private int elementStart = 0;

		/// <summary>
		/// Number of the sibling element that starts at `elementStart`, counted from 0.
		/// </summary>
		private int elementIndex = 0;

		/// <summary>
		/// Exclusive end of the readable region; for a child of a definite-length element it is the
		/// end of that element's value, not the array end.
		/// </summary>
		protected internal int limit = 0;

		protected internal int tag = 0;

		/// <summary>
		/// Length from the most recent header; it stays unset when that header was indefinite or an
		/// end-of-contents marker.
		/// </summary>
		protected internal int valueLength = 0;

		/// <summary>
		/// Set by `ReadLength` when the long-form length octet has zero following length octets,
		/// meaning the value ends at an end-of-contents pair.
		/// </summary>
		protected internal bool indefiniteLength = false;

		/// <summary>
		/// Copied from the parent's `indefiniteLength` when a child is created. `HasNext` then
		/// skips its bounds check, and `FinishChild` steps over the end-of-contents pair.
		/// </summary>
		protected internal bool parentIndefinite = false;

		/// <summary>
		/// True after `ReadLength` reads a header whose tag and length octets are each 0x00 or
		/// 0x20.
		/// </summary>
		protected internal bool endOfContents = false;

		protected internal byte[] buffer = RHH.kzw;

		/// <summary>
		/// Tag of the outer header that `GetEncoded` and `WriteNested` put around `output`; 0 means
		/// no outer header. For decoded sub-buffers it holds the tag of the element they came from.
		/// </summary>
		private int wrapperTag = 0;

		/// <summary>
		/// Only the parameterless constructor and `Reset` assign this. A buffer made by a decoding
		/// constructor has no `output` until `Reset` is called.
		/// </summary>
		private RCQ output;

		/// <summary>
		/// Receives this child's final `position` in `FinishChild`, so the parent resumes reading
		/// after the child's contents.
		/// </summary>
		protected internal BerBuffer parent;

		/// <summary>
		/// Becomes nonzero through `WriteEncoded` when an embedded encoding reports its own
		/// `wrappedLength`. Any positive value makes `GetEncoded` use the indefinite-length outer
		/// header.
		/// </summary>
		internal int wrappedLength = 0;

		/// <summary>
		/// When false, `GetEncoded` uses an indefinite-length outer header even if `wrappedLength`
		/// is 0.
		/// </summary>
		internal bool definiteWrapping = true;

		/// <summary>
		/// Filled only by `ParseChildren`, and only when the scanned element is constructed; it
		/// stays null otherwise, so `GetChildCount` reports 0.
		/// </summary>
		private RCi children;

		/// <summary>
		/// Stack of output offsets recorded by `BeginConstructed`; `EndConstructed` takes them in
		/// reverse order.
		/// </summary>
		private RCi marks = new RCi();

		/// <summary>
		/// Builds a child reader over the same array; `CreateChild` sets its start and end
		/// afterwards.
		/// </summary>
		internal BerBuffer(byte[] data, int wrapper, BerBuffer parentBuffer)
		{
			buffer = data;
			wrapperTag = wrapper;
			parentIndefinite = parentBuffer.indefiniteLength;
			limit = data.Length;
			parent = parentBuffer;
		}

		internal BerBuffer(byte[] data, int wrapper)
		{
			buffer = data;
			wrapperTag = wrapper;
			limit = data.Length;
		}

		internal BerBuffer(byte[] data)
		{
			buffer = data;
			limit = data.Length;
		}

		/// <summary>
		/// Returns the buffer to an empty state with a new `output`, so a decoding instance can be
		/// reused for encoding.
		/// </summary>
		internal void Reset()
		{
			output = new RCQ();
			buffer = RHH.kzw;
			wrapperTag = 0;
			parent = null;
			position = 0;
			elementStart = 0;
			elementIndex = 0;
			limit = 0;
			tag = 0;
			valueLength = 0;
			marks.Clear();
		}

		public int GetValueLength()
		{
			return valueLength;
		}

		internal int GetWrapperTag()
		{
			return wrapperTag;
		}

		internal int GetTag()
		{
			return tag;
		}

		internal byte[] GetBuffer()
		{
			return buffer;
		}

		/// <summary>
		/// Grows the readable data. The new array is sized from `limit` plus the appended length,
		/// and the old array goes at its start. A null `data` is treated as empty.
		/// </summary>
		internal void Append(byte[] data)
		{
			if (data == null)
			{
				data = new byte[0];
			}
			byte[] previous = buffer;
			limit += data.Length;
			buffer = new byte[limit];
			RBH.Y(previous, 0, buffer, 0, previous.Length);
			RBH.Y(data, 0, buffer, previous.Length, data.Length);
		}

		internal bool IsAtEnd()
		{
			return !HasNext();
		}

		/// <summary>
		/// Peeks at the next header without consuming it. Only `position`, `valueLength` and `tag`
		/// are restored; `indefiniteLength` and `endOfContents` keep whatever `ReadHeader` set.
		/// </summary>
		protected internal bool HasNext()
		{
			int savedPosition = position;
			int savedLength = valueLength;
			int savedTag = tag;
			bool hasNext;
			try
			{
				// An end-of-contents pair or a cursor at `limit` both end the sequence of
				// siblings.
				if (position < limit)
				{
					ReadHeader();
					if (endOfContents)
					{
						hasNext = false;
					}
					else
					{
						// Inside an indefinite-length parent there is no known end, so any header
						// other than end-of-contents counts as another element.
						if (parentIndefinite)
						{
							hasNext = true;
						}
						else
						{
							hasNext = (position + valueLength - 1) < buffer.Length;
						}
					}
				}
				else
				{
					hasNext = false;
				}
			}
			catch (RBi e)
			{
				// Running out of bytes while reading the header means no further element; every
				// other decode error propagates.
				if (e.U() == 447)
				{
					hasNext = false;
				}
				else
				{
					throw;
				}
			}
			position = savedPosition;
			valueLength = savedLength;
			tag = savedTag;
			return hasNext;
		}

		/// <summary>
		/// Drops everything before `position`, so offsets restart at 0. For example, `limit` 10 and
		/// `position` 4 leave a 6-byte buffer holding the old bytes 4 to 9.
		/// </summary>
		internal void Compact()
		{
			limit = limit - position;
			byte[] previous = buffer;
			buffer = new byte[limit];
			RBH.Y(previous, position, buffer, 0, limit);
			position = 0;
		}

		/// <summary>
		/// Replaces the buffer with the value bytes of the element at `position`, discarding its
		/// header. This is useful to step into a SEQUENCE and read its members with index 0 upward.
		/// </summary>
		internal void Unwrap()
		{
			ReadHeader();
			if (position + valueLength > buffer.Length)
			{
				throw new RBi(447, "No more data.");
			}
			byte[] value = new byte[valueLength];
			RBH.Y(buffer, position, value, 0, valueLength);
			buffer = value;
			limit = valueLength;
			position = elementStart = elementIndex = 0;
		}

		/// <summary>
		/// Joins the arcs with dots. Each arc is masked to 32 unsigned bits, so an arc stored as -1
		/// prints as 4294967295.
		/// </summary>
		internal static string OidToString(int[] oid)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (int count = oid.Length, i = 0; i < count; i++)
			{
				text.Append(4294967295L & oid[i]);
				if (i < count - 1)
				{
					text.Append('.');
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Detaches the first complete element (header and value) and returns its bytes. It returns
		/// null when there is none.
		/// </summary>
		internal byte[] TakeFirst()
		{
			if (HasNext())
			{
				// After `SkipTo(1)`, `elementStart` is the offset just past element 0, which is
				// also the byte count of the copy made next.
				SkipTo(1);
				byte[] first = new byte[elementStart];
				RBH.Y(buffer, 0, first, 0, first.Length);
				// `position` equals `elementStart` here, so compacting leaves the buffer starting
				// at the former second element; the cache and header state are then cleared to
				// match.
				Compact();
				elementStart = position;
				elementIndex = 0;
				tag = 0;
				valueLength = 0;
				wrapperTag = 0;
				return first;
			}
			return null;
		}

		internal BerBuffer NextElement()
		{
			if (!HasNext())
			{
				return null;
			}
			// The returned buffer holds a copy of the value, and its wrapper tag records the tag
			// just read.
			return new BerBuffer(ReadValue(), tag);
		}

		internal BerBuffer ReadElement()
		{
			return new BerBuffer(ReadValue(), tag);
		}

		internal BerBuffer GetElement(int index)
		{
			return new BerBuffer(GetBytes(index), tag);
		}

		/// <summary>
		/// Returns null both when `index` lies past the end and when the error code thrown matches
		/// `ignoredError`; any other error propagates.
		/// </summary>
		internal BerBuffer GetElementOrNull(int index, int ignoredError)
		{
			try
			{
				byte[] value = GetBytesOrNull(index, ignoredError);
				if (value == null)
				{
					return null;
				}
				return new BerBuffer(value, tag);
			}
			catch (RBi e)
			{
				if (e.U() != ignoredError)
				{
					throw;
				}
			}
			return null;
		}

		internal BerBuffer GetElementIfPresent(int index)
		{
			SkipTo(index);
			// A `SkipTo` that lands exactly at the array end means the element is absent.
			if (position >= buffer.Length)
			{
				return null;
			}
			return new BerBuffer(ReadValue(), tag);
		}

		internal int GetInt32(int index)
		{
			SkipTo(index);
			return ReadInt32();
		}

		/// <summary>
		/// Reads a signed INTEGER into 32 bits. Extra leading octets beyond four must be zero, or
		/// error 446 is thrown.
		/// </summary>
		internal int ReadInt32()
		{
			ReadHeader();
			int value;
			if (valueLength > 4)
			{
				for (int i = 0; i < valueLength - 4; i++)
				{
					if (ReadByte() != 0)
					{
						throw new RBi(ErrorDecoding, "Error decoding.");
					}
				}
			}
			// The sign comes from the first remaining octet: starting at -1 sign-extends a short
			// negative value. For example, `02 01 FF` yields -1 and `02 02 00 80` yields 128.
			value = ((PeekByte() & 0x80) != 0) ? -1 : 0;
			for (int i = 0; i < Math.Min(valueLength, 4); i++)
			{
				value = value << 8 | ReadByte();
			}
			return value;
		}

		/// <summary>
		/// Reads an INTEGER as an unsigned 32-bit value. A fifth octet is allowed only as a leading
		/// zero, so `02 05 00 FF FF FF FF` gives 4294967295.
		/// </summary>
		internal long GetUInt32(int index)
		{
			SkipTo(index);
			ReadHeader();
			int first = PeekByte();
			if (valueLength > 5 || valueLength == 5 && first != 0)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			int value = ((first & 0x80) != 0) ? -1 : 0;
			for (int i = 0; i < valueLength; i++)
			{
				value = value << 8 | ReadByte();
			}
			return value & 4294967295L;
		}

		/// <summary>
		/// Same as `GetUInt32` without the length check; octets beyond four are shifted out of the
		/// 32-bit accumulator, so only the last four remain.
		/// </summary>
		internal long GetUInt32Unchecked(int index)
		{
			SkipTo(index);
			ReadHeader();
			int value = ((PeekByte() & 0x80) != 0) ? -1 : 0;
			for (int i = 0; i < valueLength; i++)
			{
				value = value << 8 | ReadByte();
			}
			return value & 4294967295L;
		}

		/// <summary>
		/// Reads a signed INTEGER into 64 bits, allowing a ninth octet only if it is zero.
		/// </summary>
		internal long GetInt64(int index)
		{
			SkipTo(index);
			ReadHeader();
			int first = PeekByte();
			if (valueLength > 9 || valueLength == 9 && first != 0)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			long value = ((first & 0x80) != 0) ? -1L : 0L;
			for (int i = 0; i < valueLength; i++)
			{
				value = value << 8 | ReadByte();
			}
			return value;
		}

		internal byte[] GetBytes(int index)
		{
			SkipTo(index);
			return ReadValue();
		}

		/// <summary>
		/// Like `GetBytes`, but returns null when the index is past `limit` or the error code
		/// equals `ignoredError`.
		/// </summary>
		internal byte[] GetBytesOrNull(int index, int ignoredError)
		{
			try
			{
				SkipTo(index);
				if (position >= limit)
				{
					return null;
				}
				return ReadValue();
			}
			catch (RBi e)
			{
				if (e.U() != ignoredError)
				{
					throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the header at `position`, then returns a reader that shares this array and starts
		/// at the value.
		/// </summary>
		protected internal BerBuffer CreateChild()
		{
			ReadHeader();
			BerBuffer child = null;
			child = new BerBuffer(buffer, tag, this);
			child.position = position;
			// For an indefinite value the child's `limit` stays at the array end; it stops at the
			// end-of-contents pair through `HasNext` instead.
			if (!indefiniteLength)
			{
				child.limit = position + valueLength;
			}
			return child;
		}

		/// <summary>
		/// Must be called only after the child has consumed every element; otherwise error 446 is
		/// thrown.
		/// </summary>
		protected internal void FinishChild()
		{
			// called when the end of contents was found in the indefinite length case
			if (!IsAtEnd())
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			// Steps over the two end-of-contents octets that close an indefinite-length value.
			if (parentIndefinite)
			{
				position += 2;
			}
			if (parent != null)
			{
				parent.position = position;
			}
		}

		/// <summary>
		/// Returns the value octets of the next element and advances past it. For an
		/// indefinite-length element, it returns the values of its inner elements joined in order.
		/// </summary>
		internal byte[] ReadValue()
		{
			ReadHeader();
			byte[] value;
			if (!indefiniteLength)
			{
				if (position + valueLength > buffer.Length)
				{
					throw new RBi(447, "No more data.");
				}
				value = new byte[valueLength];
				RBH.Y(buffer, position, value, 0, valueLength);
				position += valueLength;
				return value;
			}
			if ((tag | FormConstructed) == 0)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			// An indefinite header is always two octets (tag and 0x80), so stepping back lets
			// `CreateChild` read it again and set up the child.
			position -= 2;
			BerBuffer child = CreateChild();
			RBV collected = new RBV();
			// Each inner element may itself be indefinite, so the recursive `ReadValue` collects
			// nested segments in the same way.
			while (!child.IsAtEnd())
			{
				collected.U(child.ReadValue());
			}
			child.FinishChild();
			return collected.h();
		}

		/// <summary>
		/// Requires exactly four value octets and formats them as dotted decimal; any other length
		/// throws error 446.
		/// </summary>
		internal string GetIpAddress(int index)
		{
			byte[] address = GetBytes(index);
			if (address.Length != 4)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			return (address[0] & ByteMask) + "." + (address[1] & ByteMask) + "." + (address[2] & ByteMask) + "." +
				(address[3] & ByteMask);
		}

		/// <summary>
		/// The first value octet is the count of unused bits in the last octet and must be 0–7.
		/// Only the octets after it are returned, and a value holding only that count yields an
		/// empty array.
		/// </summary>
		internal byte[] ReadBitString()
		{
			byte[] value = ReadValue();
			if (valueLength == 0 || value[0] > 7)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			if (value.Length == 1)
			{
				return RHH.kzw;
			}
			byte[] bits = new byte[value.Length - 1];
			RBH.Y(value, 1, bits, 0, bits.Length);
			return bits;
		}

		internal int[] GetOid(int index)
		{
			SkipTo(index);
			return ReadOid();
		}

		internal string ReadOidString()
		{
			return OidToString(ReadOid());
		}

		/// <summary>
		/// Decodes OBJECT IDENTIFIER content into arcs. Each subidentifier is base 128, with the
		/// high bit set on every octet except the last.
		/// </summary>
		internal int[] ReadOid()
		{
			int subId;
			// Slot 0 is left empty so the first subidentifier lands in slot 1; later it is split
			// into the first two arcs.
			int count = 1;
			int[] parts = new int[ByteMask];
			ReadHeader();
			if (valueLength == 0)
			{
				return new int[1];
			}
			int remaining = valueLength;
			int[] result;
			while (remaining > 0)
			{
				subId = 0;
				int octet;
				do
				{
					octet = ReadByte();
					// If any of the top seven bits are set before the next 7-bit shift, they would
					// be shifted out, so the subidentifier is rejected.
					if ((subId & 4261412864L) != 0L)
					{
						throw new RBi(ErrorDecoding, "Error decoding: subidentifier too long.");
					}
					subId = (subId << 7) + (octet & 0x7f);
					remaining--;
				}
				while ((octet & 0x80) != 0);
				if (count == ByteMask)
				{
					throw new RBi(ErrorDecoding, "Error decoding: MaxObjID value (" + ByteMask
						 + ") has been reached.");
				}
				parts[count++] = subId;
			}
			result = new int[count];
			RBH.Y(parts, 0, result, 0, count);
			// The combined first subidentifier splits as 40·X+Y. For example, 42 gives 1 and 2,
			// and anything from 80 up gives arc 2, so 85 gives 2 and 5.
			subId = result[1];
			// first subidentifier is (X * 40) + Y
			result[0] = subId < 80 ? subId / 40 : 2;
			result[1] = subId < 80 ? subId % 40 : subId - 80;
			return result;
		}

		internal string GetOidString(int index)
		{
			return OidToString(GetOid(index));
		}

		/// <summary>
		/// NULL must have zero-length content; the position does not move beyond the header.
		/// </summary>
		internal void ReadNull()
		{
			ReadHeader();
			if (valueLength != 0)
			{
				throw new RBi(ErrorDecoding, "Error decoding: malformed NULL.");
			}
		}

		internal int PeekByteAt(int index)
		{
			SkipTo(index);
			return PeekByte();
		}

		/// <summary>
		/// Returns `NoValue` (-1) instead of throwing when the cursor is at `limit`.
		/// </summary>
		internal int PeekByteOrDefault()
		{
			try
			{
				return PeekByte();
			}
			catch (RBi)
			{
				return NoValue;
			}
		}

		/// <summary>
		/// Reads one identifier octet and the length that follows into `tag`, `valueLength`,
		/// `indefiniteLength` and `endOfContents`.
		/// </summary>
		internal void ReadHeader()
		{
			tag = ReadByte();
			// check for extended TAGs
			if ((tag & TagNumberMask) == TagNumberMask)
			{
				// Multi-octet tag numbers are not supported, so a low five bits value of 31 ends
				// decoding.
				throw new RBi(ErrorUnsupportedVersion, "Unsupported version.");
			}
			ReadLength();
		}

		internal void ReadLength()
		{
			int length = ReadByte();
			// An end-of-contents pair leaves `valueLength` and `indefiniteLength` as the previous
			// header set them.
			endOfContents = (tag & ~FormConstructed) == 0 && (length & ~FormConstructed) == 0;
			if (endOfContents)
			{
				return;
			}
			// look for `long format' bit set
			if ((length & 0x80) > 0)
			{
				// Long form: the low seven bits count the length octets that follow, and zero
				// means indefinite length.
				length = (byte)(length & 0x7f);
				indefiniteLength = length == 0;
				if (indefiniteLength)
				{
					return;
				}
				// Up to four length octets fit in an int. For example, `82 01 2C` gives 300.
				if (length > 4)
				{
					throw new RBi(ErrorDecoding, "Error decoding.");
				}
				valueLength = 0;
				for (int i = 0; i < length; i++)
				{
					valueLength = valueLength << 8 | ReadByte();
				}
			}
			else
			{
				indefiniteLength = false;
				valueLength = length;
			}
			// Four length octets with the top bit set wrap the int negative, so such lengths are
			// rejected here.
			if (valueLength < 0)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
		}

		protected internal int PeekByte()
		{
			if (position < limit)
			{
				return buffer[position] & ByteMask;
			}
			throw new RBi(447, "No more data.");
		}

		internal int GetPosition()
		{
			return position;
		}

		internal int ReadByte()
		{
			if (position < limit)
			{
				return buffer[position++] & ByteMask;
			}
			throw new RBi(447, "No more data.");
		}

		/// <summary>
		/// Moves `position` to the start of sibling element `index` at this level. It skips whole
		/// elements by header and length, reusing the cached `elementIndex`/`elementStart` when
		/// moving forward.
		/// </summary>
		internal void SkipTo(int index)
		{
			// Going backwards cannot use the cache, so the scan restarts from offset 0.
			if (index < elementIndex)
			{
				elementIndex = elementStart = 0;
			}
			position = elementStart;
			while (elementIndex < index)
			{
				ReadHeader();
				position += valueLength;
				elementIndex++;
			}
			// Caches the reached element so the next `SkipTo` with an equal or higher index
			// resumes from here.
			elementStart = position;
		}

		// Encoding starts here
		internal BerBuffer()
		{
			// Only this constructor sets up `output`. The other constructors leave it unassigned,
			// so they are for decoding unless `Reset` is called.
			output = new RCQ();
		}

		/// <summary>
		/// Splits text into runs of digits, treating every non-digit as a separator. For example,
		/// "1.2.840" and "1 2 840" both give [1, 2, 840].
		/// </summary>
		internal static int[] ParseOid(string text)
		{
			int[] parts = new int[ByteMask];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = text.Length;
			while (end < length)
			{
				start = end;
				// Skips the separator characters before the next digit run.
				for (; start < length && !char.IsDigit(text[start]); start++)
				{
				}
				end = start;
				for (; end < length && char.IsDigit(text[end]); end++)
				{
				}
				if (start != end)
				{
					// The digit run is parsed as a long and truncated to 32 bits, so values above
					// `int.MaxValue` keep their low 32 bits.
					parts[count++] = unchecked((int)(long.Parse(RHz.Nv(text, start, end))));
				}
			}
			int[] result = new int[count];
			RBH.Y(parts, 0, result, 0, count);
			return result;
		}

		internal void SetWrapperTag(int wrapper)
		{
			wrapperTag = wrapper;
		}

		/// <summary>
		/// Adds an encoding produced by another buffer's `GetEncoded`. When that encoding reports a
		/// `wrappedLength`, this buffer's `wrappedLength` becomes positive, so its own outer header
		/// will also be indefinite.
		/// </summary>
		internal void WriteEncoded(BerData data)
		{
			if (data.wrappedLength > 0)
			{
				wrappedLength = data.wrappedLength + (int)output.c();
			}
			try
			{
				output.PC(data.data);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		internal void WriteRaw(byte[] data)
		{
			try
			{
				output.PC(data);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		internal void WriteOctetString(byte[] data)
		{
			EncodePrimitive(data, TagOctetString);
		}

		internal void WriteInteger(int value)
		{
			EncodeSigned(value, TagInteger);
		}

		internal void WriteTaggedInteger(int tagValue, int value)
		{
			BeginConstructed(tagValue);
			WriteInteger(value);
			EndConstructed();
		}

		internal void WriteUnsigned(int value)
		{
			EncodeUnsigned(value, TagInteger);
		}

		internal void WriteInt64(long value)
		{
			EncodeInt64(value, TagInteger);
		}

		internal void WriteBoolean(bool value, int tagValue)
		{
			try
			{
				WriteHeader(output, tagValue, 1);
				// TRUE is encoded as the single octet 0xFF and FALSE as 0x00.
				output.PC(value ? ByteMask : 0);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		internal void WriteBoolean(bool value)
		{
			WriteBoolean(value, TagBoolean);
		}

		internal void WriteTaggedBoolean(int tagValue, bool value)
		{
			BeginConstructed(tagValue);
			WriteBoolean(value);
			EndConstructed();
		}

		internal void WriteInteger(int value, int tagValue)
		{
			EncodeSigned(value, tagValue);
		}

		/// <summary>
		/// ENUMERATED is encoded as an unsigned value, so negative inputs take five octets.
		/// </summary>
		internal void WriteEnumerated(int value)
		{
			EncodeUnsigned(value, TagEnumerated);
		}

		internal void WriteOctetString(byte[] data, int tagValue)
		{
			EncodePrimitive(data, tagValue);
		}

		internal void WriteOctets(byte[] data)
		{
			EncodePrimitive(data, TagOctetString);
		}

		internal void WriteIpAddress(string address)
		{
			EncodeIpAddress(address, TagOctetString);
		}

		internal void WriteNull()
		{
			EncodeEmpty(TagNull);
		}

		internal void WriteOid(string oid, int tagValue)
		{
			EncodeOid(ParseOid(oid), tagValue);
		}

		internal void WriteOid(string oid)
		{
			EncodeOid(ParseOid(oid), TagObjectId);
		}

		internal void UseSequenceWrapper()
		{
			wrapperTag = 0x30;
		}

		internal void UseSetWrapper()
		{
			wrapperTag = 0x31;
		}

		/// <summary>
		/// Encodes a two's-complement INTEGER in the fewest octets. Leading 0x00 or 0xFF octets are
		/// dropped while the next bit still carries the sign.
		/// </summary>
		internal void EncodeSigned(int value, int tagValue)
		{
			// This mask covers the top octet plus the next bit. The loop stops once they are not
			// all zero or all one. For example, 1 gives one octet 01, -1 gives FF, and 128 gives
			// 00 80.
			uint mask = 0xff800000;
			int size = 4;
			// We skip only octets which are 0x00 or 0xff
			// and do not change the sign bit
			for (; ((value & (long)mask) == 0L || (value & (long)mask) == mask) && size > 1; size--, value <<= 8)
			{
			}
			try
			{
				WriteHeader(output, tagValue, size);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
			// The value has been shifted so its first kept octet is at the top; each pass emits
			// that octet and shifts the next one up.
			mask = 0xff000000;
			for (; size > 0; size--)
			{
				output.PC((int)(byte)((uint)(value & (int)mask) >> 24));
				value <<= 8;
			}
		}

		/// <summary>
		/// Encodes the 32 bits as a non-negative INTEGER.
		/// </summary>
		internal void EncodeUnsigned(int value, int tagValue)
		{
			bool padded = false;
			int size = 4;
			uint mask = 0xff000000;
			// If the top bit is set, an extra leading zero is needed so the value does not read
			// back as negative. For example, -1 becomes 00 FF FF FF FF.
			if ((((uint)(value & (int)mask) >> 24) & 0x80) != 0)
			{
				// the highest bit is set but it is
				// an unsigned int so we need 5 octets
				padded = true;
				size++;
			}
			// Strips leading octets only while the top nine bits are zero. For example, 200 gives
			// 00 C8 and 5 gives 05. The padded case never strips, because its top bit is set.
			mask = 0xff800000;
			for (; (value & (long)mask) == 0L && size > 1; size--, value <<= 8)
			{
			}
			try
			{
				WriteHeader(output, tagValue, size);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
			if (padded)
			{
				output.PC(0);
				size--;
			}
			mask = 0xff000000;
			for (; size > 0; size--)
			{
				output.PC((int)(byte)((uint)(value & (int)mask) >> 24));
				value <<= 8;
			}
		}

		/// <summary>
		/// Always writes all eight octets with no minimal-length trimming, plus a leading zero when
		/// the top bit is set. For example, 1 gives 00 00 00 00 00 00 00 01.
		/// </summary>
		internal void EncodeInt64(long value, int tagValue)
		{
			bool padded = false;
			int size = 8;
			// The value is split into 32-bit halves; each pass emits the top octet of `high` and
			// moves the top octet of `low` into it.
			uint low = (uint)value;
			uint high = (uint)((ulong)value >> 32);
			uint mask = 0xff000000;
			if ((((high & mask) >> 24) & 0x80u) > 0u)
			{
				// the highest bit is set but it is
				// unsigned so we need 9 octets
				padded = true;
				size++;
			}
			try
			{
				WriteHeader(output, tagValue, size);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
			if (padded)
			{
				output.PC(0);
				size--;
			}
			for (; size > 0; size--)
			{
				output.PC((int)(byte)((high & mask) >> 24));
				high = high << 8 | (low & mask) >> 24;
				low <<= 8;
			}
		}

		internal void EncodePrimitive(byte[] data, int tagValue)
		{
			if (data == null)
			{
				throw new RBi(445, "Error encoding.");
			}
			try
			{
				WriteHeader(output, tagValue, data.Length);
				output.PC(data);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		internal void WriteUnsignedInteger(byte[] data)
		{
			EncodeUnsignedBytes(data, TagInteger);
		}

		/// <summary>
		/// Encodes a big-endian byte array as a non-negative INTEGER. A leading zero octet is added
		/// when the array has more than one byte and its first byte has the high bit set.
		/// </summary>
		internal void EncodeUnsignedBytes(byte[] data, int tagValue)
		{
			if (data == null)
			{
				throw new RBi(445, "Error encoding.");
			}
			bool padded = data.Length > 1 && !((data[0] & ByteMask) < 128);
			try
			{
				WriteHeader(output, tagValue, data.Length + (padded ? 1 : 0));
				if (padded)
				{
					output.PC(0);
				}
				output.PC(data);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		/// <summary>
		/// Prepends an unused-bits count of 0, so all bits of `data` count. Null or empty input
		/// throws error 445.
		/// </summary>
		internal void EncodeBitString(byte[] data, int tagValue)
		{
			if (data == null || data.Length == 0)
			{
				throw new RBi(445, "Error encoding.");
			}
			byte[] bits = new byte[data.Length + 1];
			bits[0] = 0;
			RBH.Y(data, 0, bits, 1, data.Length);
			EncodePrimitive(bits, tagValue);
		}

		/// <summary>
		/// The caller supplies the unused-bits count as the first octet, which must be 0–7.
		/// </summary>
		internal void EncodeRawBitString(byte[] data, int tagValue)
		{
			if (data == null || data.Length == 0 || data[0] > 7)
			{
				throw new RBi(445, "Error encoding.");
			}
			EncodePrimitive(data, tagValue);
		}

		/// <summary>
		/// A `RCV` thrown while converting the address is reported as error 445.
		/// </summary>
		internal void EncodeIpAddress(string address, int tagValue)
		{
			try
			{
				EncodePrimitive(RCx.p(RCx.U(address)), tagValue);
			}
			catch (RCV)
			{
				throw new RBi(445, "Error encoding: IPAddress not known.");
			}
		}

		internal void EncodeEmpty(int tagValue)
		{
			try
			{
				WriteHeader(output, tagValue, 0);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		/// <summary>
		/// The first two arcs are packed into one subidentifier as 40 * first + second; each arc is
		/// written base 128, most significant group first, with the high bit set on all but the
		/// last byte.
		/// </summary>
		private void EncodeOid(int[] oid, int tagValue)
		{
			// Arcs are taken as unsigned 32-bit values once packed.
			int count = oid.Length;
			int index = 0;
			uint value;
			uint mask;
			uint probe;
			int shift, probeShift;
			RCQ body = new RCQ();
			// With fewer than two arcs the content is a single zero octet, and none of the arcs is
			// encoded.
			if (count < 2)
			{
				body.PC(0);
				index++;
			}
			else
			{
				index += 1;
			}
			while (index < count)
			{
				// The first two arcs share one subidentifier. For example, 1 and 2 give 42, and 2
				// and 5 give 85.
				value = (uint)(index == 1 ? 40 * oid[0] + oid[index++] : oid[index++]);
				if (value < 127u)
				{
					body.PC((long)value);
				}
				else
				{
					// Slides a 7-bit probe up through the value to find the highest 7-bit group
					// that has a set bit; `mask` and `shift` end up on that group.
					mask = 127u;
					shift = 0;
					probe = 127u;
					probeShift = 0;
					while (probe != 0u)
					{
						if ((value & probe) != 0u)
						{
							mask = probe;
							shift = probeShift;
						}
						probe <<= 7;
						probeShift += 7;
					}
					// Emits groups from the highest down with the continuation bit 0x80, then the
					// lowest group without it. For example, 840 gives 86 48.
					while (mask != 127u)
					{
						// The top group at shift 28 has only four bits, so shifting its mask right
						// by 7 gives a narrower mask; this restores the full seven-bit mask for
						// bits 21–27.
						if (mask == 31457280u)
						{
							mask = 266338304u;
						}
						body.PC((long)((value & mask) >> shift | 128u));
						mask >>= 7;
						shift -= 7;
					}
					body.PC((long)(value & mask));
				}
			}
			byte[] encoded = body.X();
			try
			{
				WriteHeader(output, tagValue, encoded.Length);
				output.PC(encoded);
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		/// <summary>
		/// Embeds another encoder's content, preceded by a definite header when that encoder has a
		/// wrapper tag.
		/// </summary>
		internal void WriteNested(BerBuffer nested)
		{
			try
			{
				if (nested.wrapperTag != 0)
				{
					WriteHeader(output, nested.wrapperTag, (int)nested.output.c());
				}
				output.PC(nested.output.X());
			}
			catch (System.IO.IOException e)
			{
				throw new RBi(e);
			}
		}

		private static void WriteHeader(RCQ stream, int tagValue, int length)
		{
			stream.PC(tagValue);
			WriteLength(stream, length);
		}

		private static void WriteIndefiniteHeader(RCQ stream, int tagValue)
		{
			stream.PC(tagValue);
			stream.PC(0x80);
		}

		/// <summary>
		/// Lengths below 128 use one octet. Larger ones use 0x80 plus the count of significant
		/// octets, followed by those octets big-endian. For example, 300 becomes 82 01 2C.
		/// </summary>
		private static void WriteLength(RCQ stream, int length)
		{
			if (length < 0x80)
			{
				// short form DEFINITE - length
				stream.PC(length);
				return;
			}
			// `count` ends as the position of the highest nonzero octet plus one.
			int count = 0;
			for (int i = 0; i < 4; i++)
			{
				if ((length >> 8 * i) != 0)
				{
					count = i + 1;
				}
			}
			stream.PC(count | 0x80);
			for (int i = count; i > 0; i--)
			{
				stream.PC((long)(uint)((int)((uint)length >> (8 * i - 8)) & ByteMask));
			}
		}

		internal bool IsDefiniteWrapping()
		{
			return definiteWrapping;
		}

		internal void SetDefiniteWrapping(bool definite)
		{
			definiteWrapping = definite;
		}

		internal byte[] GetEncodedBytes()
		{
			return GetEncoded().data;
		}

		/// <summary>
		/// Produces this buffer's final encoding, with an outer `wrapperTag` header when one is
		/// set.
		/// </summary>
		internal BerData GetEncoded()
		{
			BerData result = new BerData();
			if (wrapperTag != 0)
			{
				RCQ wrapped = new RCQ();
				try
				{
					// An indefinite outer header is closed by two zero octets, and the reported
					// `wrappedLength` counts those two octets.
					if (wrappedLength > 0 || !definiteWrapping)
					{
						WriteIndefiniteHeader(wrapped, wrapperTag);
						// two octets 0x0000 are put at the end
						result.wrappedLength = wrappedLength + 2;
					}
					else
					{
						WriteHeader(wrapped, wrapperTag, (int)output.c());
					}
					wrapped.PC(output.X());
					if (result.wrappedLength != 0)
					{
						wrapped.PC(new byte[2]);
					}
					result.data = wrapped.X();
				}
				catch (System.IO.IOException e)
				{
					throw new RBi(e);
				}
			}
			else
			{
				result.data = output.X();
				result.wrappedLength = wrappedLength;
			}
			return result;
		}

		// Verify whether a byte array contains exactly one BER encoding
		public static bool IsValidEncoding(byte[] data)
		{
			return IsValidEncoding(data, false);
		}

		/// <summary>
		/// Checks that `data` starts with one well-formed element and, unless `allowShorter` is
		/// set, that the element ends exactly at the array end.
		/// </summary>
		public static bool IsValidEncoding(byte[] data, bool allowShorter)
		{
			int start = 0;
			int end = data.Length;
			// Single-element arrays act as out parameters for `ScanElement`.
			int[] tagValue = new int[1];
			int[] valueStart = new int[1];
			int[] valueEnd = new int[1];
			int[] elementBegin = new int[1];
			int[] elementEnd = new int[1];
			if (!ScanElement(data, start, end, tagValue, valueStart, valueEnd, elementBegin, elementEnd))
			{
				return false;
			}
			if (allowShorter)
			{
				return elementBegin[0] == start && !(elementEnd[0] > end);
			}
			return elementBegin[0] == start && elementEnd[0] == end;
		}

		/// <summary>
		/// Finds the extent of the element at `start`, returning false instead of throwing on
		/// malformed or truncated input. On success, the value and element offsets are set.
		/// </summary>
		private static bool ScanElement(byte[] data, int start, int end, int[] tagValue, int[] valueStart, int[] valueEnd, int[] elementBegin, int[] elementEnd)
		{
			int offset = start;
			int length = 0;
			bool indefinite = false;
			elementBegin[0] = offset;
			// Never reads past the array even if `end` is larger.
			if (end > data.Length)
			{
				end = data.Length;
			}
			if (end - offset < 2)
			{
				return false;
			}
			// identifier first octet
			tagValue[0] = data[offset++] & ByteMask;
			int lengthByte = data[offset++] & ByteMask;
			// A 00 00 pair is an end-of-contents marker: a two-octet element with an empty value.
			if (tagValue[0] == 0 && lengthByte == 0)
			{
				valueStart[0] = offset;
				valueEnd[0] = offset;
				elementEnd[0] = offset;
				return true;
			}
			// Long form with more than four length octets is rejected; zero length octets means
			// indefinite length.
			if ((lengthByte & 0x80) > 0)
			{
				lengthByte = (ushort)(lengthByte & 0x7f);
				if (lengthByte > 4)
				{
					return false;
				}
				if (lengthByte == 0)
				{
					indefinite = true;
				}
				else
				{
					if (lengthByte > end - offset)
					{
						return false;
					}
					for (int i = 0; i < lengthByte; i++)
					{
						length = length << 8 | data[offset++] & ByteMask;
					}
				}
			}
			else
			{
				length = lengthByte;
			}
			// Four length octets with the top bit set wrap negative and are rejected.
			if (length < 0)
			{
				return false;
			}
			valueStart[0] = offset;
			if (indefinite)
			{
				if ((tagValue[0] & FormConstructed) == FormConstructed)
				{
					// Cannot do better than search for two zero octets that are
					// interpreted as EOC..
					int[] innerTag = new int[1];
					int[] innerValueStart = new int[1];
					int[] innerValueEnd = new int[1];
					int[] innerBegin = new int[1];
					int[] innerEnd = new int[1];
					// Depth counts the open indefinite elements; each nested constructed header
					// with 0x80 adds one, and each end-of-contents pair closes one. For example,
					// `30 80 04 01 41 00 00` ends with depth 0 at offset 7.
					int depth = 1;
					int pos = offset;
					while (pos < end)
					{
						// Nested indefinite headers are stepped over directly, since their
						// contents are scanned in this same loop.
						if (end - pos >= 2 && (data[pos] & FormConstructed) == FormConstructed && (data[pos + 1] & ByteMask) == LengthLongForm)
						{
							// nested constructed element with indefinite length
							depth++;
							pos += 2;
							continue;
						}
						if (!ScanElement(data, pos, end, innerTag, innerValueStart, innerValueEnd, innerBegin, innerEnd))
						{
							return false;
						}
						// Only the pair that brings depth to zero closes this element; its value
						// ends just before that pair.
						if (innerTag[0] == 0 && innerEnd[0] - innerBegin[0] == 2)
						{
							depth--;
							if (depth == 0)
							{
								valueEnd[0] = innerEnd[0] - 2;
								elementEnd[0] = innerEnd[0];
								return true;
							}
						}
						pos = innerEnd[0];
					}
					return false;
				}
				// Primitive case: look for two immediately following zero octets
				for (int pos = offset; pos < end - 1; pos++)
				{
					// For a primitive indefinite value, the first two adjacent octets that are
					// each 0x00 or 0x20 are taken as the end.
					byte first = data[pos];
					byte second = data[pos + 1];
					if ((first & ~FormConstructed) == 0 && (second & ~FormConstructed) == 0)
					{
						valueEnd[0] = pos;
						elementEnd[0] = pos + 2;
						return true;
					}
				}
				return false;
			}
			// 'Normal' case (where found length should match the
			// actual length of the encoding)
			if (length <= end - offset)
			{
				// Definite length: the element is accepted only if its value fits within `end`.
				valueEnd[0] = offset + length;
				elementEnd[0] = offset + length;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Scans the element from `position` to `limit`, which must be exactly one element. If it
		/// is constructed, each inner element becomes a child buffer holding that element's full
		/// encoding.
		/// </summary>
		public void ParseChildren()
		{
			int[] tagValue = new int[1];
			int[] valueStart = new int[1];
			int[] valueEnd = new int[1];
			int[] elementBegin = new int[1];
			int[] elementEnd = new int[1];
			if (!ScanBuffer(position, limit, tagValue, valueStart, valueEnd, elementBegin, elementEnd))
			{
				throw new RBi(ErrorDecoding, "No more data.");
			}
			// Trailing bytes after the single element are rejected.
			if (elementEnd[0] != limit)
			{
				throw new RBi(ErrorDecoding, "Too much data.");
			}
			tag = tagValue[0];
			if ((tag & FormConstructed) == FormConstructed)
			{
				children = new RCi();
				int pos = valueStart[0];
				int end = valueEnd[0];
				while (pos < end)
				{
					if (!ScanBuffer(pos, end, tagValue, valueStart, valueEnd, elementBegin, elementEnd))
					{
						throw new RBi(ErrorDecoding, "No more data.");
					}
					// The child holds the element with its header, and its tag is preset, so
					// `FindChild` can match it without reading.
					BerBuffer child = new BerBuffer(RHz.D(buffer, elementBegin[0], elementEnd[0] - elementBegin[0]));
					child.tag = tagValue[0];
					children.Add(child);
					pos = elementEnd[0];
				}
			}
		}

		/// <summary>
		/// Recursively parses every level, so the tree is complete after one call.
		/// </summary>
		public void ParseAll()
		{
			ParseChildren();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).ParseAll();
			}
		}

		public int GetChildCount()
		{
			if (children != null)
			{
				return children.T();
			}
			return 0;
		}

		public BerBuffer GetChild(int index)
		{
			return (BerBuffer)children.s(index);
		}

		/// <summary>
		/// Returns the first child with a matching identifier octet, or null.
		/// </summary>
		public BerBuffer FindChild(int tagValue)
		{
			for (int i = 0; i < GetChildCount(); i++)
			{
				if (GetChild(i).GetTag() == tagValue)
				{
					return GetChild(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Same scan as `ScanElement`, over this buffer's own array. It differs in throwing error
		/// 446 for more than four length octets or a negative length, where `ScanElement` returns
		/// false.
		/// </summary>
		private bool ScanBuffer(int start, int end, int[] tagValue, int[] valueStart, int[] valueEnd, int[] elementBegin, int[] elementEnd)
		{
			int offset = start;
			int length = 0;
			bool indefinite = false;
			elementBegin[0] = offset;
			if (end > buffer.Length)
			{
				end = buffer.Length;
			}
			if (end - offset < 2)
			{
				return false;
			}
			// identifier first octet
			tagValue[0] = buffer[offset++] & ByteMask;
			int lengthByte = buffer[offset++] & ByteMask;
			if (tagValue[0] == 0 && lengthByte == 0)
			{
				valueStart[0] = offset;
				valueEnd[0] = offset;
				elementEnd[0] = offset;
				return true;
			}
			if ((lengthByte & 0x80) > 0)
			{
				lengthByte = (byte)(lengthByte & 0x7f);
				if (lengthByte > 4)
				{
					throw new RBi(ErrorDecoding, "Error decoding.");
				}
				if (lengthByte == 0)
				{
					indefinite = true;
				}
				else
				{
					if (lengthByte > end - offset)
					{
						return false;
					}
					for (int i = 0; i < lengthByte; i++)
					{
						length = length << 8 | buffer[offset++] & ByteMask;
					}
				}
			}
			else
			{
				length = lengthByte;
			}
			if (length < 0)
			{
				throw new RBi(ErrorDecoding, "Error decoding.");
			}
			valueStart[0] = offset;
			if (indefinite)
			{
				if ((tagValue[0] & FormConstructed) == FormConstructed)
				{
					// Cannot do better than search for two zero octets that are
					// interpreted as EOC..
					int[] innerTag = new int[1];
					int[] innerValueStart = new int[1];
					int[] innerValueEnd = new int[1];
					int[] innerBegin = new int[1];
					int[] innerEnd = new int[1];
					int depth = 1;
					int pos = offset;
					while (pos < end)
					{
						if (end - pos >= 2 && (buffer[pos] & FormConstructed) == FormConstructed && (buffer[pos + 1] & ByteMask) == LengthLongForm)
						{
							// nested constructed element with indefinite length
							depth++;
							pos += 2;
							continue;
						}
						if (!ScanBuffer(pos, end, innerTag, innerValueStart, innerValueEnd, innerBegin, innerEnd))
						{
							return false;
						}
						if (innerTag[0] == 0 && innerEnd[0] - innerBegin[0] == 2)
						{
							depth--;
							if (depth == 0)
							{
								valueEnd[0] = innerEnd[0] - 2;
								elementEnd[0] = innerEnd[0];
								return true;
							}
						}
						pos = innerEnd[0];
					}
					return false;
				}
				// Primitive case: look for two immediately following zero octets
				for (int pos = offset; pos < end - 1; pos++)
				{
					byte first = buffer[pos];
					byte second = buffer[pos + 1];
					if ((first & ~FormConstructed) == 0 && (second & ~FormConstructed) == 0)
					{
						valueEnd[0] = pos;
						elementEnd[0] = pos + 2;
						return true;
					}
				}
				return false;
			}
			// 'Normal' case (where found length should match the
			// actual length of the encoding)
			if (length <= end - offset)
			{
				valueEnd[0] = offset + length;
				elementEnd[0] = offset + length;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts a constructed element with an indefinite-length header. The mark records
		/// `output.c()`, and `EndConstructed` later treats that mark as the offset of the tag
		/// octet, with the 0x80 placeholder after it.
		/// </summary>
		public void BeginConstructed(int tagValue)
		{
			PushMark((int)output.c());
			try
			{
				output.PC(new byte[] { (byte)tagValue, 0x80 });
			}
			catch (System.Exception e)
			{
				throw new RBi(e);
			}
		}

		public void EndConstructed()
		{
			EndConstructed(false);
		}

		/// <summary>
		/// Closes the most recently begun constructed element, so calls must nest in reverse order
		/// of their `BeginConstructed` calls.
		/// </summary>
		public void EndConstructed(bool indefinite)
		{
			int mark = PopMark();
			if (indefinite)
			{
				// Keeps the 0x80 header and closes it with an end-of-contents pair.
				try
				{
					output.PC(new byte[2]);
				}
				catch (System.Exception e)
				{
					throw new RBi(e);
				}
			}
			else
			{
				// Content length is everything after the two-octet header at the mark.
				int headerSize = mark + 2;
				int contentLength = (int)output.c() - headerSize;
				byte[] encoded = output.X();
				// Short lengths replace the 0x80 placeholder in place.
				if (contentLength < 0x80)
				{
					encoded[mark + 1] = (byte)contentLength;
				}
				else
				{
					//
					//  DEFINITE-LENGTH LONG FORM
					//
					byte[] lengthBytes = new byte[4];
					// Builds the length octets big-endian from the right. For example, 300 gives
					// 01 2C with `count` 2, and the header becomes 30 82 01 2C.
					int count = 0;
					int remaining = contentLength;
					while (remaining > 0)
					{
						lengthBytes[3 - count] = (byte)(remaining & ByteMask);
						remaining >>= 8;
						count++;
					}
					encoded[mark + 1] = (byte)(count | 0x80);
					// Inserting the length octets shifts only bytes after this header, so marks of
					// enclosing open elements, which lie earlier, stay valid.
					byte[] expanded = new byte[encoded.Length + count];
					RBH.Y(encoded, 0, expanded, 0, mark + 2);
					RBH.Y(lengthBytes, 4 - count, expanded, mark + 2, count);
					RBH.Y(encoded, mark + 2, expanded, mark + 2 + count, encoded.Length - mark - 2);
					encoded = expanded;
				}
				// The patched bytes replace the previous output as a whole.
				output.h();
				try
				{
					output.PC(encoded);
				}
				catch (System.Exception e)
				{
					throw new RBi(e);
				}
			}
		}

		/// <summary>
		/// 0x30 is the SEQUENCE tag (16) with the constructed bit (32).
		/// </summary>
		public void BeginSequence()
		{
			Sc(0x30);
		}

		public void EndSequence()
		{
			EndSequence(false);
		}

		public void EndSequence(bool indefinite)
		{
			EndConstructed(indefinite);
		}

		public void BeginConstructedOctetString()
		{
			BeginConstructed(0x24);
		}

		public void EndConstructedOctetString()
		{
			EndConstructedOctetString(false);
		}

		public void EndConstructedOctetString(bool indefinite)
		{
			EndConstructed(indefinite);
		}

		public void BeginSet()
		{
			BeginConstructed(0x31);
		}

		public void EndSet()
		{
			EndSet(false);
		}

		public void EndSet(bool indefinite)
		{
			EndConstructed(indefinite);
		}

		/// <summary>
		/// Each `BeginConstructed` pushes one mark, and each `EndConstructed` pops one.
		/// </summary>
		private void PushMark(int mark)
		{
			marks.Add(mark);
		}

		/// <summary>
		/// An end call with no open constructed element throws error 445 instead of returning a
		/// mark.
		/// </summary>
		private int PopMark()
		{
			if (marks.T() <= 0)
			{
				throw new RBi(445, "Asn encoding error.");
			}
			int mark = (int)marks.c();
			marks.ky(marks.T() - 1);
			return mark;
		}

		private void Sc(int tagValue)
		{
			BeginConstructed(tagValue);
		}
	}
}
