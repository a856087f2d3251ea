using System;

namespace talvoria {
  /// <summary>
  /// This adds nothing to RBi beyond a distinct type, so callers can catch it separately.
  /// </summary>
  internal sealed class ROV : RBi {
    internal ROV(Int32 iCode, String strDescription)
      : base(iCode, strDescription) {
    }

    internal ROV(Exception inrException, Int32 iCode, String strDescription)
      : base(inrException, iCode, strDescription) {
    }
  } // ends Class ROV
} // ends Namespace
