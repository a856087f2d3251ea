using System;

namespace talvoria
{
   /* Summary:
   *     This class realizes the digital signature algorithm (DSA) for the signature of data.
   *     The digital signature mechanism is an asymmetric operation: It uses one key
   *     to calculate the signature value (private DSA key) and another different
   *     key to verify it (public DSA key). The data for signing may be passed to the DSA
   *     object as a hash value, by a path to file, as an array of bytes or as a stream. */
   
   internal sealed class RTY : RHH
   {

       private RTH        algorithm;
       private int        hashAlgorithm;   //digest algorithm identifier
       private bool       hashSig;
       private iTs        key;
       private iTs        signerKey;
       private RVT        callback;
	  
		/**
	     * Encapsulates an either files or a stream object for input and signing.
	     */
	    protected internal RCD inputStream;
	
		private long   fTotalBytes;
        private long   fDoneBytes;
        private int    keySize;
        private int    hashSignatureFormat;
        private bool   closeStream;
        private bool   closeInputStreamAfterProcessing;
        private RTB    keyPair = new RTB();
        private RTB    signerKeyPair = new RTB();
        private RBx    digitalSignatureStorage = new RBx();
        private RBx    hashValueEncapsulator = new RBx();
        protected internal RBx file_path_encp = new RBx();
        protected internal RBf data_encp = new RBf();

        /* Family: Constructor and Destructor Methods */

   
        /* Summary:
        *     Constructs a new DSAObject.
        * security_provider 
        *     The security provider. */
        public RTY(object security_provider, object app_data) : base(app_data)
        {
           if (security_provider is RVT)
               callback = (RVT)security_provider;
	    
           // Default modulus size in bits; GenerateKeyPair applies it to the algorithm before
           // generating, and InitKeyPair or InitSignerKeyPair overwrite it with the size of the
           // key actually loaded.
           keySize = 1024;
           hashSignatureFormat = 0;
           closeInputStreamAfterProcessing = true; 
        
          //default algorithm
          algorithm = new RTH(RVi.s("dsa"), keySize);
             
          // ResetData calls algorithm.GenerateKey, so the algorithm must be constructed before
          // this call.
          ResetData();
        }
	
 
	    /* Family: Public Property Methods */

       /* Summary:
        *     Get the hash value of the object being processed.
        *
        * Return Value:
	*      The byte array representing the hash of the processed object. */
       public byte[] GetHashValue()
       {
            return hashValueEncapsulator.X();
       }

       /* Summary:
	*     Sets the value of the hash of the source data to be signed or verified.
	*
	* source_hash 
	*            The hash value of the source data to set. */
       public void SetHashValue(byte[] source_hash)
       {
            // A hash value replaces every other input: stream, file path and data are dropped so
            // that PrepareInputData uses the hash directly instead of rehashing.
            inputStream = null;
            file_path_encp.w();
            data_encp.a();
            hashValueEncapsulator.h(source_hash);
       }


       /* Summary:
	*     Gets the value of the digital signature.
	*
	* Return Value:
	*      The array of bytes representing the DSA digital signature of the source object. */
       public byte[] GetSignature()
       {
           return digitalSignatureStorage.X();
       }

       /* Summary:
	*     Sets the signature to verify.
	*
	* source_signature 
	*            A source array of bytes to set. */
       public void SetSignature(byte[] source_signature)
       {
          digitalSignatureStorage.h(source_signature);
       }

	
       /* Summary:
	*     Gets the identifier of the hash algorithm.
        *
        * Return Value:
	*     The hash algorithm identifier. */
       public  int GetHashAlgorithm()
       {
            return hashAlgorithm;
       }

       /* Summary:
	*     Sets the identifier of the hash algorithm.
	*
	* hash_algorithm 
	*      The hash algorithm identifier. */
       public  void SetHashAlgorithm(int hash_algorithm)
       {
            hashAlgorithm = hash_algorithm;
       }


       /* Summary:
	*     Gets the input data to be signed or verified. */
       public byte[] GetInput()
       {
            return data_encp.h();
       }

       /* Summary:
	*     Sets the input data to be signed or verified. */
       public void SetInput(byte[] source_data)
       {
            // Setting data clears any earlier hash; PrepareInputData rehashes whenever data, a
            // file path or a stream is present.
            hashValueEncapsulator.w();
            data_encp.o(source_data);
       }


       /* Summary:
	*     Gets the path of the input file. */
       public string GetInputFile()
       {
            return file_path_encp.f();
       }

       /* Summary:
	*     Sets the path of the input file. */
       public void SetInputFile(string file_path)
       {
            // Clearing the hash here keeps a stale hash from being signed when the file path is
            // the intended input.
            hashValueEncapsulator.w();
            file_path_encp.q(file_path);
       }


       /* Summary:
	*     Gets whether the hash value and the signature are converted. */
       public bool GetHashSig()
       {
            return hashSig;
       }

       /* Summary:
	*     Sets whether the hash value and the signature are converted. */
       public void SetHashSig(bool hash_sig)
       {
            hashSig = hash_sig;
       }
 
           
      /* Summary:
       *      Gets or sets the DSA key pair used for signature generation. */ 
       public RTB GetKey()
       {
            return keyPair;
       }

       
       
	    public void SetKey(RTB v)
	    {
			 keyPair = v;
	    }
		
	
	
	    /* Summary:
	     *     Gets or sets the DSA public key of the signer used for verification. */
	    public RTB GetSignerKey()
	    {
		 return signerKeyPair;
	    }
	
	    
	    
	    public void SetSignerKey(RTB v)
	    {
		 signerKeyPair = v;
	    }
		
	    
	    
	
	    /* Summary:
	     *      Sets a certificate that stores the key used for signing.
	     *
	     * certificate 
	     *      The structure of a certificate. */
	    public void SetCertificate(iTs certificate)
	    {
		    key = certificate;
	    }

	    public iTs GetCertificate()
	    {
		    return key;
	    }
		
	    
	    	    
	
	    /* Summary:
	     *      Sets a certificate that stores the signer's public key.
	     *
	     * certificate 
	     *      The structure of a signer certificate. */
	    public void SetSignerCertificate(iTs certificate)
	    {
		    signerKey = certificate;
	    }

	    public iTs GetSignerCertificate()
	    {
		    return signerKey;
	    }
	    
	
	    /* Summary:
	     *     Gets or sets the value of an attribute.
	     *
	     * Attribute 
	     *            The attribute request or value. */
	    protected internal override string QZ(RHB Attribute)
	    {
          // This attribute is accepted but has no value; a read returns an empty string and a
          // write is ignored.
          if(Attribute.w("ExchangeAlgorithm"))
	      {
                Attribute.T();
                return "";
	      }
            
	      if(Attribute.w("KeySize"))
	          {
                // T() is true for a read request; otherwise the call is a write and the value is
                // taken from the attribute.
                if(Attribute.T())
                {
                    return keySize.ToString() + "";
                }
                        
	               // Only the stored size changes here; it reaches the algorithm when
	               // GenerateKeyPair runs.
	               keySize = Attribute.D();
	      }
            
            
	       else if(Attribute.w("SignatureAlgorithm"))
	       {
                if(Attribute.T())
                {
                    // Fixed identifier; writes to this attribute are ignored.
                    return  "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
                }
            }
 
	       else if(Attribute.w("CloseInputStreamAfterProcessing"))
	       {
                if(Attribute.T())
                {
                    return closeInputStreamAfterProcessing.ToString()+"";
                }
                closeInputStreamAfterProcessing = Attribute.U();
	       }
            
	       else if(Attribute.w("KeyFormat"))
	       {
                if(Attribute.T())
                {
                    return  keyPair.GetKeyType() + "";
                }
                // The format is applied to both containers so that signing and verification keys
                // import and export the same way.
                keyPair.SetKeyType(Attribute.D());
                signerKeyPair.SetKeyType(Attribute.D());
	       }
            
	       else if(Attribute.w("UseFIPSCompliantAPI"))
	       {
             if(Attribute.T())
             {
                return base.QZ(Attribute);
             }
             
             // The algorithm object is rebuilt only when the flag really changes, so an existing
             // key set on it is discarded in that case.
             if(RHH.lak != Attribute.U())
             {
                base.QZ(Attribute);
                algorithm = new RTH(RVi.s("dsa"),keySize);
             }
            
	        }
	        
	        else if(Attribute.w("HashSignatureFormat"))
	        {
               if(Attribute.T())
               {
                return hashSignatureFormat + "";
                }
               hashSignatureFormat = Attribute.D();
	        }
	        else
	        {
                // Attributes not handled here are passed to the base class, and its result is
                // returned.
                return base.QZ(Attribute);
	       }
           
           // Every write ends here and reports an empty string.
           return "";
	    }      
        
	    
	    /* Summary:
	     *     Generates a new key pair in memory and stores it in the key container. */     
        public void GenerateKeyPair()
        {           
            try
            {
                InitializeKeySize(keySize);
                algorithm.GenerateKey();
                // Only the private part is requested; keyPair.SetKey still stores the P, Q, G and
                // Y values that come back with it.
                System.Security.Cryptography.DSAParameters privateAndPublicKeys = algorithm.GetKeyPair(true,false);
                keyPair.SetKey(privateAndPublicKeys);

            }
            catch (YV e)
            {
                // Provider errors are wrapped so callers see a single exception type.
                throw new RBi(e);
            }

        }
        
        
             
	    
	    /* Summary:
	     *     Initializes the DSAObject for a new DSA digital signature generation
	     *     or a DSA verification operation. */
      public void Init()
	    {
            ResetData();
	    }
	    
	      
          
	      /* Summary:
	       *      Signs an object. The input data is hashed internally if such data is used.
	       *
	       * Remarks:
	       *      Before calling this function, set a hash value, a path to file,
	       *      a byte array, or a stream object. When none of them is set,
	       *      an exception is generated. */
	      public void Sign()
	      {
               // Input is hashed first, because HashAndSign only reads hashValueEncapsulator.
               PrepareInputData();
               HashAndSign();
	   }
	    
	    
	    	    	    
	    /* Summary:
	     *     Verifies the signature. The input data is hashed internally, when it is required. */
	    public bool Verify()
	    {
             // The same preparation as Sign, so both sides compute the hash in the same way.
             PrepareInputData();
             return HashAndVerify();
	    }
	    
	    public void SetInputStream(RCD inputStream)
	    {
            // A stream takes over from any earlier hash; it is hashed again on the next Sign or
            // Verify.
            hashValueEncapsulator.w();
            this.inputStream = inputStream;
	    }
	    

	    
	    /*
             * Resets all parameters.
             */
	        
	    protected internal void ResetData()
	    {
			  // A fresh key is generated on each reset, so no key from an earlier operation stays
			  // in the algorithm.
			  algorithm.GenerateKey();
			  
	          keyPair.Clear();
	
	          signerKeyPair.Clear();
	          
	          hashValueEncapsulator.w();
	         
	          digitalSignatureStorage.w();
	          
	          data_encp.a();

	          file_path_encp.w();
	          
              // This closes only a stream that this object opened, or one marked for closing by
              // CloseInputStreamAfterProcessing.
              CloseInputStream();
              inputStream = null;
	          
	          // Default hash algorithm identifier; RVi.n turns it into the name given to the hash
	          // and signature calls.
	          hashAlgorithm = 2;
	          fTotalBytes = 0;
	          fDoneBytes = 0;
	          hashSig = false;
	    }
        
	    /*
	     * Initializes the algorithm with the key pair or the certificate for signing.
	     */
	      
	    private void InitKeyPair()
	    {
	        bool havePSEData = key != null;
	        // Either a stored key pair or a certificate is required; when both are set, the key
	        // pair wins.
	        if ( keyPair.IsEmpty() && ! havePSEData )
	        {
		        throw new RBi(102, "No Key specified.");
	        }
	
	        System.Security.Cryptography.DSAParameters dsaParams = default(System.Security.Cryptography.DSAParameters);
	
	        if(havePSEData && keyPair.IsEmpty())
	        {
		        dsaParams = ConvertStructures(key);
	        }	
	        else
	        {
		        keyPair.GetKey(ref dsaParams);
	        }
	
	        try
	        {		
                algorithm.SetKey(dsaParams);
	        }
	        catch (YV e)
	        {
		        throw new RBi(e);
	        }
	
            // The size is refreshed from the loaded key so that the KeySize attribute reports the
            // key in use.
            keySize = algorithm.GetKeySize();
	    }
	    
	    /*
	     *  Initializes the algorithm with the signer key pair or the signer certificate for verification.
	     */
	    private void InitSignerKeyPair()
	    {       
	        bool haveCertificate = signerKey != null;
	        if(signerKeyPair.IsEmpty() && ! haveCertificate)
	        {
		        throw new RBi(102, "No SignerKey specified.");
	        }

	        System.Security.Cryptography.DSAParameters dsaParams = default(System.Security.Cryptography.DSAParameters);
	
	        // The certificate is used only when no signer key pair is held, matching the
	        // precedence in InitKeyPair.
	        if(haveCertificate && signerKeyPair.IsEmpty())
	        {
		        dsaParams = ConvertStructures(signerKey);
	        }
	        else
	        {
		        signerKeyPair.GetKey(ref dsaParams);
	        }	
			
	        try
	        {
		        algorithm.SetKey(dsaParams);
	        }
	        catch(YV e)
	        {
		        throw new RBi(e);
	        }
	        
	        keySize = algorithm.GetKeySize();
	    }


	    /*
	     * Reads and hashes the input data, or checks that a hash value is set.
	     */
	    private void PrepareInputData()
	    {
             // Any raw input, even an empty byte array, leads to hashing; only when none is
             // present must a hash already be set.
             if (file_path_encp.n() > 0 || data_encp.w() > 0 || inputStream != null)
             {
                 ReadInputData(hashValueEncapsulator);
        
                 // With hashSig the computed digest is converted right away, because HashAndSign
                 // and HashAndVerify convert it back before use.
                 if(hashSig)
                 {
                    RBx helpString = new RBx();
                    RVi.T(hashValueEncapsulator.X(), hashValueEncapsulator.n(), helpString);
                    hashValueEncapsulator.K(helpString.X(), helpString.n());
                }
            }
            else if(hashValueEncapsulator.n() <= 0)
            {
                throw new RBi(113, "Input data or HashValue must be specified.");
            }
	    }
	
	    
	    /*
	     * Performs the signature for the hash of the input data.
	     */
	    private void HashAndSign()
	    {
		    string algoString = RVi.n(hashAlgorithm);

		    RBx hash = new RBx();

		    InitKeyPair();
		    
		    if(hashSig)
		    {
			    // hashSig stores the hash in converted form; it is turned back into raw bytes
			    // before signing.
			    RVi.T(hashValueEncapsulator.f(), hash);
		    }
		    else
		    {
			    hash.K(hashValueEncapsulator.X(), hashValueEncapsulator.n());
		    }
		    
		    // The old signature is cleared before signing, so a failed signing leaves no stale
		    // value behind.
		    digitalSignatureStorage.w();
		    
		    // The hash is cut to the byte length of Q, or rejected when it is shorter than Q.
		    AdaptHashValueSize(hash, hash.n());
		    
		    try
		    {
			    if(hashSig)
			    {
				    RBx signature = new RBx();
				    signature.h(algorithm.CreateSignatureFromData(hash.X(), algoString, hashSignatureFormat));
				    // The signature is stored in the same converted form as the hash, so that
				    // Verify can read it back with hashSig set.
				    RVi.T(signature.X(), signature.n(), digitalSignatureStorage);
			    }
			    else
			    {
				    digitalSignatureStorage.h(algorithm.CreateSignatureFromData(hash.X(), algoString, hashSignatureFormat));
			    }
		    }
		    catch (YV e)
		    {
			    throw new RBi(e);
		    }	
	    }

	    
	    /*
             * Performs the signature verification for the hash of the input data.
             */
            
	    private bool HashAndVerify()
	    {
		    string algoString = RVi.n(hashAlgorithm);

		    RBx hash = new RBx();
		    RBx signature = new RBx();
		    
		    InitSignerKeyPair();

		    // The signature check runs after the key is loaded, so a missing key is reported
		    // before a missing signature.
		    if(digitalSignatureStorage.n() <= 0)
		    {
			    throw new RBi(124, "HashSignature must be specified.");
		    }
		    
		    if (hashSig)
            {
                RVi.T(hashValueEncapsulator.f(), hash);
                RVi.T(digitalSignatureStorage.f(), signature);
            }
            else
            {
                hash.K(hashValueEncapsulator.X(), hashValueEncapsulator.n());
                signature.K(digitalSignatureStorage.X(), digitalSignatureStorage.n());
            }

		    // Truncation must match the signing side exactly, or valid signatures fail.
		    AdaptHashValueSize(hash, hash.n());
		    try
		    {
			    return algorithm.VerifySignatureForData(hash.X(),  algoString, signature.X(), hashSignatureFormat);
		    }
		    catch(YV e)
		    {
			    throw new RBi(e);
		    }
	    }
	    
	    
	    /*
	     * Converts a certificate structure into the DSA key parameters.
	     */
	    private System.Security.Cryptography.DSAParameters ConvertStructures(iTs dsaCertificate)
	    {
		    try
		    {
                System.Security.Cryptography.DSAParameters buffer = (System.Security.Cryptography.DSAParameters)iTi.M(dsaCertificate);
                // Yx.jF also runs on key pairs from the container, so both sources reach the
                // algorithm in the same state.
                Yx.jF(ref buffer);
			    return buffer;
		    }
		    catch (Exception)
		    {
			    // Every conversion failure, including a wrong cast, is reported as an unsuitable
			    // certificate.
			    throw new RBi(121, "The specified certificate is not suitable for this operation.");
		    }
	    }

        /*
	     * Opens the input stream for the file or the input data and determines
	     * whether it is closed after processing.
	     */
        private void ResetOperation()
        {
            // The counters are reset so that percentages start from zero for each pass.
            fTotalBytes = fDoneBytes = 0;
            closeStream = false;
     
            // Streams opened here from a file or bytes are always closed afterwards; a stream from
            // the caller is closed only when closeInputStreamAfterProcessing says so.
            if(inputStream == null)
            {
                closeStream = true; 

                if(file_path_encp.n() > 0)
                {
                    try
                    {
                        inputStream = new RCH(file_path_encp.f());
                    }
                    catch(System.IO.FileNotFoundException e)
                    {
                        throw new RBi(X, "An I/O exception has occurred: " + RBi.U(e));
                    }
                }
                else
                {
                    // When no file path is set, the byte data is read, even when it is empty.
                    inputStream = new RCj(data_encp.h());
                }
            }
            else
            {
                closeStream = closeInputStreamAfterProcessing;
            }
            
            
           try
           {
                fTotalBytes = inputStream.tS();
            }
            catch(Exception)
            {
                // A length that cannot be found gives -1, so Signal reports a percentage of -1.
                fTotalBytes = -1;
            }
        }

        private void CloseInputStream()
        {

            try
            {
                if(closeStream && inputStream != null)
                {
                    inputStream.tG();
                    // The field is set to null so that a second close does nothing and the next
                    // operation reopens its input.
                    inputStream = null;
                }
            }
            catch(System.IO.IOException )
            {
                throw new RBi(304, "Error writing data.");
            }

        }

	    
        /*
	     * Hashes data from an input stream
	     */
	    private void ReadInputData(RBx data){
	        string dHash = RVi.n(hashAlgorithm);

	        byte[] dataBlock  = new byte[W];
	        int    nRet    = 0;

            ResetOperation();
            
		    try
		    {
			    System.Security.Cryptography.HashAlgorithm tmpHashToolkit = Yx.jU(dHash);

			    // The loop runs until kP returns 0 or less; each block adds nRet bytes to the
			    // running hash.
			    while((nRet = inputStream.kP(dataBlock)) > 0)
			    {
				    RVi.c(tmpHashToolkit, dataBlock, nRet, false, data);
                    Signal(nRet);
			    }
			    //we have all data -> close
                RVi.c(tmpHashToolkit, RHH.kzw , 0, true, data);
		    }
		    catch(System.IO.IOException e)
		    {
			    throw new RBi(104, "An I/O exception has occurred: " + RBi.U(e));
		    }
            catch (YV e)
            {
                throw new RBi(106, RBi.U(e));
            }
            finally
            {
                // The stream is closed even after failure; an IOException on close replaces the
                // original exception.
                CloseInputStream();
            }
	    }
	    
	    
	    /****************************************************************
	     *
	     * @param hashLen length of the hash value in bytes.
	     *	The hash must be at least as long as the order of the key
	     *	(leading zero bytes not counted), otherwise an error occurs.
	     */
	    
	    private void AdaptHashValueSize(RBx Hash, int hashLen)
	    {
			System.Security.Cryptography.DSAParameters parameter;
			
			RTB tempoaryBuff = new RTB();
			
			try
			{
                parameter = algorithm.GetKey(false);
				tempoaryBuff.SetKey(parameter);
			}
			catch(YV e)
			{
				throw new RBi(e);
			}

			int numberOfBytes = 0;
			// Q from the loaded key sets the hash length. Example: Q of 21 bytes with a leading
			// zero counts as 20 bytes, so 160 bits.
			byte[] order = tempoaryBuff.GetOrder();
			numberOfBytes = order.Length;
			
			//Strip leading zero bytes:
			for (int i = 0; (numberOfBytes > 0) && (order[i] == 0); numberOfBytes--, i++)
			{
			}

			// A hash shorter than Q fails. Example: a 20-byte Q with a 16-byte hash asks for a
			// 160-bit or larger hash.
			if (numberOfBytes > hashLen)
			{
				RBx helpString = new RBx();
				helpString.q("Incorrect hash size for DSA.  Requires a ");
				helpString.o(numberOfBytes * 8);
				helpString.f(" bit or larger hash.");

				throw new RBi(106, helpString.f());
			}
			else if (numberOfBytes < hashLen)
			{
				// Longer hashes keep their first numberOfBytes bytes. Example: a 32-byte hash with
				// a 20-byte Q keeps bytes 0 to 19.
				Hash.p(0, numberOfBytes);
			}
	    }

	    private void InitializeKeySize(int keySize)
	    {
             algorithm.SetKeySize(keySize);
	    }
	    
	    /*
	    *  Returns the key size of the private key.
	    */
	    private int GetInitializedKeySize()
	    {
            return  algorithm.GetKeySize();
	    }


	    /*
	     * Signals the progress of the ongoing operation.
	     */
	    public void Signal(long bytes)
	    {
            // Zero or negative counts change nothing and trigger no callback.
            if (bytes <= 0)
            {
                return;
            }

            fDoneBytes += bytes;
            int percent = -1;

            if (fTotalBytes > 0)
            {
                // The result is capped at 100, because the length from tS can be smaller than the
                // bytes actually read.
                percent = (int)(fDoneBytes * 100 / fTotalBytes);
                if (percent > 100)
                {
                    percent = 100;
                }
            }

            ReportProgress(fDoneBytes, percent);
	    }

	    /// <summary>
	    /// Without a callback, messages and progress are dropped.
	    /// </summary>
	    public override void FG(int code, string message)
	    {
            if (callback != null)
            {
                callback.td(code, message);
            }
	    }

	    public void ReportProgress(long doneBytes, int percent)
	    {
            if (callback != null)
            {
                callback.tS(doneBytes, percent);
            }
	    }
	}
}
