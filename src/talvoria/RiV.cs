/*
 * Passes each byte written through any of the shown write overloads on to the wrapped RCD, and
 * feeds the same bytes into a HashAlgorithm so the digest covers what reached the inner output.
 * B() and tG() finalize the hash at most once, tracked by the finished flag, and B() then returns
 * Yx.jk applied to the algorithm.
 */
using System.Security.Cryptography;
using System.IO;
namespace talvoria
{
internal sealed class RiV : RCD {
   private HashAlgorithm hash; 
   private RCD inner; 
   private bool finished; 
   internal RiV(string algorithm, RCD output) : this(Yx.jU(algorithm), output) { 
   } 
   internal RiV(HashAlgorithm algorithm, RCD output) { 
      hash = algorithm; 
      inner = output; 
   } 
   public override void PC(int value) { 
      EN(new byte[] {(byte)value}, 0, 1); 
   } 
   public override void PC(byte[] buffer) { 
      EN(buffer, 0, buffer.Length); 
   } 
   public override void EN(byte[] buffer, int offset, int count) { 
      // The inner write comes first, so bytes that the inner write rejects by throwing are never
      // hashed.
      inner.EN(buffer, offset, count); 
      try { 
         hash.TransformBlock(buffer, offset, count, buffer, offset);
      } catch (YV) { 
         throw new IOException("Could not compute hash.");
      } 
   } 
   private void FinishHash() { 
      try { 
         hash.TransformFinalBlock(RHC.V, 0, 0);
      } catch (YV) { 
         throw new RBi(751, "Could not compute hash.");
      } finally { 
         finished = true; 
      } 
   } 
   public byte[] B() { 
      if (!finished) { 
         FinishHash(); 
      } 
      return Yx.jk(hash); 
   } 
   public override void AV() { 
      inner.AV(); 
   } 
   public override void tG() { 
      AV(); 
      inner.tG(); 
      if (!finished) { 
         FinishHash(); 
      } 
   } 
} 
} 
