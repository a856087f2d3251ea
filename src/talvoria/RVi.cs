/*
 * Static helpers used by the signing code. They cover fixed-width integer packing, a 2-byte
 * length-prefixed framing (J writes it and h reads it back), hash feeding, and character-set
 * checks for letter/digit, hex and base64url-style strings. They also encode and decode through an
 * ixQ codec, with the format number chosen by each method. Results go into the RBx or RBf the
 * caller passes in. The integer constants serve as codes and selectors: k, jU and jg are used here
 * as RBi error codes, and jP to jF equal the algorithm numbers that n maps to names.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace talvoria
{
	/// <summary>
	/// Provides static library of utility methods.
	/// </summary>
	internal sealed class RVi
	{
		public const int k = 101;
		public const int j = 102;
		public const int Y = 103;
		public const int iig = 104;
		public const int U = 105;
		public const int l = 106;
		public const int iih = 107;
		public const int P = 108;
		public const int iin = 109;
		public const int i = 110;
		public const int iio = 111;
		public const int iip = 112;
		public const int Q = 113;
		public const int iiq = 114;
		public const int m = 115;
		public const int F = 116;
		public const int t = 117;
		public const int iir = 118;
		public const int W = 119;
		public const int O = 120;
		public const int x = 121;
		public const int iit = 122;
		public const int S = 123;
		public const int r = 124;
		public const int D = 125;
		public const int z = 126;
		public const int jk = 127;
		public const int jj = 128;
		public const int jY = 129;
		public const int jh = 130;
		/// <summary>
		/// jU is raised by w and e for an unmapped encoding, and jg by q for a character outside
		/// the base64url alphabet.
		/// </summary>
		public const int jU = 500;
		public const int jl = 501;
		public const int jg = 502;
		public const int jP = 0;
		public const int je = 1;
		public const int ji = 2;
		public const int ja = 3;
		public const int jv = 4;
		public const int jQ = 5;
		public const int jc = 6;
		public const int jm = 7;
		public const int jF = 8;
		public const int jt = 0;
		public const int jB = 1;
		public const int jW = 2;
		/// <summary>
		/// jO equals the chunk size that v allocates for stream reads.
		/// </summary>
		public const int jO = 262144;
		public const int jx = 2;
		public const int jn = -1;
		public const int jS = 0;
		public const int jr = 1;
		public const int jD = 2;
		public static long c()
		{
			return RBB.D(iGj.f().v().Ticks);
		}
		/// <summary>
		/// Packs value into a new array of exactly length bytes with RHz.X and writes it. J uses a
		/// length of 2 to build its size prefix, so a 5-byte payload gets a 2-byte prefix holding
		/// 5.
		/// </summary>
		public static void s(RBx output, long value, int length)
		{
			byte[] bytes = new byte[length];
			RHz.X(value, bytes, 0, length);
			output.X(bytes);
		}
		/// <summary>
		/// Inverse of s: reads length bytes at offset back into an int, as h does with the 2-byte
		/// prefix.
		/// </summary>
		public static int R(byte[] data, int offset, int length)
		{
			return RHz.z(data, offset, length);
		}
		public static void B(RBx output, int value)
		{
			output.X(Yx.je(value));
		}
		/// <summary>
		/// Removes zero bytes from the front one at a time. The n() check ends the loop once an
		/// all-zero buffer is empty.
		/// </summary>
		public static void T(RBx output)
		{
			while (output.n() > 0 && output.Az(0) == 0)
			{
				output.GX(1);
			}
		}
		/// <summary>
		/// Feeds length bytes of data into hash. Non-final calls only advance the hash state; the
		/// final call closes it and writes the result into output, so output is touched only when
		/// final is true. YV errors come back wrapped in RBi.
		/// </summary>
		public static void c(HashAlgorithm hash, byte[] data, int length, bool final, RBx output)
		{
			try
			{
				if (final)
				{
					hash.TransformFinalBlock(data, 0, length);
					output.K(Yx.jk(hash), Yx.D(hash));
				}
				else
				{
					hash.TransformBlock(data, 0, length, data, 0);
				}
			}
			catch (YV error)
			{
				throw new RBi(error);
			}
		}
		public static bool h(string text)
		{
			return new RBz(text).w();
		}
		/// <summary>
		/// Maps algorithm numbers 0 to 8 to hash names. Any other value yields an empty string,
		/// which callers have to treat as unknown.
		/// </summary>
		public static string n(int algorithm)
		{
			switch (algorithm)
			{
			case 0:
				return "SHA1";
			case 1:
				return "SHA224";
			case 2:
				return "SHA256";
			case 3:
				return "SHA384";
			case 4:
				return "SHA512";
			case 5:
				return "RIPEMD160";
			case 6:
				return "MD2";
			case 7:
				return "MD5";
			case 8:
				return "MD5SHA1";
			default:
				return "";
			}
		}
		/// <summary>
		/// Frames data as a 2-byte length prefix followed by the bytes, the layout that h reads
		/// back. For example, 3 data bytes become 5 bytes in output.
		/// </summary>
		public static void J(RBx output, RBx data)
		{
			RBx lengthPrefix = new RBx();
			RVi.s(lengthPrefix, (long)data.n(), 2);
			output.J(lengthPrefix.X(), lengthPrefix.n());
			output.J(data.X(), data.n());
		}
		/// <summary>
		/// Reads the 2-byte length at the front of input and copies that many bytes, starting just
		/// after the prefix, into output. It then drops prefix and payload from input so the next
		/// frame is at the front; a prefix of 3 consumes 5 bytes.
		/// </summary>
		public static void h(RBx input, RBx output)
		{
			int length = RVi.R(input.X(), 0, 2);
			output.K(input.AM(2), length);
			input.GX(length + 2);
		}
		public static void T(byte[] data, int length, RBx output)
		{
			output.q(RHz.HB(RHz.p(8, data, 0, length, true)));
		}
		/// <summary>
		/// Copies exactly length bytes into a new array because RHz.R is given a whole array here.
		/// </summary>
		public static void p(byte[] data, int length, string encoding, RBx output)
		{
			byte[] bytes = new byte[length];
			System.Array.Copy(data, 0, bytes, 0, length);
			output.X(RHz.R(bytes, encoding));
		}
		public static void f(string text, string encoding, RBx output)
		{
			output.X(RHz.IP(RHz.Hf(text), encoding));
		}
		/// <summary>
		/// Accepts ASCII letters and digits only. Accented or other non-ASCII letters return false.
		/// </summary>
		public static bool g(char value)
		{
			if (value >= 'a' && value <= 'z')
			{
				return true;
			}
			if (value >= 'A' && value <= 'Z')
			{
				return true;
			}
			if (value >= '0' && value <= '9')
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Odd-length text leaves output untouched. No character check happens here; K does that.
		/// </summary>
		public static void T(string hex, RBx output)
		{
			if (hex.Length % 2 != 0)
			{
				return;
			}
			output.X(RHz.g(8, RHz.Hf(hex)));
		}
		/// <summary>
		/// True only for an even number of characters, each from 0-9, a-f or A-F. An empty string
		/// passes, since zero is even and the loop never runs.
		/// </summary>
		public static bool K(string hex)
		{
			if (hex.Length % 2 != 0)
			{
				return false;
			}
			char[] array = hex.ToCharArray();
			for (int index = 0; index < array.Length; index++)
			{
				char c = array[index];
				bool isHexDigit;
				if (c >= 'a' && c <= 'f')
				{
					isHexDigit = true;
				}
				else if (c >= 'A' && c <= 'F')
				{
					isHexDigit = true;
				}
				else
				{
					isHexDigit = (c >= '0' && c <= '9');
				}
				if (!isHexDigit)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Loads text and lets the buffer process it with s and z. Returns false when Af reports
		/// the "-----BEGIN" marker of PEM armour, and true otherwise.
		/// </summary>
		public static bool c(string text)
		{
			RBx buffer = new RBx();
			buffer.q(text);
			buffer.s();
			buffer.z();
			if (buffer.Af("-----BEGIN"))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Parses keyText into a key object through Yx.jP; a YV failure is rethrown as RBi with
		/// code k and the same message.
		/// </summary>
		public static AsymmetricAlgorithm s(string keyText)
		{
			AsymmetricAlgorithm result;
			try
			{
				result = Yx.jP(keyText);
			}
			catch (YV ex)
			{
				throw new RBi(RVi.k, ex.Message);
			}
			return result;
		}
		public static void J(byte[] data, int offset, int length, RBx output)
		{
			output.X(RHz.Y(8, data, offset, length));
		}
		public static void X(string text, RBx output)
		{
			byte[] bytes = RHz.Hf(text);
			RVi.R(bytes, 0, bytes.Length, output);
		}
		/// <summary>
		/// Encoder flags are set before the input and format 14. An RBi from h is caught, and
		/// whatever z() then holds is written to output.
		/// </summary>
		public static void R(byte[] data, int offset, int length, RBx output)
		{
			ixQ encoder = new ixQ(null, new object());
			encoder.vW(false);
			encoder.vx(false);
			encoder.f(data, offset, length);
			encoder.c(14);
			try
			{
				encoder.h();
			}
			catch (RBi)
			{
			}
			output.X(encoder.z());
		}
		public static void K(string text, RBx output)
		{
			byte[] bytes = RHz.Hf(text);
			RVi.f(bytes, 0, bytes.Length, 14, output);
		}
		public static void M(byte[] data, int offset, int length, RBx output)
		{
			RVi.f(data, offset, length, 14, output);
		}
		/// <summary>
		/// Checks the base64url alphabet before decoding with format 14, so any other character
		/// raises jg instead of reaching the decoder.
		/// </summary>
		public static void q(string text, RBx output)
		{
			if (!RVi.f(text))
			{
				throw new RBi(RVi.jg, "Invalid character in base64url string.");
			}
			RVi.K(text, output);
		}
		/// <summary>
		/// Same as K but uses decoder format 1.
		/// </summary>
		public static void s(string text, RBx output)
		{
			byte[] bytes = RHz.Hf(text);
			RVi.f(bytes, 0, bytes.Length, 1, output);
		}
		/// <summary>
		/// Decoding counterpart of R: input first, then format, then R(). An RBi from R() is
		/// caught, and output receives whatever X() holds afterwards.
		/// </summary>
		public static void f(byte[] data, int offset, int length, int format, RBx output)
		{
			ixQ decoder = new ixQ(null, new object());
			decoder.c(data, offset, length);
			decoder.c(format);
			try
			{
				decoder.R();
			}
			catch (RBi)
			{
			}
			output.X(decoder.X());
		}
		/// <summary>
		/// Null counts as empty and returns true. Only letters, digits, '-' and '_' pass, so '='
		/// padding, '+' and '/' return false.
		/// </summary>
		public static bool f(string text)
		{
			int length = (text == null) ? 0 : text.Length;
			for (int index = 0; index < length; index++)
			{
				char c = text[index];
				if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != '-' && c != '_')
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Maps the caller's encoding number to an ixQ format: 1 becomes 1, 2 becomes 8, and
		/// anything else becomes -1. Encoding 0 never reaches this method because w and e copy it
		/// first.
		/// </summary>
		static int ToCodecFormat(int encoding)
		{
			if (encoding == 1)
			{
				return 1;
			}
			if (encoding == 2)
			{
				return 8;
			}
			return -1;
		}
		/// <summary>
		/// Decodes input into output. Encoding 0 copies the bytes unchanged and an unmapped value
		/// throws jU. Unlike f, an RBi from the decoder is not caught here.
		/// </summary>
		public static void w(RBf input, int encoding, RBf output)
		{
			if (encoding == 0)
			{
				output.q(input.h(), input.w());
				return;
			}
			int format = RVi.ToCodecFormat(encoding);
			if (format == -1)
			{
				throw new RBi(RVi.jU, "Unsupported encoding format.");
			}
			ixQ decoder = new ixQ(null, new object());
			decoder.c(input.h(), 0, input.w());
			decoder.c(format);
			decoder.R();
			output.o(decoder.X());
		}
		/// <summary>
		/// Encoding counterpart of w, with the same handling of 0 and of unmapped values; encoder
		/// errors propagate to the caller.
		/// </summary>
		public static void e(RBf input, int encoding, RBf output)
		{
			if (encoding == 0)
			{
				output.q(input.h(), input.w());
				return;
			}
			int format = RVi.ToCodecFormat(encoding);
			if (format == -1)
			{
				throw new RBi(RVi.jU, "Unsupported encoding format.");
			}
			ixQ encoder = new ixQ(null, new object());
			encoder.f(input.h(), 0, input.w());
			encoder.c(format);
			encoder.h();
			output.o(encoder.z());
		}
		public static long a(string text)
		{
			RBz parsed = new RBz(text);
			return parsed.t;
		}
		/// <summary>
		/// Reads the stream in 262144-byte chunks until kP returns zero or less, appending only the
		/// count bytes each read filled. An IOException becomes RBi code 104.
		/// </summary>
		public static void v(RCD stream, RBx output)
		{
			int count = 0;
			byte[] buffer = new byte[262144];
			try
			{
				while ((count = stream.kP(buffer)) > 0)
				{
					output.J(buffer, count);
				}
			}
			catch (IOException ex)
			{
				throw new RBi(104, "An I/O exception has occurred: " + RBi.U(ex));
			}
		}
		public RVi()
		{
		}
	}
}
