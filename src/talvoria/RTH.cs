namespace talvoria
{
    /// <summary>
    /// A thin wrapper over a .NET asymmetric algorithm; key and signing calls go through a cast to
    /// Yj, so the wrapped algorithm must be one.
    /// </summary>
    internal sealed class RTH
    {
         private System.Security.Cryptography.AsymmetricAlgorithm  nativeAlgorithm;
         private int  abKeySize;
         /* Summary:
          *     Creates a DSA key pair object based on the passed .NET key pair.
          *
          * native_algorithm
          *     Contains native DSA key pair. */
         internal RTH(System.Security.Cryptography.AsymmetricAlgorithm native_algorithm)
         {
            // The size field stays 0 with this constructor; GetKeySize always asks the algorithm
            // itself.
            this.nativeAlgorithm = native_algorithm;
         }

         /* Summary:
          *     Creates a DSA key pair object based on its native representation and
          *     a key size.
          *
          * native_algorithm Native DSA key pair.
          * keySize Key size in bits.
          */
         internal RTH(System.Security.Cryptography.AsymmetricAlgorithm native_algorithm, int keySize)
         {
             this.nativeAlgorithm = native_algorithm;
             this.abKeySize = keySize;
         }
	
         /* Summary:
          *      Returns the .NET provider algorithm.
          *
          * Return Value:
          *      Reference to the .NET provider algorithm. */
         protected internal System.Security.Cryptography.AsymmetricAlgorithm GetAlgorithm()
         {
            return nativeAlgorithm;
         }
	    
         /* Summary:
          *     Gets the key size in bits.
          *
          * Return Value:
          *     Size of the key in bits. */
         public int GetKeySize()
         {
            try
            {
                // The size comes from the native algorithm, not abKeySize, so it matches any
                // imported key.
                return(Yx.c(this.nativeAlgorithm));
            }
            catch (YV e)
            {
                throw new RBi(e);
            }
        }


         /* Summary:
          *     Sets the key size in bits which will be used to determine the strength 
          *     of the generated key pair.
          *
          *keySize 
          *      The key size to use in bits.
          */
         public void SetKeySize(int keySize)
         {
             try
             {
                 Yx.J(nativeAlgorithm, keySize);
                 // The cached size is updated only after Yx.J succeeds.
                 this.abKeySize = keySize;
             }
             catch (YV e)
             {
                 throw new RBi(e);
             }
        }


         /* Summary:
          *      Generates a private key and a public key. */
         public void GenerateKey()
         {
             ((Yj)nativeAlgorithm).J();
         }
 
         
         /* Summary:
          *      Sets the key pair to use in the DSA object.
          *
          * inputKeyPair 
          *      A native DSA key pair.
          */
         public void SetKey(System.Security.Cryptography.DSAParameters inputKeyPair)
         {
             ((Yj)nativeAlgorithm).Qk(inputKeyPair);
         }

         
         /* Summary:
	      *     Returns the DSA key with the public part and optionally the private part.
	      * 
	      **/
         public System.Security.Cryptography.DSAParameters GetKey(bool withPrivate)
         {
             // The public part is always included.
             return GetKeyPair(withPrivate, true);
         }


         /* Summary:
          *     Returns the parts of the existing DSA key pair. */
          public System.Security.Cryptography.DSAParameters GetKeyPair(bool withPrivate, bool withPublic)
          {
             return ((Yj)nativeAlgorithm).T(withPrivate, withPublic);
         }
 

         /* Summary:
           *     Signs data using the set private key.
           *
           * inputData 
           *     The data hash to be signed.
           *
           * algorithm 
           *     The hash algorithm name.
           *
           * abHashSig 
           *     The hash signature format.
           *
           * Return Value:
           *     An array of bytes representing the signature.
           */
          public byte[] CreateSignatureFromData(byte[] inputData,  string algorithm, int abHashSig)
          {
              ((Yj)nativeAlgorithm).D(abHashSig);
              // The format is set on the shared native object first, so it applies to this call
              // and stays for later ones.
              return ((Yj)nativeAlgorithm).J(inputData, algorithm);
          }

          /* Summary:
           *      Verifies the signature for the specified data, using the set
           *      public key.
           *
           * signedData 
           *      The data hash to be verified.
           *
           * hashAlgorithm 
           *      The hash algorithm name.
           *
           * signature 
           *      The signature to verify.
           *
           * abHashSig
           *      The hash signature format.
           *
           * Return Value:
           *      true if the signature is valid; otherwise, false.
           * */
          public bool VerifySignatureForData(byte[] signedData,  string hashAlgorithm, byte[] signature, int abHashSig)
          {
              ((Yj)nativeAlgorithm).D(abHashSig);
              // Provider exceptions pass through; callers wrap them.
              return ((Yj)nativeAlgorithm).e(signedData, hashAlgorithm, signature);
          }
      }
}
