/*
 * Computes a running 32-bit checksum over bytes, using a 256-entry lookup table that all instances
 * share. The static constructor sets the shared mask, allocates the table and fills it, so the
 * table is ready before any instance or static method reads it. Each instance keeps one register,
 * crc. UpdateByte, UpdateRange and UpdateBytes xor that register with XorMask, fold in the bytes
 * one at a time by a table lookup keyed on the low byte, then xor it again, so later calls
 * continue from the stored value. GetCrcValue and GetHashBytes read the register, ResetCrc starts
 * it over, and UpdateCrc does the bare table step on a value the caller holds, with no mask.
 */
namespace Ixvazo
{
	internal sealed class Crc32Checksum : IStreamReader
	{
		/// <summary>
		/// Xored into the register before and after each instance update. It is static, so changing
		/// it changes the results of every instance. The static constructor sets it to all ones.
		/// </summary>
		static internal uint XorMask;
		/// <summary>
		/// Holds one entry per possible byte value. Lookups index it with the low 8 bits of the
		/// register xor the input byte, so every index falls in 0 through 255.
		/// </summary>
		private static uint[] Table;
		/// <summary>
		/// Holds the checksum after the final mask xor. It starts at zero, the same state ResetCrc
		/// produces.
		/// </summary>
		private uint crc;

		/// <summary>
		/// Writes the 256 entries in order through a post-incremented index. Table must already be
		/// allocated with 256 slots, which the static constructor provides.
		/// </summary>
		private static void InitTable()
		{
			int index = 0;
			// Entry 0 is zero, so when the low byte of register xor input is zero, only the
			// shifted register remains.
			Table[index++] = 0u;
			Table[index++] = 1996959894u;
			Table[index++] = 3993919788u;
			Table[index++] = 2567524794u;
			Table[index++] = 124634137u;
			Table[index++] = 1886057615u;
			Table[index++] = 3915621685u;
			Table[index++] = 2657392035u;
			Table[index++] = 249268274u;
			Table[index++] = 2044508324u;
			Table[index++] = 3772115230u;
			Table[index++] = 2547177864u;
			Table[index++] = 162941995u;
			Table[index++] = 2125561021u;
			Table[index++] = 3887607047u;
			Table[index++] = 2428444049u;
			Table[index++] = 498536548u;
			Table[index++] = 1789927666u;
			Table[index++] = 4089016648u;
			Table[index++] = 2227061214u;
			Table[index++] = 450548861u;
			Table[index++] = 1843258603u;
			Table[index++] = 4107580753u;
			Table[index++] = 2211677639u;
			Table[index++] = 325883990u;
			Table[index++] = 1684777152u;
			Table[index++] = 4251122042u;
			Table[index++] = 2321926636u;
			Table[index++] = 335633487u;
			Table[index++] = 1661365465u;
			Table[index++] = 4195302755u;
			Table[index++] = 2366115317u;
			Table[index++] = 997073096u;
			Table[index++] = 1281953886u;
			Table[index++] = 3579855332u;
			Table[index++] = 2724688242u;
			Table[index++] = 1006888145u;
			Table[index++] = 1258607687u;
			Table[index++] = 3524101629u;
			Table[index++] = 2768942443u;
			Table[index++] = 901097722u;
			Table[index++] = 1119000684u;
			Table[index++] = 3686517206u;
			Table[index++] = 2898065728u;
			Table[index++] = 853044451u;
			Table[index++] = 1172266101u;
			Table[index++] = 3705015759u;
			Table[index++] = 2882616665u;
			Table[index++] = 651767980u;
			Table[index++] = 1373503546u;
			Table[index++] = 3369554304u;
			Table[index++] = 3218104598u;
			Table[index++] = 565507253u;
			Table[index++] = 1454621731u;
			Table[index++] = 3485111705u;
			Table[index++] = 3099436303u;
			Table[index++] = 671266974u;
			Table[index++] = 1594198024u;
			Table[index++] = 3322730930u;
			Table[index++] = 2970347812u;
			Table[index++] = 795835527u;
			Table[index++] = 1483230225u;
			Table[index++] = 3244367275u;
			Table[index++] = 3060149565u;
			Table[index++] = 1994146192u;
			Table[index++] = 31158534u;
			Table[index++] = 2563907772u;
			Table[index++] = 4023717930u;
			Table[index++] = 1907459465u;
			Table[index++] = 112637215u;
			Table[index++] = 2680153253u;
			Table[index++] = 3904427059u;
			Table[index++] = 2013776290u;
			Table[index++] = 251722036u;
			Table[index++] = 2517215374u;
			Table[index++] = 3775830040u;
			Table[index++] = 2137656763u;
			Table[index++] = 141376813u;
			Table[index++] = 2439277719u;
			Table[index++] = 3865271297u;
			Table[index++] = 1802195444u;
			Table[index++] = 476864866u;
			Table[index++] = 2238001368u;
			Table[index++] = 4066508878u;
			Table[index++] = 1812370925u;
			Table[index++] = 453092731u;
			Table[index++] = 2181625025u;
			Table[index++] = 4111451223u;
			Table[index++] = 1706088902u;
			Table[index++] = 314042704u;
			Table[index++] = 2344532202u;
			Table[index++] = 4240017532u;
			Table[index++] = 1658658271u;
			Table[index++] = 366619977u;
			Table[index++] = 2362670323u;
			Table[index++] = 4224994405u;
			Table[index++] = 1303535960u;
			Table[index++] = 984961486u;
			Table[index++] = 2747007092u;
			Table[index++] = 3569037538u;
			Table[index++] = 1256170817u;
			Table[index++] = 1037604311u;
			Table[index++] = 2765210733u;
			Table[index++] = 3554079995u;
			Table[index++] = 1131014506u;
			Table[index++] = 879679996u;
			Table[index++] = 2909243462u;
			Table[index++] = 3663771856u;
			Table[index++] = 1141124467u;
			Table[index++] = 855842277u;
			Table[index++] = 2852801631u;
			Table[index++] = 3708648649u;
			Table[index++] = 1342533948u;
			Table[index++] = 654459306u;
			Table[index++] = 3188396048u;
			Table[index++] = 3373015174u;
			Table[index++] = 1466479909u;
			Table[index++] = 544179635u;
			Table[index++] = 3110523913u;
			Table[index++] = 3462522015u;
			Table[index++] = 1591671054u;
			Table[index++] = 702138776u;
			Table[index++] = 2966460450u;
			Table[index++] = 3352799412u;
			Table[index++] = 1504918807u;
			Table[index++] = 783551873u;
			Table[index++] = 3082640443u;
			Table[index++] = 3233442989u;
			Table[index++] = 3988292384u;
			Table[index++] = 2596254646u;
			Table[index++] = 62317068u;
			Table[index++] = 1957810842u;
			Table[index++] = 3939845945u;
			Table[index++] = 2647816111u;
			Table[index++] = 81470997u;
			Table[index++] = 1943803523u;
			Table[index++] = 3814918930u;
			Table[index++] = 2489596804u;
			Table[index++] = 225274430u;
			Table[index++] = 2053790376u;
			Table[index++] = 3826175755u;
			Table[index++] = 2466906013u;
			Table[index++] = 167816743u;
			Table[index++] = 2097651377u;
			Table[index++] = 4027552580u;
			Table[index++] = 2265490386u;
			Table[index++] = 503444072u;
			Table[index++] = 1762050814u;
			Table[index++] = 4150417245u;
			Table[index++] = 2154129355u;
			Table[index++] = 426522225u;
			Table[index++] = 1852507879u;
			Table[index++] = 4275313526u;
			Table[index++] = 2312317920u;
			Table[index++] = 282753626u;
			Table[index++] = 1742555852u;
			Table[index++] = 4189708143u;
			Table[index++] = 2394877945u;
			Table[index++] = 397917763u;
			Table[index++] = 1622183637u;
			Table[index++] = 3604390888u;
			Table[index++] = 2714866558u;
			Table[index++] = 953729732u;
			Table[index++] = 1340076626u;
			Table[index++] = 3518719985u;
			Table[index++] = 2797360999u;
			Table[index++] = 1068828381u;
			Table[index++] = 1219638859u;
			Table[index++] = 3624741850u;
			Table[index++] = 2936675148u;
			Table[index++] = 906185462u;
			Table[index++] = 1090812512u;
			Table[index++] = 3747672003u;
			Table[index++] = 2825379669u;
			Table[index++] = 829329135u;
			Table[index++] = 1181335161u;
			Table[index++] = 3412177804u;
			Table[index++] = 3160834842u;
			Table[index++] = 628085408u;
			Table[index++] = 1382605366u;
			Table[index++] = 3423369109u;
			Table[index++] = 3138078467u;
			Table[index++] = 570562233u;
			Table[index++] = 1426400815u;
			Table[index++] = 3317316542u;
			Table[index++] = 2998733608u;
			Table[index++] = 733239954u;
			Table[index++] = 1555261956u;
			Table[index++] = 3268935591u;
			Table[index++] = 3050360625u;
			Table[index++] = 752459403u;
			Table[index++] = 1541320221u;
			Table[index++] = 2607071920u;
			Table[index++] = 3965973030u;
			Table[index++] = 1969922972u;
			Table[index++] = 40735498u;
			Table[index++] = 2617837225u;
			Table[index++] = 3943577151u;
			Table[index++] = 1913087877u;
			Table[index++] = 83908371u;
			Table[index++] = 2512341634u;
			Table[index++] = 3803740692u;
			Table[index++] = 2075208622u;
			Table[index++] = 213261112u;
			Table[index++] = 2463272603u;
			Table[index++] = 3855990285u;
			Table[index++] = 2094854071u;
			Table[index++] = 198958881u;
			Table[index++] = 2262029012u;
			Table[index++] = 4057260610u;
			Table[index++] = 1759359992u;
			Table[index++] = 534414190u;
			Table[index++] = 2176718541u;
			Table[index++] = 4139329115u;
			Table[index++] = 1873836001u;
			Table[index++] = 414664567u;
			Table[index++] = 2282248934u;
			Table[index++] = 4279200368u;
			Table[index++] = 1711684554u;
			Table[index++] = 285281116u;
			Table[index++] = 2405801727u;
			Table[index++] = 4167216745u;
			Table[index++] = 1634467795u;
			Table[index++] = 376229701u;
			Table[index++] = 2685067896u;
			Table[index++] = 3608007406u;
			Table[index++] = 1308918612u;
			Table[index++] = 956543938u;
			Table[index++] = 2808555105u;
			Table[index++] = 3495958263u;
			Table[index++] = 1231636301u;
			Table[index++] = 1047427035u;
			Table[index++] = 2932959818u;
			Table[index++] = 3654703836u;
			Table[index++] = 1088359270u;
			Table[index++] = 936918000u;
			Table[index++] = 2847714899u;
			Table[index++] = 3736837829u;
			Table[index++] = 1202900863u;
			Table[index++] = 817233897u;
			Table[index++] = 3183342108u;
			Table[index++] = 3401237130u;
			Table[index++] = 1404277552u;
			Table[index++] = 615818150u;
			Table[index++] = 3134207493u;
			Table[index++] = 3453421203u;
			Table[index++] = 1423857449u;
			Table[index++] = 601450431u;
			Table[index++] = 3009837614u;
			Table[index++] = 3294710456u;
			Table[index++] = 1567103746u;
			Table[index++] = 711928724u;
			Table[index++] = 3020668471u;
			Table[index++] = 3272380065u;
			Table[index++] = 1510334235u;
			Table[index++] = 755167117u;
		}

		static Crc32Checksum()
		{
			// The order matters: Table must be allocated before InitTable writes into it, or the
			// first assignment throws NullReferenceException.
			XorMask = uint.MaxValue;
			Table = new uint[256];
			InitTable();
		}

		/// <summary>
		/// Writes the same 256 values into the shared table again; this instance's register starts
		/// at zero.
		/// </summary>
		public Crc32Checksum()
		{
			InitTable();
		}

		/// <summary>
		/// The uint register is widened to long, so the result lies in 0 through 4294967295 and is
		/// never negative.
		/// </summary>
		public long GetCrcValue()
		{
			return crc;
		}

		/// <summary>
		/// Zero is the start value. The next update xors it with XorMask first, so with the
		/// all-ones mask the table step begins from all ones.
		/// </summary>
		public void ResetCrc()
		{
			crc = 0u;
		}

		/// <summary>
		/// Only the low 8 bits of value count, because the xor with the register is masked with
		/// 0xFF. So -1 acts like 255, and 256 acts like 0.
		/// </summary>
		public void UpdateByte(int value)
		{
			crc ^= XorMask;
			// Takes the entry for the low byte of register xor input, then xors in the register
			// shifted right by 8. The uint shift fills the top byte with zeros.
			crc = Table[(int) (((long) crc ^ value) & unchecked((long) 0xFF))] ^ (crc >> 8);
			crc ^= XorMask;
		}

		/// <summary>
		/// Performs the raw step with no mask: the caller passes the unmasked register and applies
		/// any pre- and post-xor itself. Chaining calls on the returned value reproduces
		/// UpdateRange's loop body.
		/// </summary>
		public static uint UpdateCrc(uint value, byte data)
		{
			value = Table[(((int) value) ^ data) & unchecked(0xFF)] ^ ((value >> 8) & 0x00FFFFFF);
			return value;
		}

		/// <summary>
		/// A null array throws NullReferenceException at data.Length. An empty array leaves the
		/// register unchanged, because the two mask xors cancel.
		/// </summary>
		public void UpdateBytes(byte[] data)
		{
			UpdateRange(data, 0, data.Length);
		}

		/// <summary>
		/// Reads data[offset] through data[offset + count - 1]; a range that runs past the array
		/// end throws IndexOutOfRangeException.
		/// </summary>
		public void UpdateRange(byte[] data, int offset, int count)
		{
			// Undoes the final xor from the previous update, so input split across calls gives the
			// same result as one call. For example, UpdateRange(a, 0, 2) followed by
			// UpdateRange(a, 2, 2) equals UpdateRange(a, 0, 4).
			crc ^= XorMask;
			// The pre-decrement runs the body exactly count times; a zero or negative count skips
			// the loop.
			while (--count >= 0)
			{
				crc = Table[(((int) crc) ^ data[offset++]) & unchecked(0xFF)] ^ ((crc >> 8) & 0x00FFFFFF);
			}
			// Applies the final xor so the field holds the finished value between calls.
			crc ^= XorMask;
		}

		/// <summary>
		/// Returns the checksum in big-endian order, most significant byte first. For example, the
		/// value 0x12345678 gives {0x12, 0x34, 0x56, 0x78}.
		/// </summary>
		public byte[] GetHashBytes()
		{
			long value = GetCrcValue();
			byte[] result = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				// Shifts by 24, 16, 8 and 0 for i = 0 through 3 and masks each result to one byte.
				// The ulong cast makes the shift logical, and the value is non-negative in any
				// case.
				result[i] = (byte) ((long) ((ulong) value >> (24 - (8 * i))) & unchecked((long) 0xFF));
			}
			return result;
		}
	}
}
