using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	/// <summary>
	/// Four bytes followed by a pointer: 8 bytes on 32-bit, and 16 on 64-bit because the pointer is
	/// aligned to 8.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ip_option_information { 
        public byte Ttl;           /* Time To Live (used for traceroute) */ 
        public byte Tos;           /* Type Of Service (usually 0) */ 
        public byte Flags;         /* IP header flags (usually 0) */ 
        /// <summary>
        /// Byte count of the buffer at OptionsData; zero means no options.
        /// </summary>
        public byte OptionsSize;   /* Size of options data (usually 0, max 40) */ 
        public IntPtr OptionsData; /* Options data buffer */ 
    } 	 
}
