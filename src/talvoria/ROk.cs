using System;

namespace talvoria {
  /// <summary>
  /// This adds nothing to RBi beyond a distinct type, so callers can catch it separately.
  /// </summary>
  internal sealed class ROk : RBi {
    internal ROk(Int32 iCode, String strDescription)
      : base(iCode, strDescription) {
    }

    internal ROk(Exception inrException, Int32 iCode, String strDescription)
      : base(inrException, iCode, strDescription) {
    }
  } // ends Class ROk
} // ends Namespace
