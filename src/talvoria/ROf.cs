using System;

namespace talvoria {
  /// <summary>   Class ROf.</summary>
  /// <seealso cref="T:talvoria.ifs" />
  internal sealed class ROf : ifs {
    internal ROG jrz;


    /// <summary>
    /// Initializes a new instance of the <see cref="ROf" /> class.
    /// </summary>
    public ROf(Object first, Object second)
      : base(first, second) {
      // Every accessor below forwards to this ROG, which is built from the same two arguments as
      // the base.
      jrz = new ROG(first, second);
    }

    public void o(iTs value) {
      jrz.M(value);
    }

    public iTs B() {
      return jrz.v();
    }

    public void I(iTs value) {
      jrz.J(value);
    }

    public iTs T() {
      return jrz.o();
    }

    public RCi n() {
      return jrz.bH();
    }

    public void M(String value) {
      jrz.Gp(value);
    }

    public String M() {
      return jrz.bR();
    }

    public void J(String value) {
      jrz.Gh(value);
    }

    public String D() {
      return jrz.bF();
    }

    public void B(iTs value) {
      jrz.n(value);
    }

    public bool q() {
      try {
        // If the name is empty, base.q() is called once to populate it and then it is read again.
        String name = pf();
        if (name.Length == 0) {
          base.q();
          name = pf();
        }

        jrz.GJ(name);

        return jrz.bw();
      }
      catch (RBi irrException) {
        // Failures are reported through GP and turned into false instead of propagating.
        GP(irrException);
        return false;
      }
    }


    public bool X() {
      try {
        String name = pf();
        // This uses the same name fallback as q(): base.q() runs once when pf() is empty.
        if (name.Length == 0) {
          base.q();
          name = pf();
        }

        jrz.GJ(name);

        return jrz.bA();
      }
      catch (RBi irrException) {
        GP(irrException);
        return false;
      }
    }


    public void v() {
      // The inputs must be pushed into jrz before the operation, and the results are read back
      // only afterwards.
      jrz.ei(pj());

      jrz.GM(pf());

      jrz.Y();

      // Set Return Values
      NX(jrz.gE());
      NL(jrz.bS());
    }


    public void Y() {
      jrz.ei(pj());

      jrz.GM(pf());

      jrz.w();

      // Set Return Values
      NX(jrz.gE());
      NL(jrz.bS());
    }


    public void a() {
      jrz.ei(pj());

      jrz.GM(pf());

      jrz.q();

      // Set Return Values
      NX(jrz.gE());
      NL(jrz.bS());
    }


    /// <param name="inrCryptoProvider">    The inr crypto provider.</param>
    /// <returns>   A string.</returns>
    protected internal override String QZ(RHB inrCryptoProvider) {
      // When T() is false, the CryptoAPI flags go to both jrz and the base, so each side sees the
      // setting.
      if (!inrCryptoProvider.T()) {
          if ((inrCryptoProvider.w("UseCryptoAPI")) || (inrCryptoProvider.w("UseInternalSecurityAPI"))) {
          jrz.h(inrCryptoProvider);
          return base.QZ(inrCryptoProvider);
        }
      }

      // Any RSA padding or provider option is handled by jrz alone, and its result is returned.
      if ((inrCryptoProvider.w("UseCryptoAPI")) || (inrCryptoProvider.w("UseInternalSecurityAPI")) || (inrCryptoProvider.w("UsePSS")) || (inrCryptoProvider.w("UseOAEP")) || (inrCryptoProvider.w("RequirePSS")) || (inrCryptoProvider.w("RequireOAEP")) || (inrCryptoProvider.w("OAEPRSAHashAlgorithm")) || (inrCryptoProvider.w("OAEPMGF1HashAlgorithm")) || (inrCryptoProvider.w("OAEPParams")))
        return jrz.h(inrCryptoProvider);

      // LocalFile is handled here and is not passed to the base.
      if (inrCryptoProvider.w("LocalFile")) {
        if (inrCryptoProvider.T())
          return Wm();

        kx(inrCryptoProvider.w());
      }
      else
        return base.QZ(inrCryptoProvider);

      // This is reached only after kx handles a LocalFile setting while T() is false.
      return "";
    }
  } // ends Class ROf
} // ends Namespace
