/*
 * Base for interop wrappers: the finalizer calls the virtual Dispose, so subclasses free native
 * state there; IsWin9x is true on every non-NT platform, WinCE included.
 */
using System;

namespace nsoftware.Sys.Internal.Public
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal class CInteropBase : IDisposable
	{
		protected static bool IsWin9x = System.Environment.OSVersion.Platform != PlatformID.Win32NT;

		~CInteropBase()
		{
			this.Dispose();
		}

		public virtual void Dispose()
		{
			
		}
	}

}
