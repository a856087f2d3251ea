/*
 * Every method here ignores its arguments and either does nothing or returns a fixed empty value:
 * IntPtr.Zero, null, 0, an empty string or a default struct. The structs only carry public fields
 * for callers to fill and pass by reference. KeyBlob's constructor is the only member that stores
 * input.
 */
using System;

#pragma warning disable IDE0060, RCS1163
namespace Ixvazo
{
    internal static class NativeStubs
    {
        private static long unsetValue = -1L;

        public struct KeyBlob
        {
            public short Type;

            public ushort Flags;

            public uint Sequence;

            public NativeStubs.KeyData Data;

            public uint Length;

            /// <summary>
            /// Chaining to this() zeroes every field first. Type is always 23, and Data holds a
            /// reference to the caller's array, so later changes to that array show through the
            /// blob.
            /// </summary>
            public KeyBlob(ushort flags, uint sequence, byte[] bytes, uint length) : this()
            {
                Type = 23;
                Flags = flags;
                Sequence = sequence;
                Data = default(NativeStubs.KeyData);
                Data.Bytes = bytes;
                Length = length;
            }
        }

        /// <summary>
        /// A default KeyData has a null Bytes field.
        /// </summary>
        public struct KeyData
        {
            public byte[] Bytes;
        }

        public struct CertContext
        {
            public int Size;

            public int Count;

            public int Mode;

            public short Kind;

            public short Tag;

            public IntPtr Handle;

            public NativeStubs.KeyVersion Header;
        }

        public struct ProviderInfo
        {
            public NativeStubs.ProviderParams Parameters;

            public uint Flags2;

            public uint Reserved;

            public IntPtr Pointer;
        }

        public struct ProviderParams
        {
            public short Tag16;
            public int Length;
            public byte[] Payload;
            public long Stamp;
        }

        public struct KeyVersion
        {
            public byte Major;
            public byte Minor;
            public byte Revision;
            public byte Build;
            public IntPtr Reference;
        }

        /// <summary>
        /// AllocateHandle, OpenHandle, CreateHandle and GetHandleByIndex all return IntPtr.Zero,
        /// whatever their input.
        /// </summary>
        public static IntPtr AllocateHandle()
        {
            return IntPtr.Zero;
        }

        public static IntPtr OpenHandle()
        {
            return IntPtr.Zero;
        }

        public static IntPtr CreateHandle()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// CloseHandle, ReleaseHandle and ClearHandle do nothing. ClearHandle leaves the caller's
        /// variable unchanged.
        /// </summary>
        public static void CloseHandle(IntPtr handle)
        {
        }

        public static void ReleaseHandle(IntPtr handle)
        {
        }

        public static IntPtr GetHandleByIndex(int index)
        {
            return IntPtr.Zero;
        }

        public static void ClearHandle(ref IntPtr handle)
        {
        }

        /// <summary>
        /// Returns null, not an empty array, whatever count is requested.
        /// </summary>
        public static byte[] ReadBytes(IntPtr handle, int count)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty message.
        /// </summary>
        public static string GetLastError()
        {
            return null;
        }

        public static void ResetState()
        {
        }

        public static int GetStatus()
        {
            return 0;
        }


        /// <summary>
        /// All three send methods return 0 and leave the ref version argument unchanged.
        /// </summary>
        public static int SendRecord(IntPtr handle, int value, byte[] buffer, short size, ref NativeStubs.KeyVersion version, IntPtr pointer, int first, int second)
        {
            return 0;
        }

        public static int SendRecordPair(IntPtr first, IntPtr second, IntPtr third, IntPtr fourth, ref NativeStubs.KeyBlob inputBlob, ref NativeStubs.KeyBlob outputBlob, byte[] buffer, short size, ref NativeStubs.KeyVersion version, IntPtr pointer, int firstValue, int secondValue)
        {
            return 0;
        }

        public static int SendRecordBlock(IntPtr handle, int value, byte[] buffer, short size, ref NativeStubs.KeyVersion version, IntPtr pointer, int first, int second)
        {
            return 0;
        }

        public static long GetSequenceNumber()
        {
            return 0L;
        }

        /// <summary>
        /// A default CertContext or ProviderInfo has zero numbers, IntPtr.Zero pointers and null
        /// arrays.
        /// </summary>
        public static NativeStubs.CertContext GetContextInfo(IntPtr handle)
        {
            return default(NativeStubs.CertContext);
        }

        public static NativeStubs.ProviderInfo GetProviderInfo(IntPtr handle)
        {
            return default(NativeStubs.ProviderInfo);
        }

        public static long GetTimestamp()
        {
            return 0L;
        }

        /// <summary>
        /// Both references stay as they were, because nothing is swapped.
        /// </summary>
        public static void ExchangeReferences(ref object first, ref object second)
        {
        }

        public static string DescribeObjects(object first, object second)
        {
            return null;
        }

        /// <summary>
        /// Returns null and leaves the state, context and output arguments untouched.
        /// </summary>
        public static byte[] CreateSessionBlob(string first, string second, string third, string fourth, string fifth, byte[] data, bool flag, ref object state, ref object context, object owner, bool enabled, int mode, TextBuffer2 output)
        {
            return null;
        }

        /// <summary>
        /// done is never assigned, so it keeps the value the caller passed in.
        /// </summary>
        public static byte[] ProcessBuffer(object owner, byte[] buffer, int length, ref bool done)
        {
            return null;
        }

        public static byte[] ProcessFlagged(object owner, bool flag, byte[] buffer, int length)
        {
            return null;
        }

        public static string GetObjectName(object value)
        {
            return null;
        }

        public static string GetObjectLabel(object value)
        {
            return null;
        }

        /// <summary>
        /// Returns an empty string, unlike the other name methods, which return null.
        /// </summary>
        public static string JoinNames(string[] names)
        {
            return "";
        }
    }
}
