using System;

namespace talvoria {
  internal sealed class RON : ifU {
    // internal private ivars ...
    internal ROG G;

    public RON(Object first, Object second)
      : base(first, second) {
      // Every accessor below forwards to this ROG, which is built from the same two arguments as
      // the base.
      G = new ROG(first, second);
    }

    public void a(iTs value) {
      G.M(value);
    }

    public iTs s() {
      return G.v();
    }

    public void I(byte[] value) {
      G.D(value);
    }

    public void g(bool value) {
      G.Ge(value);
    }

    public bool R() {
      return G.bg();
    }

    public void s(string value) {
      G.f(value);
    }

    public string T() {
      return G.bI();
    }

    public void X(string value) {
      G.Gp(value);
    }

    public string f() {
      return G.bR();
    }

    public void D(bool value) {
      G.R(value);
    }

    public bool w() {
      return G.bb();
    }

    public void T(string value) {
      G.Gh(value);
    }

    public string e() {
      return G.bF();
    }

    private RCi ParseHeaders(string text) {
      // The text is split into lines, and each line becomes one header entry in the original
      // order.
      string[] _args = RHz.IJ(RHz.f(text), RHH.d);

      RCi _headers = new RCi();
      for (int x = 0; x < _args.Length; x++) {
        if (_args[x].IndexOf(":", StringComparison.Ordinal) > -1) {
          // The line is split at the first colon only, so "A: b:c" gives the name "A" and the
          // value " b:c" with its leading space kept.
          String _header = _args[x].Substring(0, _args[x].IndexOf(":", StringComparison.Ordinal));
          String _value = _args[x].Substring(_args[x].IndexOf(":", StringComparison.Ordinal) + 1);

          _headers.Add(new iks(_header, _value));
        }
        else
          _headers.Add(new iks("", _args[x]));
      } // ends for (int x = 0; x < _args.Length; x++)

      return (_headers);
    } // ends ParseHeaders(string text) 

    public void U() {
      // The inputs are set before the operation, and the outputs are copied back after it.
      G.ei(YY());
      G.GM(WW());
      G.I();

      ux(G.gE());
      uo(G.bT());
    }

    public void D() {
      G.ei(YY());
      G.GM(WW());
      G.g();

      ux(G.gE());
      uo(G.bT());
    }

    public void Y() {
      G.ei(YY());
      G.GM(WW());
      G.p();

      ux(G.gE());
      uo(G.bT());
    }

    protected internal override string QZ(RHB inrCryptoProvider) {
      // When T() is false, the CryptoAPI flags go to both G and the base.
      if (!inrCryptoProvider.T())
          if ((inrCryptoProvider.w("UseCryptoAPI")) || (inrCryptoProvider.w("UseInternalSecurityAPI"))) {
          G.h(inrCryptoProvider);
          return base.QZ(inrCryptoProvider);
        }

      // Any RSA padding or provider option is handled by G alone.
      if ((inrCryptoProvider.w("UseCryptoAPI")) || (inrCryptoProvider.w("UseInternalSecurityAPI")) || (inrCryptoProvider.w("UsePSS")) || (inrCryptoProvider.w("UseOAEP")) || (inrCryptoProvider.w("RequirePSS")) || (inrCryptoProvider.w("RequireOAEP")) || (inrCryptoProvider.w("OAEPRSAHashAlgorithm")) || (inrCryptoProvider.w("OAEPMGF1HashAlgorithm")) || (inrCryptoProvider.w("OAEPParams")))
        return G.h(inrCryptoProvider);

      return base.QZ(inrCryptoProvider);
    } // ends QZ(RHB inrCryptoProvider)
  } // ends Class RON
} // ends Namespace
