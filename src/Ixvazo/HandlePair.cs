/*
 * Groups two IntPtr handles so they travel as one value.
 */
namespace Ixvazo
{
    using System;
    
    internal struct HandlePair
    {
        public IntPtr First;
        public IntPtr Second;
    }
}
