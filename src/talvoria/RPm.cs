/*
 * Produces a compressed, encoded form of a source stream while it is being read. The constructor
 * encodes the surrounding structure without content and splits it at g.M into a header and a
 * trailer. Reads drain a buffer that FillBuffer refills state by state: header, then the
 * compressed message headers if any, then compressed source chunks, then the trailer, then end.
 * Each compressed piece is framed as an OCTET STRING, and one compressor carries its state across
 * all of them.
 */
namespace talvoria;
using System;
using System.Runtime.CompilerServices;

internal sealed class RPm : RCD
{
	private const int StateHeader = 0;

	private const int StateMessageHeaders = 1;

	private const int StateContent = 2;

	private const int StateTrailer = 3;

	private const int StateDone = 4;

	/// <summary>
	/// One tag byte, one length-of-length byte and up to four length bytes; FillBuffer uses the
	/// literal 6.
	/// </summary>
	private const int MaxLengthPrefix = 6;

	private RCD source;

	private int length;

	private int position;

	private byte[] header;

	private byte[] trailer;

	private int state;

	private RHQ compressor;

	private ROO logger;

	private byte[] buffer = new byte[0];

	private string messageHeaders = "";

	internal RPm(RCD input, string headers, ROO log)
	{
		source = input;
		messageHeaders = headers;
		logger = log;
		iUD compressedData = new iUD();
		compressedData.B.X.L = "1.2.840.113549.1.9.16.3.8";
		compressedData.B.I.B(false);
		compressedData.c.r.M = new ieD();
		compressedData.c.t.L = "1.2.840.113549.1.7.1";
		iGU g = new iel
		{
			r = { M = compressedData },
			t = 
			{
				L = "1.2.840.113549.1.9.16.1.9"
			}
		}.g();
		header = RHz.D(g.u, 0, g.M);
		trailer = RHz.D(g.u, g.M, g.u.Length - g.M);
		compressor = new RHQ();
	}

	/// <summary>
	/// Keeps refilling, since a refill can yield no bytes when the compressor returns nothing;
	/// returns -1 once the end state sets length to -1.
	/// </summary>
	public override int tm()
	{
		while (position >= length)
		{
			FillBuffer();
			if (length < 0)
			{
				return -1;
			}
		}
		return buffer[position++];
	}

	public override int kP(byte[] b)
	{
		return EF(b, 0, b.Length);
	}

	/// <summary>
	/// Keeps copying across refills until f bytes are copied or the end is reached, returning -1
	/// only if nothing was copied.
	/// </summary>
	public override int EF(byte[] b, int d, int f)
	{
		int num = 0;
		while (num < f)
		{
			int num2;
			if (position >= length)
			{
				FillBuffer();
			}
			if (length >= 0)
			{
				num2 = Math.Min(f - num, length - position);
				RBH.Y(buffer, position, b, d + num, num2);
				num += num2;
				position += num2;
				continue;
			}
			return (num == 0) ? -1 : num;
		}
		return num;
	}

	public override int tS()
	{
		int num = length - position + source.tS();
		if (num <= 0)
		{
			return 0;
		}
		return num;
	}

	public override void tG()
	{
		source.tG();
	}

	private void FillBuffer()
	{
		int num;
		position = (num = 0);
		length = num;
		switch (state)
		{
		case 0:
			buffer = RHz.B(header);
			length = buffer.Length;
			if (messageHeaders.Length > 0)
			{
				state = 1;
			}
			else
			{
				state = 2;
			}
			break;
		case 1:
		{
			state = 2;
			byte[] array = compressor.e(RHz.Hf(messageHeaders));
			if (array.Length != 0)
			{
				buffer = new byte[array.Length + 6];
				int num2 = WriteOctetStringHeader(buffer, array.Length);
				RBH.Y(array, 0, buffer, num2, array.Length);
				length = array.Length + num2;
			}
			break;
		}
		case 2:
		{
			byte[] b = new byte[65536];
			int num3 = source.kP(b);
			byte[] array2;
			if (num3 > 0)
			{
				array2 = compressor.L(b, 0, num3);
			}
			else
			{
				array2 = compressor.q();
				state = 3;
			}
			if (array2.Length != 0)
			{
				buffer = new byte[array2.Length + 6];
				int num4 = WriteOctetStringHeader(buffer, array2.Length);
				RBH.Y(array2, 0, buffer, num4, array2.Length);
				length = array2.Length + num4;
			}
			break;
		}
		case 3:
			buffer = RHz.B(trailer);
			length = buffer.Length;
			state = 4;
			break;
		case 4:
			buffer = new byte[0];
			length = -1;
			Log(logger, 1, "Compression complete", "INFO");
			break;
		}
	}

	/// <summary>
	/// Writes tag 4 and a DER length: short form below 128, otherwise 0x80 plus the minimal count
	/// of big-endian length bytes. For 300 (0x012C) it writes 04 82 01 2C and returns 4.
	/// </summary>
	private static int WriteOctetStringHeader(byte[] target, int contentLength)
	{
		int num = 0;
		target[num++] = 4;
		if (contentLength < 128)
		{
			target[num++] = (byte)contentLength;
		}
		else
		{
			int num2 = 0;
			for (int i = 0; i < 4; i++)
			{
				if (contentLength >> 8 * i != 0)
				{
					num2 = i + 1;
				}
			}
			target[num++] = (byte)(num2 | 0x80);
			for (int num3 = num2; num3 > 0; num3--)
			{
				target[num++] = (byte)((contentLength >>> 8 * num3 - 8) & 0xFF);
			}
		}
		return num;
	}

	private static void Log(ROO log, int level, string message, string category)
	{
		if (log != null && log.OW() >= level && log.Ot())
		{
			log.Ej(level, message, category);
		}
	}
}
