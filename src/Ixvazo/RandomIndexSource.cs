using System.Security.Cryptography;

namespace Ixvazo {
  internal sealed class RandomIndexSource {
    /// <summary>
    /// The underlying random number generator.
    /// </summary>
    private RandomNumberGenerator _randomnumbergenerator;

    public RandomIndexSource() {
      _randomnumbergenerator = RandomNumberGenerator.Create();
    }

    public void FillBytes(byte[] data) {
      _randomnumbergenerator.GetBytes(data);
    } // ends GetBytes(byte[] data)

    public int q(int max) {
      byte[] b = new byte[4];
      FillBytes(b);
      // The mask clears the top four bits, so the value is a non-negative 28-bit number. For
      // example, 0x12345678 becomes 37021304, and % 100 gives 4. A max of zero throws
      // DivideByZeroException.
      return (int)(((((b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3]) & 0x0fffffff) % ((long)max)));
    } // ends Next(int max)


  } // ends RandomIndexSource
} // ends Namespace
