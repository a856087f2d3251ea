using System;

namespace Ixvazo {
  /// <summary>
  /// This adds nothing to PgpException beyond a distinct type, so callers can catch it separately.
  /// </summary>
  internal sealed class DecodingException : PgpException {
    internal DecodingException(Int32 iCode, String strDescription)
      : base(iCode, strDescription) {
    }

    internal DecodingException(Exception inrException, Int32 iCode, String strDescription)
      : base(inrException, iCode, strDescription) {
    }
  } // ends Class DecodingException
} // ends Namespace
