namespace Ixvazo
{
	/// <summary>
	/// Creates, reads and writes lists of packets
	/// </summary>
	internal sealed class PacketStream2
	{
		/// <summary>
		/// Size of the scratch buffer for stream reads, 128 KiB; bigger bodies are read in several
		/// passes.
		/// </summary>
		private const int ChunkSize = 131072;

		/// <summary>
		/// Create an empty packet for the specified packet header byte
		/// </summary>
		/// <param name="tagByte">the first byte of the packet header</param>
		/// <returns>the new packet, null if the tag is out of range</returns>
		public static Packet CreatePacket(byte tagByte)
		{
			// Bit 6 of the header byte selects the new packet format, where the tag takes the low
			// six bits.
			bool isNewFormat = PgpCryptoHelper.IsBitSet(tagByte, 6);
			int tag = PgpCryptoHelper.GetPacketTag(tagByte);
			// Only tags 1 to 19 are accepted; callers treat null as an unknown packet.
			if (tag <= 0 || tag >= 20)
				return null;

			Packet packet = null;
			switch (tag)
			{
				case 1:
					packet = new PublicKeyEncryptedSessionKeyPacket();
					break;
				case 11:
					packet = new LiteralDataPacket();
					break;
				case 8:
					packet = new CompressedDataPacket();
					break;
				case 3:
					packet = new SymmetricKeyEncryptedSessionKeyPacket();
					break;
				case 4:
					packet = new OnePassSignaturePacket();
					break;
				case 9:
					packet = new EncryptedDataPacket();
					break;
				case 18:
					packet = new IntegrityProtectedDataPacket();
					break;
				case 5:
					packet = new SecretKeyPacket();
					break;
				case 7:
					packet = new SecretSubkeyPacket();
					break;
				case 14:
					packet = new PublicSubkeyPacket();
					break;
				case 6:
					packet = new PublicKeyPacket();
					break;
				case 2:
					packet = new SignaturePacket();
					break;
				case 17:
					packet = new UserAttributePacket();
					break;
				case 12:
					packet = new TrustPacket();
					break;
				case 10:
					packet = new MarkerPacket();
					break;
				case 19:
					packet = new ModificationDetectionPacket();
					break;
				case 13:
					packet = new UserIdPacket();
					break;
				default:
					// Tags inside the range with no dedicated class still get a plain packet, so
					// their bodies survive a round trip.
					packet = new Packet();
					packet.SetTag(tag);
					break;
			}
			// The format flag must be set before reading, because header length parsing depends on
			// it.
			packet.SetNewFormat(isNewFormat);
			return packet;
		}

		/// <summary>
		/// Checks whether the packet has no body
		/// </summary>
		/// <param name="packet">the packet to check</param>
		/// <returns>true if the packet body is empty</returns>
		public static bool IsEmptyPacket(Packet packet)
		{
			return packet.GetBodyLength() <= 0;
		}

		/// <summary>
		/// Read all packets from the start of the specified buffer.
		/// </summary>
		/// <param name="list">the list that receives the packets</param>
		/// <param name="buffer">the buffer that contains the packets</param>
		/// <param name="length">the number of bytes to read</param>
		public static void ReadPackets(ObjectList list, byte[] buffer, int length)
		{
			ReadPacketsFromBuffer(list, buffer, 0, length);
		}

		/// <summary>
		/// Read all packets from a range of the specified buffer.
		/// </summary>
		/// <param name="list">the list that receives the packets</param>
		/// <param name="buffer">the buffer that contains the packets</param>
		/// <param name="offset">the position of the first packet</param>
		/// <param name="count">the number of bytes to read</param>
		public static void ReadPacketsFromBuffer(ObjectList list, byte[] buffer, int offset, int count)
		{
			int end = offset + count;
			// A range that goes past the buffer makes this return without reading anything and
			// without throwing.
			if (buffer == null || PgpCryptoHelper.GetLengthOrZero(buffer) < end)
				return;

			TextBuffer body = new TextBuffer();
			byte[] header = new byte[5];
			while (offset < end)
			{
				body.Clear();
				byte tagByte = buffer[offset++];
				// Every packet header byte must have bit 7 set; anything else means the stream is
				// not OpenPGP.
				if (!PgpCryptoHelper.IsBitSet(tagByte, 7))
					throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
				Packet packet = CreatePacket(tagByte);
				if (packet == null)
					throw new PgpException(107, PgpCryptoHelper.GetErrorDescription(107));

				// New-format partial lengths repeat the length header for each chunk; the chunks
				// are joined into one body.
				do
				{
					if (packet.IsNewFormat())
					{
						if (offset >= end)
							throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
						// New-format packets keep the length in the following bytes; old-format
						// packets encode the length type in the tag byte itself.
						header[0] = buffer[offset++];
					}
					else
						header[0] = tagByte;
					int headerLength = Packet.GetPacketLength(header, packet.IsNewFormat(), true);
					// The header scratch buffer holds at most four length bytes after the first
					// byte, so longer headers are rejected.
					if (headerLength < 0 || headerLength > header.Length - 1 || headerLength > end - offset)
						throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
					for (int i = 0; i < headerLength; i++)
						header[i + 1] = buffer[offset++];
					int length = Packet.GetPacketLength(header, packet.IsNewFormat(), false);
					// An old-format indeterminate length only happens here, and it takes up the
					// rest of the range.
					if (!packet.IsNewFormat() && length < 0)
					{
						// Indeterminate length: the body runs to the end of the buffer
						body.Append(StringHelper.CopyRange(buffer, offset, end - offset));
						offset = end;
					}
					else
					{
						if (length < 0 || length > end - offset)
							throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
						body.Append(StringHelper.CopyRange(buffer, offset, length));
						offset += length;
					}
				}
				while (packet.IsNewFormat() && Packet.IsPartialLengthHeader(header[0]));

				packet.SetBody(body.GetBytes(), body.GetLength());
				list.Add(packet);
			}
		}

		/// <summary>
		/// Read the next packet from the specified source.
		/// </summary>
		/// <remarks>
		/// Streaming packets keep only their leading bytes, the rest of the data is read on demand.
		/// </remarks>
		/// <param name="source">the source to read from</param>
		/// <param name="list">the list that receives the packet</param>
		public static void ReadPacketsFromStream(IReadCounter source, ObjectList list)
		{
			Packet packet = null;
			int value = source.ReadByte();
			// A zero byte or end of data ends reading with no packet added.
			if (value > 0)
			{
				byte tagByte = (byte)(value & 255);
				if (!PgpCryptoHelper.IsBitSet(tagByte, 7))
					throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
				packet = CreatePacket(tagByte);
				if (packet == null)
					throw new PgpException(107, PgpCryptoHelper.GetErrorDescription(107));
				// The packet is added before its body is read, so a streaming packet is already in
				// the list when reading stops at its leading bytes.
				list.Add(packet);

				byte[] header = new byte[5];
				byte[] chunk = new byte[ChunkSize];
				bool needMoreData = false;
				TextBuffer body = new TextBuffer();
				do
				{
					if (packet.IsNewFormat())
					{
						value = source.ReadByte();
						if (value < 0)
							throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
						header[0] = (byte)value;
					}
					else
						header[0] = tagByte;

					int headerLength = Packet.GetPacketLength(header, packet.IsNewFormat(), true);
					for (int i = 0; i < headerLength; i++)
					{
						value = source.ReadByte();
						if (value < 0)
							throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
						header[i + 1] = (byte)value;
					}
					int length = Packet.GetPacketLength(header, packet.IsNewFormat(), false);

					if (!packet.IsStreaming())
					{
						// Read the whole body, -1 reads up to the end of the source
						while (length > 0 || length == -1)
						{
							// Reads at most the remaining length or one chunk, whichever is
							// smaller; -1 reads chunks until the source is empty.
							value = source.Read(chunk, (length != -1 && length < ChunkSize) ? length : ChunkSize);
							if (value > 0)
							{
								body.Append(chunk, value);
								if (length != -1)
									length -= value;
							}
							else if (length == -1)
								break;
							else
								throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
						}
						// Non-streaming packets go back to the loop condition, which repeats for
						// each further partial chunk.
						continue;
					}

					PacketStream stream = (PacketStream)packet;
					bool isPartial = false;
					stream.SetInputSource(source);
					if (packet.IsNewFormat())
					{
						isPartial = Packet.IsPartialLengthHeader(header[0]);
						stream.SetPartial(isPartial);
					}

					// Tag 11 literal data: its variable-length header must be buffered in full
					// before the content is streamed.
					if (packet.GetTag() == 11)
					{
						LiteralDataPacket literal = (LiteralDataPacket)packet;
						if (isPartial)
						{
							int bufferedLength = body.GetLength();
							if (bufferedLength == 0)
							{
								// The first partial chunk needs at least GetPacketTag() bytes to
								// find the literal header length.
								value = source.Read(chunk, stream.GetPacketTag());
								if (value != stream.GetPacketTag())
									throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
								body.Append(chunk, stream.GetPacketTag());
								bufferedLength = value;
							}
							else
								value = 0;
							length -= value;

							int headerSize = stream.GetPacketTag() + literal.GetHeaderLength(body.GetBytes());
							int remaining = bufferedLength + length - headerSize;
							// If the header runs past this partial chunk, the loop reads the next
							// chunk header before the body is complete.
							if (remaining < 0)
							{
								// The literal header continues in the next partial chunk
								needMoreData = true;
							}
							else
							{
								needMoreData = false;
								// Only the rest of the literal header is read now; what remains
								// becomes the streamed data.
								length = headerSize - bufferedLength;
								stream.SetRemainingLength(remaining);
							}
						}
						else
						{
							value = source.Read(chunk, stream.GetPacketTag());
							if (value < stream.GetPacketTag())
								throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
							// Streamed remainder = body length minus the fixed lead bytes minus
							// the literal header. For example, 100 - 6 - 10 = 84.
							stream.SetRemainingLength(length - stream.GetPacketTag() - literal.GetHeaderLength(chunk));
							length = literal.GetHeaderLength(chunk);
							body.Append(chunk, stream.GetPacketTag());
						}
					}
					else
					{
						// For other streaming packets only the first GetPacketTag() bytes are
						// buffered and the rest is counted as remaining.
						stream.SetRemainingLength(length - stream.GetPacketTag());
						length = stream.GetPacketTag();
					}

					while (length > 0)
					{
						value = source.Read(chunk, (length < ChunkSize) ? length : ChunkSize);
						if (value > 0)
						{
							body.Append(chunk, value);
							length -= value;
						}
						else
							throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
					}
				}
				while (needMoreData || (!packet.IsStreaming() && packet.IsNewFormat() && Packet.IsPartialLengthHeader(header[0])));

				packet.SetBody(body.GetBytes(), body.GetLength());
			}
		}

		/// <summary>
		/// Write all packets of the list into the specified buffer.
		/// </summary>
		/// <param name="list">the packets to write</param>
		/// <param name="output">the buffer packets into</param>
		public static void WritePackets(ObjectList list, TextBuffer output)
		{
			if (list == null)
				return;
			WritePacketRange(list, 0, list.GetCount(), output);
		}

		/// <summary>
		/// Write a range of packets of the list into the specified buffer.
		/// </summary>
		/// <param name="list">the packets to write</param>
		/// <param name="start">the index of the first packet</param>
		/// <param name="end">the index after the last packet</param>
		/// <param name="output">the buffer packets into</param>
		public static void WritePacketRange(ObjectList list, int start, int end, TextBuffer output)
		{
			TextBuffer body = new TextBuffer();
			for (int index = start; list != null && index < end; index++)
			{
				Packet packet = (Packet)list.GetItem(index);
				// Bit 7 is always set in a packet header byte.
				int tag = 128;
				body.Assign(packet.GetBody(), packet.GetBodyLength());
				if (packet.IsNewFormat())
				{
					tag |= 64;
					// The new format keeps the full six-bit tag. The old format below keeps only
					// four bits, so tags above 15 cannot be written in the old format.
					tag |= packet.GetTag() & 63;
					output.AppendByte((byte)(tag & 255));
					Packet.WriteHeaderLength(output, body.GetLength(), false);
				}
				else
				{
					int lengthSize = 0;
					tag |= (packet.GetTag() & 15) << 2;
					// Old-format length type: 0 means one length byte (up to 255), 1 means two
					// bytes (up to 65535), 2 means four bytes.
					if (body.GetLength() > 65535)
					{
						tag |= 2;
						lengthSize = 4;
					}
					else if (body.GetLength() > 255)
					{
						tag |= 1;
						lengthSize = 2;
					}
					else
						lengthSize = 1;
					output.AppendByte((byte)(tag & 255));
					PgpCryptoHelper.AppendLongBigEndian(output, body.GetLength(), lengthSize);
				}
				output.Append(body.GetBytes(), body.GetLength());
			}
		}
	}
}
