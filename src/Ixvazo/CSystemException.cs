using System.ComponentModel;

namespace Ixvazo
{
    /// <summary>
    /// Failure of a native call, carrying its Win32 error code and the system's message for it.
    /// </summary>
    internal sealed class CSystemException : Win32Exception
    {
        internal CSystemException(int error) : base(error)
        {
        }
    }
}
