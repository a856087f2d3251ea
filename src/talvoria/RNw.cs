/*
 * Maps tag bytes to packet objects and moves packets between their byte form and an RCi list. q
 * builds the matching class from a tag, and D parses a whole byte range, collecting every chunk of
 * a partial body before handing it to the packet. f reads one packet from an RfO stream; packets
 * whose QN() is true are cast to RNm and keep only their leading bytes, reading the rest later
 * through the stream. L writes packets back with a new-format or old-format header, and the
 * new-format flag set in q decides how every later length is read.
 */
namespace talvoria
{
	internal sealed class RNw
	{
		public static RNT q(byte tag)
		{
			// Bit 6 of the tag marks the new format; types outside 1 to 19 give null, which the
			// callers here turn into RBi 107.
			bool newFormat = RwY.IP(tag, 6);
			int packetType = RwY.IJ(tag);
			if (packetType <= 0 || packetType >= 20)
			{
				return null;
			}
			RNT packet = null;
			switch (packetType)
			{
				case 1:
					packet = new RNP();
					break;
				case 11:
					packet = new RNR();
					break;
				case 8:
					packet = new RfA();
					break;
				case 3:
					packet = new Rwj();
					break;
				case 4:
					packet = new RNG();
					break;
				case 9:
					packet = new RwA();
					break;
				case 18:
					packet = new RwQ();
					break;
				case 5:
					packet = new RNU();
					break;
				case 7:
					packet = new RND();
					break;
				case 14:
					packet = new RNe();
					break;
				case 6:
					packet = new RNO();
					break;
				case 2:
					packet = new RNl();
					break;
				case 17:
					packet = new RNf();
					break;
				case 12:
					packet = new RNx();
					break;
				case 10:
					packet = new RNV();
					break;
				case 19:
					packet = new RNN();
					break;
				case 13:
					packet = new RNk();
					break;
				// Types 15 and 16, which have no class of their own, get a plain RNT carrying the
				// type.
				default:
				{
					packet = new RNT();
					packet.U(packetType);
					break;
				}
			}
			packet.T(newFormat);
			return packet;
		}
		public static bool D(RNT packet)
		{
			return packet.g() <= 0;
		}
		public static void T(RCi packets, byte[] data, int length)
		{
			RNw.D(packets, data, 0, length);
		}
		/// <summary>
		/// Returns without parsing when data is null or holds fewer than offset + length bytes;
		/// each tag needs bit 7 set, and any length running past the end throws RBi 105.
		/// </summary>
		public static void D(RCi packets, byte[] data, int offset, int length)
		{
			int end = offset + length;
			if (data == null || RwY.Ix(data) < end)
			{
				return;
			}
			RBx body = new RBx();
			byte[] header = new byte[5];
			while (offset < end)
			{
				body.w();
				byte tag = data[offset++];
				if (!RwY.IP(tag, 7))
				{
					throw new RBi(105, RwY.It(105));
				}
				RNT packet = RNw.q(tag);
				if (packet == null)
				{
					throw new RBi(107, RwY.It(107));
				}
				// One pass per body chunk: the new format reads a length byte on each pass and
				// repeats while RNT.mU marks the chunk partial, while the old format keeps its
				// length type in the tag itself.
				do
				{
					if (packet.U() && offset >= end)
					{
						throw new RBi(105, RwY.It(105));
					}
					header[0] = packet.U() ? data[offset++] : tag;
					int lengthBytes = RNT.X(header, packet.U(), true);
					if (lengthBytes < 0 || lengthBytes > end - offset)
					{
						throw new RBi(105, RwY.It(105));
					}
					for (int index = 0; index < lengthBytes; index++)
					{
						header[index + 1] = data[offset++];
					}
					int bodyLength = RNT.X(header, packet.U(), false);
					// A negative old-format length takes every remaining byte as the body.
					if (!packet.U() && bodyLength < 0)
					{
						body.X(RHz.D(data, offset, end - offset));
						offset = end;
					}
					else
					{
						if (bodyLength < 0 || bodyLength > end - offset)
						{
							throw new RBi(105, RwY.It(105));
						}
						body.X(RHz.D(data, offset, bodyLength));
						offset += bodyLength;
					}
				}
				while (packet.U() && RNT.mU(header[0]));
				packet.I(body.X(), body.n());
				packets.Add((object)packet);
			}
		}
		/// <summary>
		/// Reads one packet; a first value of 0 or below returns with nothing added, and the packet
		/// is added to the list before its body is read.
		/// </summary>
		public static void f(RfO input, RCi packets)
		{
			RNT packet = null;
			int value = 0;
			value = input.EZ();
			if (value <= 0)
			{
				return;
			}
			byte tag = (byte)(value & 255);
			if (!RwY.IP(tag, 7))
			{
				throw new RBi(105, RwY.It(105));
			}
			packet = RNw.q(tag);
			if (packet == null)
			{
				throw new RBi(107, RwY.It(107));
			}
			packets.Add((object)packet);
			byte[] header = new byte[5];
			byte[] chunk = new byte[131072];
			bool headerIncomplete = false;
			RBx body = new RBx();
			do
			{
				if (packet.U())
				{
					value = input.EZ();
					if (value < 0)
					{
						throw new RBi(105, RwY.It(105));
					}
					header[0] = (byte)value;
				}
				else
				{
					header[0] = tag;
				}
				int lengthBytes = RNT.X(header, packet.U(), true);
				for (int index = 0; index < lengthBytes; index++)
				{
					value = input.EZ();
					if (value < 0)
					{
						throw new RBi(105, RwY.It(105));
					}
					header[index + 1] = (byte)value;
				}
				int length = RNT.X(header, packet.U(), false);
				// Streaming packets get the stream as their source and only their leading prefix
				// read here; Y records what is left of the chunk for RNm.a to read later.
				if (packet.QN())
				{
					RNm streamPacket = (RNm)packet;
					bool partial = false;
					streamPacket.s(input);
					if (packet.U())
					{
						partial = RNT.mU(header[0]);
						streamPacket.B(partial);
					}
					// A literal packet (type 11) keeps its name in the prefix too: QC() bytes,
					// then the name length that J reports from them. Example with a 512-byte
					// partial chunk, QC() 6 and a 4-byte name: 6 bytes are read, length becomes
					// 506, remaining is 6 + 506 - 10 = 502, so 4 more bytes are read and 502 stay
					// in the stream.
					if (packet.K() == 11)
					{
						RNR literalPacket = (RNR)packet;
						if (partial)
						{
							int buffered = body.n();
							if (buffered == 0)
							{
								value = input.VE(chunk, streamPacket.QC());
								if (value != streamPacket.QC())
								{
									throw new RBi(105, RwY.It(105));
								}
								body.J(chunk, streamPacket.QC());
								buffered = value;
							}
							else
							{
								value = 0;
							}
							length -= value;
							int nameLength = literalPacket.J(body.X());
							int headerLength = streamPacket.QC() + nameLength;
							int remaining = buffered + length - headerLength;
							// If the prefix runs past this chunk, the whole chunk is read and the
							// outer loop reads the next partial length; on later passes value is 0
							// because the QC() bytes are already buffered.
							if (remaining < 0)
							{
								headerIncomplete = true;
							}
							else
							{
								headerIncomplete = false;
								length = headerLength - buffered;
								streamPacket.Y(remaining);
							}
						}
						else
						{
							value = input.VE(chunk, streamPacket.QC());
							if (value < streamPacket.QC())
							{
								throw new RBi(105, RwY.It(105));
							}
							streamPacket.Y(length - streamPacket.QC() - literalPacket.J(chunk));
							length = literalPacket.J(chunk);
							body.J(chunk, streamPacket.QC());
						}
					}
					else
					{
						streamPacket.Y(length - streamPacket.QC());
						length = streamPacket.QC();
					}
					while (length > 0)
					{
						value = input.VE(chunk, ((length != -1 && length < 131072) ? length : 131072));
						if (value <= 0)
						{
							throw new RBi(105, RwY.It(105));
						}
						body.J(chunk, value);
						length -= value;
					}
				}
				else
				{
					// Other packets read their whole body; a length of -1 reads until the stream
					// returns nothing, and any other shortfall throws RBi 105.
					while (length > 0 || length == -1)
					{
						value = input.VE(chunk, ((length != -1 && length < 131072) ? length : 131072));
						if (value > 0)
						{
							body.J(chunk, value);
							if (length != -1)
							{
								length -= value;
							}
						}
						else
						{
							if (length == -1)
							{
								break;
							}
							throw new RBi(105, RwY.It(105));
						}
					}
				}
			}
			while (headerIncomplete || (!packet.QN() && packet.U() && RNT.mU(header[0])));
			packet.I(body.X(), body.n());
		}
		public static void X(RCi packets, RBx output)
		{
			if (packets == null)
			{
				return;
			}
			RNw.L(packets, 0, packets.T(), output);
		}
		/// <summary>
		/// Writes packets from start up to end - 1. The new format uses tag 128|64|type and RNT.a
		/// for the length; the old format picks the length type by body size: over 65535 gives type
		/// 2 with 4 bytes, over 255 gives type 1 with 2 bytes, otherwise 1 byte. Example: a
		/// 300-byte type 2 body gets tag 137 and a 2-byte length.
		/// </summary>
		public static void L(RCi packets, int start, int end, RBx output)
		{
			RBx body = new RBx();
			for (int index = start; packets != null && index < end; index++)
			{
				RNT packet = (RNT)packets.s(index);
				int tag = 128;
				body.K(packet.Y(), packet.g());
				if (packet.U())
				{
					tag |= 64;
					tag |= (packet.K() & 63);
					output.Y((byte)(tag & 255));
					RNT.a(output, body.n(), false);
				}
				else
				{
					int lengthBytes = 0;
					tag |= (packet.K() & 15) << 2;
					if (body.n() > 65535)
					{
						tag |= 2;
						lengthBytes = 4;
					}
					else if (body.n() > 255)
					{
						tag |= 1;
						lengthBytes = 2;
					}
					else
					{
						lengthBytes = 1;
					}
					output.Y((byte)(tag & 255));
					RwY.NB(output, body.n(), lengthBytes);
				}
				output.J(body.X(), body.n());
			}
		}
	}
}
