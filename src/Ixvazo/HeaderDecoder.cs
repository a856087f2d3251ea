/*
 * Walks a header laid out like a gzip member header, one ProcessInput call per field. Each call
 * sets State and the number of bytes StreamDecoder.ReadInto must gather before the next call.
 * After a 3-byte lead-in and the flag byte, it skips 6 fixed bytes. It then visits only the
 * optional parts whose flag bits are set: the extra field, the zero-terminated file name, the
 * zero-terminated comment and a 2-byte header CRC. A remaining count of 0 marks the header as
 * complete, and field contents are neither stored nor checked.
 */
using System;

namespace Ixvazo {

	internal sealed class HeaderDecoder : StreamDecoder
	{

		internal const int StateStart = 100;
		internal const int StateFlags = 110;
		internal const int StateFlagsRead = 120;
		internal const int StateExtraLength = 130;
		internal const int StateExtraSkip = 131;
		internal const int StateFileName = 140;
		internal const int StateComment = 150;
		internal const int StateHeaderCrc = 160;

		/// <summary>
		/// Flag byte from the header: bit 4 selects the extra field, 8 the file name, 16 the
		/// comment and 2 the header CRC, and the parts are visited in that order.
		/// </summary>
		internal int HeaderFlags;
		internal int State = StateStart;
		
		internal TextBuffer Buffer = new TextBuffer();

		public HeaderDecoder()
		{

			// The first step takes 3 bytes, which are not examined.
			SetRemainingCount(3);
			State = StateStart;
		}

		public override void ProcessInput(byte[] data, int start, int length)
		{
			int current = State;

			switch (current)
			{
				case StateStart:
				{
					State = StateFlags;
					SetRemainingCount(1);
					break;
				}
				case StateFlags:
				{
					HeaderFlags = data[start];
					State = StateFlagsRead;
					// Six fixed bytes follow the flag byte and are skipped before any optional
					// part.
					SetRemainingCount(6);
					break;
				}
				case StateFlagsRead:
				{
					if ((HeaderFlags & 4) != 0)
					{
						State = StateExtraLength;
						SetRemainingCount(2);
					}
					else if ((HeaderFlags & 8) != 0)
					{
						State = StateFileName;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 16) != 0)
					{
						State = StateComment;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 2) != 0)
					{
						State = StateHeaderCrc;
						SetRemainingCount(2);
					}
					else
					{
						// With no optional parts the count drops to 0, which ends decoding while
						// State stays at StateFlagsRead.
						SetRemainingCount(0);

					}

					break;
				}
				case StateExtraLength:
				{
					// The length is little-endian: bytes 0x10 0x01 give 16 + 256 = 272 extra bytes
					// to skip, and a length of 0 moves straight on to the next part.
					int low = data[start] & 255;
					int high = data[start+1] & 255;
					int extraLength = low + (high << 8);
					if (extraLength > 0)
					{
						State = StateExtraSkip;
						SetRemainingCount(extraLength);
						break;
					}

					if ((HeaderFlags & 8) != 0)
					{
						State = StateFileName;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 16) != 0)
					{
						State = StateComment;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 2) != 0)
					{
						State = StateHeaderCrc;
						SetRemainingCount(2);
					}
					else
					{
						SetRemainingCount(0);
					}

					break;
				}
				case StateExtraSkip:
				{
					SetRemainingCount(0);

					if ((HeaderFlags & 8) != 0)
					{
						State = StateFileName;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 16) != 0)
					{
						State = StateComment;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 2) != 0)
					{
						State = StateHeaderCrc;
						SetRemainingCount(2);
					}
					else
					{
						SetRemainingCount(0);
					}


					break;
				}
				case StateFileName:
				{
					// The name and the comment are taken one byte at a time; returning with the
					// count still at 1 requests the next byte, until a zero byte ends the field.
					if ((data[start] & 255) != 0)
					{
						return;
					}

					if ((HeaderFlags & 16) != 0)
					{
						State = StateComment;
						SetRemainingCount(1);
					}
					else if ((HeaderFlags & 2) != 0)
					{
						State = StateHeaderCrc;
						SetRemainingCount(2);
					}
					else
					{
						SetRemainingCount(0);
					}

					break;
				}
				case StateComment:
				{
					if ((data[start] & 255) != 0)
					{
						return;
					}

					if ((HeaderFlags & 2) != 0)
					{
						State = StateHeaderCrc;
						SetRemainingCount(2);
					}
					else
					{
						SetRemainingCount(0);
					}

					break;
				}
				case StateHeaderCrc:
				{
					SetRemainingCount(0);
					break;
				}
			}
		}
	}
}
