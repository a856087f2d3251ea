/*
 * Wraps a block of unmanaged memory that holds a native structure, and gives derived classes
 * offset-based reads and writes of integers, pointers, byte blocks and C strings inside it.
 * Construction either gets a fresh block of dwSize bytes from QosInterop or wraps a caller's
 * pointer without taking ownership. In both cases, when posStructSize is not -1, it then writes
 * dwSize into the block as a 32-bit int. Derived classes override Size and posStructSize to
 * describe their layout, and the instance converts implicitly to its pointer for native calls.
 * Dispose and the finalizer release the block only when this instance owns it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ixvazo;
using System.Text;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// Internal structures.
	/// </summary>
	/// <remarks>Not for Public Consumption</remarks>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class StructBase: IDisposable
	{
		 // these will only ever be read.
		protected static PlatformID osPlatform = Environment.OSVersion.Platform;
		protected static Version osVersion = Environment.OSVersion.Version;
		/// <summary>
		/// CHAR_WIDTH is the byte size of one character on the non-ansi string paths below, and it
		/// also sets the width of their terminators.
		/// </summary>
		protected static int CHAR_WIDTH = ((osPlatform == PlatformID.Win32Windows) ?
			1 /*non-unicode and non-c++*/ :
			Marshal.SystemDefaultCharSize); // 1 for non-unicode, 2 for unicode.Windows NT/Unicode, and C++/Unicode

		// pointer size
		protected static int PTR_SIZE = System.IntPtr.Size;

		/// <summary>
		/// p is the start of the structure block, and every offset-based member reads or writes
		/// relative to it; ownsPointer decides whether Dispose releases it.
		/// </summary>
		internal IntPtr p = IntPtr.Zero;
		internal const int MAX_STRING_LENGTH = 256;

		/// <summary>
		/// wordBounded makes dwSize round Size up to a multiple of 4, and ansi picks single-byte
		/// strings over CHAR_WIDTH-wide strings in the string helpers.
		/// </summary>
		private bool wordBounded;
		private bool ansi = true;
		private bool ownsPointer = true;

		// These structures are outputs, so I only need to be able to cast to this.
		public static implicit operator IntPtr(StructBase obj)
		{
			// A null instance converts to IntPtr.Zero, so an absent structure can be passed as a
			// null pointer.
			if (obj == null) return IntPtr.Zero;
			return obj.p;
		}

		/// <summary>
		/// This commonly needed property can be overridden for those structs that fit this pattern.
		/// Those structs that don't defined it to this default value are not affected.
		/// </summary>
		protected virtual int posStructSize { get { return -1; } }

		/// <summary>
		/// This is a catchall for those structures that don't have a size defined.
		/// Those structs that don't defined it to this default value are not affected.
		/// </summary>
		protected virtual int Size { get { return 0; } }

		internal StructBase()
			: this(false, true)
		{
		}


		/// <summary>
		/// Size and posStructSize are virtual and are read here, during base construction, so
		/// overrides must not depend on fields set in a derived constructor.
		/// </summary>
		internal StructBase(bool wordBounded, bool ansi)
		{
			this.wordBounded = wordBounded;
			this.ansi = ansi;
			ReAlloc();
			if (posStructSize > -1)
			{
				// Stores dwSize rather than Size, so a word-bounded struct records its padded
				// length.
				Marshal.WriteInt32(this.p, this.posStructSize, this.dwSize);
			}
		}

		// Constructor used for structures that need a place holder for a pointer for outgoing references.
		// Such structures are intended to be used in an instance variable, and its pointer passed to an
		// out; *pp.
		internal StructBase(IntPtr ptr)
			: this(false, true, ptr)
		{
		}


		internal StructBase(bool wordBounded, bool ansi, IntPtr ptr) // all the rest pass from C++, best not to touch.
		{
			this.wordBounded = wordBounded;
			this.ansi = ansi;
			this.p = ptr;
			// The wrapped memory belongs to the caller, so Dispose leaves it alone, though the
			// size field is still written into it.
			this.ownsPointer = false;
			if (posStructSize > -1) Marshal.WriteInt32(ptr, this.posStructSize, this.dwSize);
		}

		~StructBase()
		{
			Dispose();
		}


		#region Implementation of IDisposable
		public virtual void Dispose()
		{
			// Memory is released only when this instance allocated it, so a wrapped pointer stays
			// valid for its owner.
			if (ownsPointer) QosInterop.FreeHLocal(ref p);
		}
		#endregion


		public virtual int dwSize
		{
			get
			{
				if (!wordBounded) return Size;
				else
				{
					int sz = Size;
					// Rounds up to the next multiple of 4: Size 13 gives 12 + 4 = 16, while Size
					// 16 gives 16 + 0 = 16.
					return (sz / 4) * 4 + ((sz % 4 == 0) ? 0 : 4);
				}
			}
		}


		// GENERAL METHODS
		internal void ReAlloc()
		{
			ReAlloc(dwSize);
		}


		internal void ReAlloc(int size)
		{
			// Hands the current p to FreeHLocal before allocating a block of size bytes, then
			// marks the new block as owned so Dispose frees it.
			QosInterop.FreeHLocal(ref p);
			p = QosInterop.AllocHLocal(size);
			ownsPointer = true;
		}


		protected void WriteCString(int offset, string value, int length)
		{
			// length is a byte budget clamped to the end of the structure; for example, Size 64,
			// offset 60 and length 10 leave 4 bytes.
			if ((offset + length) > Size) length = Size - offset;
			if (length == 0) return;
			// Turns the byte budget into a character count capped at the string's length, so with
			// CHAR_WIDTH 2 a 4-byte budget allows 2 characters.
			length = Math.Min(value.Length, ansi ? length : length / CHAR_WIDTH);
			IntPtr pos = new IntPtr((p).ToInt64() + offset);
			if (ansi)
			{
				// Each char cast to byte keeps only its low 8 bits, and a zero byte follows the
				// last copied character.
				for (int i = 0; i < length; i++)
					Marshal.WriteByte(pos, i, (byte)value[i]);
				Marshal.WriteByte(pos, length, 0);
			}
			else
			{
				Marshal.Copy(value.ToCharArray(), 0, pos, length);
				// length becomes a byte offset, so the terminator lands right after the last
				// copied character as a zero of CHAR_WIDTH bytes.
				length *= CHAR_WIDTH;
				switch (CHAR_WIDTH)
				{
					case 1:
						Marshal.WriteByte(pos, length, 0);
						break;
					case 2:
						Marshal.WriteInt16(pos, length, 0);
						break;
					default:
						break;
				}
			}
		}


		protected string ReadCString(IntPtr head)
		{
			return ReadCString(head, MAX_STRING_LENGTH);
		}


		protected string ReadCString(IntPtr head, int length)
		{
			return ansi ? ReadCHARString(head, length) : ReadWCHARString(head, length);

		}

		protected string ReadCString(int offset, int length)
		{
			return ReadCString(offset, length, ansi);
		}


		protected string ReadCString(int offset, int length, bool ansi)
		{
			if ((offset + length) > Size) length = Size - offset;
			if (length == 0) return "";
			IntPtr pos = new IntPtr((p).ToInt64() + offset);
			return ansi ? ReadCHARString(pos, length) : ReadWCHARString(pos, length);
		}

		protected string ReadCHARString(IntPtr head, int length)
		{
			// Stops at the first zero byte, so the string excludes the terminator and anything
			// after it; with no zero, all length bytes are used.
			for (int ctr = 0; ctr < length; ctr++)
			{
				if (Marshal.ReadByte(head, ctr) == 0)
				{
					length = ctr;
					break;
				}
			}
			byte[] bytes = new byte[length];
			Marshal.Copy(head, bytes, 0, length);
			return Encoding.ASCII.GetString(bytes, 0, bytes.Length);
		}

		protected string ReadWCHARString(IntPtr head, int length)
		{
			// length is in bytes, and finding a zero character sets length to its offset, which
			// also ends the loop; for example, length 8, CHAR_WIDTH 2 and a zero at byte 4 give 4
			// / 2 = 2 characters.
			for (int ctr = 0; ctr < length; ctr += CHAR_WIDTH)
			{
				switch (CHAR_WIDTH)
				{
					case 1:
						if (Marshal.ReadByte(head, ctr) == 0)
							length = ctr;
						break;
					case 2:
						if (Marshal.ReadInt16(head, ctr) == 0)
							length = ctr;
						break;
					default:
						break;
				}
			}
			char[] chars = new char[length / CHAR_WIDTH];
			Marshal.Copy(head, chars, 0, chars.Length);
			return new string(chars);
		}

		protected string ReadPCHARString(int offset)
		{
			// Reads a pointer stored in the structure and follows it to an 8-bit string of at most
			// MAX_STRING_LENGTH bytes; the ansi flag is switched only for this read and then
			// restored.
			bool wasAnsi = ansi;
			ansi = true;
			string result = ReadCString(this.ReadIntPtr(offset));
			ansi = wasAnsi;
			return result;
		}

		protected string ReadPWCHARString(int offset)
		{
			// Does the same as ReadPCHARString, but reads the pointed-to string as wide
			// characters.
			bool wasAnsi = ansi;
			ansi = false;
			string result = ReadCString(this.ReadIntPtr(offset));
			ansi = wasAnsi;
			return result;
		}


		/// <summary>
		/// These static helpers copy exactly length bytes with no clamp to Size, unlike the
		/// offset-based overloads.
		/// </summary>
		protected static byte[] ReadBString(IntPtr head, int length)
		{
			byte[] bytes = new byte[length];
			Marshal.Copy(head, bytes, 0, length);
			return bytes;
		}

		protected static void WriteBString(IntPtr head, byte[] value)
		{
			WriteBString(head, value, 0, value.Length);
		}

		protected static void WriteBString(IntPtr head, byte[] value, int offset, int length)
		{
			Marshal.Copy(value, offset, head, length);
		}

		protected void WriteBString(int offset, byte[] value, int length)
		{
			// Clamps to the end of the structure and copies at most value.Length bytes, writing no
			// terminator.
			if ((offset + length) > Size) length = Size - offset;
			if (length == 0) return;
			length = Math.Min(value.Length, length);
			IntPtr pos = new IntPtr((p).ToInt64() + offset);
			Marshal.Copy(value, 0, pos, length);
		}

		protected byte[] ReadBString(int offset, int length)
		{
			if ((offset + length) > Size) length = Size - offset;
			if (length == 0) return new byte[0];
			IntPtr pos = new IntPtr((p).ToInt64() + offset);
			byte[] mgBytes = new byte[length];
			Marshal.Copy(pos, mgBytes, 0, length);
			return mgBytes;
		}

		protected IntPtr ReadStruct(int offset, int size)
		{
			// Returns a pointer into this block rather than a copy, so it is valid only while this
			// instance keeps its memory.
			if ((offset + size) > Size) throw new Exception("Cannot read structure: offset plus length is out of bounds.");
			return new IntPtr((p).ToInt64() + offset);
		}

		protected void WriteIntPtr(int offset, IntPtr ptr)
		{
			// Pointers are stored as PTR_SIZE little-endian bytes, so the width follows the
			// running process.
			WriteLong(offset, ptr.ToInt64(), PTR_SIZE);
		}

		protected IntPtr ReadIntPtr(int offset)
		{
			return new IntPtr(ReadLong(offset, PTR_SIZE));
		}

		protected void WriteByte(int offset, byte value)
		{
			WriteByte(p, offset, value);
		}

		protected byte ReadByte(int offset)
		{
			return ReadByte(p, offset);
		}

		protected void WriteInt16(int offset, short value)
		{
			WriteInt16(p, offset, value);
		}

		protected short ReadInt16(int offset)
		{
			return ReadInt16(p, offset);
		}

		protected void WriteInt32(int offset, int value)
		{
			WriteInt32(p, offset, value);
		}

		protected int ReadInt32(int offset)
		{
			return ReadInt32(p, offset);
		}

		protected void WriteInt64(int offset, long value)
		{
			WriteLong(offset, value, 8);
		}

		protected long ReadInt64(int offset)
		{
			return ReadLong(offset, 8);
		}

		protected void WriteLong(int offset, long value, int length)
		{
			WriteLong(p, offset, value, length);
		}

		protected long ReadLong(int offset, int length)
		{
			return ReadLong(p, offset, length);
		}


		protected static void WriteIntPtr(IntPtr p, int offset, IntPtr ptr)
		{
			WriteLong(p, offset, ptr.ToInt64(), PTR_SIZE);
		}

		protected static IntPtr ReadIntPtr(IntPtr p, int offset)
		{
			return new IntPtr(ReadLong(p, offset, PTR_SIZE));
		}

		protected static void WriteByte(IntPtr p, int offset, byte value)
		{
			Marshal.WriteByte(p, offset, value);
		}

		protected static byte ReadByte(IntPtr p, int offset)
		{
			return Marshal.ReadByte(p, offset);
		}

		protected static void WriteInt16(IntPtr p, int offset, short value)
		{
			Marshal.WriteInt16(p, offset, value);
		}

		protected static short ReadInt16(IntPtr p, int offset)
		{
			return Marshal.ReadInt16(p, offset);
		}

		protected static void WriteInt32(IntPtr p, int offset, int value)
		{
			Marshal.WriteInt32(p, offset, value);
		}

		protected static int ReadInt32(IntPtr p, int offset)
		{
			return Marshal.ReadInt32(p, offset);
		}
	
		protected static void WriteLong(IntPtr p, int offset, long value, int length)
		{
			// Writes in little-endian order: the cast keeps the low 8 bits and the shift moves the
			// next byte down, so 0x1234 with length 2 writes 0x34 and then 0x12.
			for (int i = 0; i < length; i++)
			{
				// this will produce 0 for values > 255, so don't worry about it
				WriteByte(p, offset + i, (byte)value); ;
				value >>= 8; // works the way the compiler does it, preserving the sign.
			}
		}

		protected static long ReadLong(IntPtr p, int offset, int length)
		{
			long val = 0;
			// Rebuilds little-endian order by reading from the highest byte down and shifting the
			// result left each time; lengths under 8 are not sign-extended, so four 0xFF bytes
			// read as 4294967295, not -1.
			for (int i = (length - 1); i >= 0; i--)
			{
				val <<= 8;
				val |= ReadByte(p, offset + i);
			}
			return val;
		}
	}
}
