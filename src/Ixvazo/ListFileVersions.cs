/*
 * Base class for views over native memory laid out by fixed offsets, built on StructBase.
 * ownsHandle decides whether Dispose releases the underlying memory: the parameterless form owns
 * it, while views over an existing address default to not owning it. Each Read/Wrap pair turns a
 * field offset or an address into a typed view, giving null for a zero address. The IP address
 * helpers write an IPAddress into an unmanaged block holding the family and the address bytes, and
 * read such blocks back.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal class ListFileVersions : StructBase
    {
        internal const int NameSize = 128;

        internal const int AltNameSize = 128;

        internal const int LargeBufferSize = 256;

        internal const int MaxPathSize = 256;

        internal const int Int64Size = 8;

        internal const int HashSize = 128;

        internal const int ShortBufferSize = 32;

        /// <summary>
        /// True when this instance is responsible for its memory; the Wrap methods pass false to
        /// every view they create.
        /// </summary>
        protected bool ownsHandle;
        
        internal ListFileVersions()
            : this(true)
        {
        }

        internal ListFileVersions(bool b)
            : base(false, true)
        {
            ownsHandle = b;
        }

        internal ListFileVersions(IntPtr b)
            : this(false, b)
        {
        }

        internal ListFileVersions(bool b, IntPtr c)
            : base(false, true, c)
        {
            ownsHandle = b;
        }

        /// <summary>
        /// When the instance does not own its memory, Dispose does nothing, so a view can be
        /// disposed without touching memory that another object holds.
        /// </summary>
        public override void Dispose()
        {
            if (ownsHandle)
            {
                base.Dispose();
            }
        }

        protected NativeCertificateInfo ReadCertificateInfo(int b)
        {
            // ReadStruct receives the field offset together with the embedded record's size, and
            // its result is wrapped as a non-owning view.
            return WrapCertificateInfo(ReadStruct(b, NativeCertificateInfo.StructSize));
        }

        protected NativeCertificateInfo WrapCertificateInfo(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new NativeCertificateInfo(false, b);
        }

        protected ReadCreatedId ReadBlob(int b)
        {
            return WrapBlob(ReadStruct(b, ReadCreatedId.BlockSize));
        }

        protected ReadCreatedId WrapBlob(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new ReadCreatedId(false, b);
        }

        protected NativeCString ReadCString2(int b)
        {
            // NativeCString.ValueOffset serves as the size because it spans the whole 16-byte
            // inline string record.
            return WrapCString(ReadStruct(b, NativeCString.ValueOffset));
        }

        protected NativeCString WrapCString(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new NativeCString(false, b);
        }

        protected AdapterAddresses ReadSecondaryRecord(int b)
        {
            return WrapSecondaryRecord(ReadStruct(b, AdapterAddresses.StructSize));
        }

        protected AdapterAddresses WrapSecondaryRecord(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new AdapterAddresses(false, b);
        }

        protected UnicastAddress ReadNodeRecord(int b)
        {
            return WrapNodeRecord(ReadStruct(b, UnicastAddress.StructSize));
        }

        protected UnicastAddress WrapNodeRecord(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new UnicastAddress(false, b);
        }

        protected AnycastAddress ReadEntry(int b)
        {
            return WrapEntry(ReadStruct(b, AnycastAddress.StructSize));
        }

        protected AnycastAddress WrapEntry(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new AnycastAddress(false, b);
        }

        protected MulticastAddress ReadExtension(int b)
        {
            return WrapExtension(ReadStruct(b, MulticastAddress.StructSize));
        }

        protected MulticastAddress WrapExtension(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new MulticastAddress(false, b);
        }

        protected DnsServerAddress ReadAttribute(int b)
        {
            return WrapAttribute(ReadStruct(b, DnsServerAddress.StructSize));
        }

        protected DnsServerAddress WrapAttribute(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new DnsServerAddress(false, b);
        }

        protected PrefixAddress ReadPolicy(int b)
        {
            return WrapPolicy(ReadStruct(b, PrefixAddress.StructSize));
        }

        protected PrefixAddress WrapPolicy(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new PrefixAddress(false, b);
        }

        protected DnsSuffixEntry ReadUsage(int b)
        {
            return WrapUsage(ReadStruct(b, DnsSuffixEntry.StructSize));
        }

        protected DnsSuffixEntry WrapUsage(IntPtr b)
        {
            if (b == IntPtr.Zero)
            {
                return null;
            }
            return new DnsSuffixEntry(false, b);
        }

        protected IPAddress ReadIpAddress(int b)
        {
            // The field at b holds a pointer to the address block, and the int32 PTR_SIZE bytes
            // further on holds that block's length.
            IntPtr intPtr = ReadIntPtr(b);
            if (intPtr == IntPtr.Zero)
            {
                return null;
            }
            int length = ReadInt32(b + StructBase.PTR_SIZE);
            int family = Marshal.ReadInt32(intPtr);
            // 2 and 23 are the AddressFamily values that AllocIpAddress writes for IPv4 and IPv6.
            // The address bytes start at 4 and 8, and the block length minus 12 gives their count.
            // An IPv4 block of 16 bytes yields 4 bytes read from offset 4; an IPv6 block of 28
            // bytes yields 16 from offset 8. Any other family gives null.
            if (family == 2)
            {
                return new IPAddress(StructBase.ReadBString(new IntPtr(intPtr.ToInt64() + 4L), length - 12));
            }
            if (family == 23)
            {
                return new IPAddress(StructBase.ReadBString(new IntPtr(intPtr.ToInt64() + 8L), length - 12));
            }
            return null;
        }

        protected void WriteIpAddress(int b, IPAddress c)
        {
            // Writes the new block's pointer and its length into adjacent fields, the layout that
            // ReadIpAddress expects.
            WriteIntPtr(b, AllocIpAddress(c, out var length));
            WriteInt32(b + IntPtr.Size, length);
        }

        public static IntPtr ToNativeIpAddress(IPAddress b)
        {
            return AllocIpAddress(b, out var _);
        }

        /// <summary>
        /// The block holds the address bytes plus 12: the family as an int32 at 0, then the address
        /// at 4 for IPv4 or at 8 for IPv6. It comes from AllocHGlobal, so its holder must release
        /// it with FreeHGlobal. A null b throws from GetAddressBytes.
        /// </summary>
        public static IntPtr AllocIpAddress(IPAddress b, out int c)
        {
            byte[] addressBytes = b.GetAddressBytes();
            c = addressBytes.Length + 12;
            IntPtr intPtr = Marshal.AllocHGlobal(c);
            StructBase.WriteInt32(intPtr, 0, (int)b.AddressFamily);
            int addressOffset = 4;
            if (b.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                addressOffset += 4;
            }
            StructBase.WriteBString(new IntPtr(intPtr.ToInt64() + (long)addressOffset), addressBytes);
            return intPtr;
        }
    }
}
