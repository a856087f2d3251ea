/*
 * Exception type built on PgpException carrying an error code, log text and optional cause.
 */
using System;

namespace Ixvazo
{
	internal sealed class SmimeFailure : PgpException
    {
        internal SmimeFailure(int code, String log)
            : base(code, log)
        {
		}
		
		internal SmimeFailure(System.Exception e, int code, String log): base(e, code, log)
        {
		}
	}
}
