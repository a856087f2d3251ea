/*
 * Two native handles around an int position, kept as IntPtr values.
 */
namespace Ixvazo
{
    using System;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct CursorInfo
    {
        public IntPtr Handle;
        public int Position;
        public IntPtr Context;
    }
}
