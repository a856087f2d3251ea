using System;

namespace talvoria
{
    /* Summary:
         *     This class is a container for a DSA asymmetric key pair. It is useful
         *     when the keys are stored in a file or transmitted to the other DSA participant. */

    internal sealed class RTB : RBk
    {
        /**
         * The type of the key in the container
         */
        private int keyType;

        /// <summary>
        /// Each part is held as its own buffer; an empty buffer means the part is absent.
        /// </summary>
        private RBx prime = new RBx();
        private RBx order = new RBx();
        private RBx generator = new RBx();
        private RBx publicKey = new RBx();
        private RBx privateKey = new RBx();
        private RBx keyPackage = new RBx();
        private RBx privateKeyPackage = new RBx();
        
        
        public RTB()
        {
            Clear();
            // The key type defaults to 2, which exports base64 and PKCS8 for the private key.
            keyType = 2;
         }

         /* Summary:
	      *      This method creates a DSA key with the passed parameters.
	      * 
	      **/
          
          public RTB(byte[] prime_p, byte[] order_q, byte[] generator_g, byte[] key_value) : this()
	      {
                this.prime.h(prime_p);
                this.order.h(order_q);
                this.generator.h(generator_g);
	            this.publicKey.h(key_value);
	      }


          public RTB(byte[] prime_p, byte[] order_q, byte[] generator_g, byte[] key_value, byte[] privatekey) : this()
	      {
               this.prime.h(prime_p);
               this.order.h(order_q);
               this.generator.h(generator_g);
               this.publicKey.h(key_value);
               this.privateKey.h(privatekey);
	      }

          /* Summary:
	      *     Returns the generator of the cyclic group of order q in Zp.
	      * 
	      **/
          public byte[] GetGenerator()
          {
		        return GetValueFromBuffer(generator);
          }

          /* Summary:
	      *     Sets the generator of the cyclic group of order q in Zp.
	      * 
	      **/
          public void SetGenerator(byte[] source_generator)
          {
		        SetBufferWithValue(generator, source_generator, 0, (source_generator == null)? 0:source_generator.Length);
	      }

          public void SetGenerator(byte[] source_generator, int offset, int length)
          {
        
	        SetBufferWithValue(generator, source_generator, offset, length);
	      }
	    
          /* Summary:
	      *     Returns prime q (i.e. the order of the subgroup) q.
	      * 
	      **/
          public byte[] GetOrder()
          {
		        return GetValueFromBuffer(order);
   	      }

          /* Summary:
	      *     Sets prime q (i.e. the order of the subgroup) q.
	      * 
	      **/
          public void SetOrder(byte[] source_order)
          {
		        SetBufferWithValue(order, source_order, 0, (source_order == null) ? 0 : source_order.Length );
          }

          public void SetOrder(byte[] source_order, int offset, int length)
          {
	          SetBufferWithValue(order, source_order, offset, length);
            }

		  
	       
          /* Summary:
	      *     Returns authorities public key value y = (g^x mod p)
	      * 
	      **/
          public byte[] GetPublicKey()
          {
		    return GetValueFromBuffer(publicKey);
	      }

	   
          /* Summary:
	      *     Sets the authorities public key value y = (g^x mod p)
	      * 
	      **/
          public void SetPublicKey(byte[] source_key)
          {
		     SetBufferWithValue(publicKey, source_key, 0, (source_key == null ) ? 0:source_key.Length);
	      }

          public void SetPublicKey(byte[] source_key, int offset, int length)
          {
		     SetBufferWithValue(publicKey, source_key, offset, length);
 	      }
		  

          /* Summary:
	      *     Returns prime p.
	      * 
	      **/
          public byte[] GetPrime()
          {
		    return GetValueFromBuffer(prime);
	      }

	   
          /* Summary:
	      *     Sets prime p.
	      * 
	      **/
          public void SetPrime(byte[] source_prime)
          {
	        SetBufferWithValue(prime, source_prime, 0, (source_prime ==null) ? 0:source_prime.Length);
	      }

	    
          public void SetPrime(byte[] source_prime, int offset, int length)
          {
	      SetBufferWithValue(prime, source_prime, offset, length);
	      }
		  
	          
	    
	      /* Summary:
	       *     Returns authorities private key value x (random number 0<x<q).
	       * 
	       **/
          public byte[] GetPrivateKey()
          {
		    return GetValueFromBuffer(privateKey);
	      }
	
	      /* Summary:
	       *     Sets authorities private key value x (random number 0<x<q).
	       * 
	       **/
          public void SetPrivateKey(byte[] source_key)
          {
                SetBufferWithValue(privateKey, source_key, 0 , (source_key == null)?0:source_key.Length);
	    
	      }

	    
          public void SetPrivateKey(byte[] source_key, int offset, int length)
          {
                SetBufferWithValue(privateKey, source_key, offset, length);
          }

	      /* Summary:
	       *     Returns the type of the key.
	       * 
	       **/
          public int GetKeyType()
          {
		        return keyType;
	      }

	    
          /* Summary:
	       *     Sets the type of the key.
		   * 
	       **/
          public void SetKeyType(int type)
          {
		        keyType = type;
	      }
    

          public string GetKeyPackage()
          {
              // An empty container exports an empty string instead of throwing.
              if(IsEmpty())
	            {
		            return("");
	            }

	            keyPackage.w();
	    
	            // Types 0 and 2 export as PKCS8; all other types export through GetKeyHexStr.
	            if(keyType == 0 || keyType == 2)
		                GetKeyBase64(false, false, keyPackage);
	            else
		                GetKeyHexStr(false, keyPackage);

	            return keyPackage.f();
	      }

	    
          public void SetKey( string source)
          {
                // Null or empty text is ignored and leaves the container unchanged.
                if(source == null || source.Length <= 0 )
		            return; 

	            // The prefix check runs before parsing, so text of the wrong kind is refused
	            // early.
	            VerifyTypeOf(source,false);

                // RVi.c picks the decoder; text it accepts goes to SetKeyHexStr, the rest is
                // treated as base64.
                if(RVi.c(source))
		            SetKeyHexStr(source, false);
	            else
		            SetKeyBase64(source,false);
	      }
		  

	    
          public string GetPrivateKeyPackage()
          {
                if(IsPrivateKeyEmpty())
                {
                    return("");
                }

                privateKeyPackage.w();

                // Private export uses PKCS1 only for type 0 and PKCS8 for type 2.
                if(keyType == 0)
                    GetKeyBase64(true, true, privateKeyPackage);
                else if(keyType == 2)
                    GetKeyBase64(true, false, privateKeyPackage);
                else
                    GetKeyHexStr(true, privateKeyPackage);

                return privateKeyPackage.f();
	      }

	    
          public void SetPrivateKey(string source)
          {
                if(source == null || source.Length <= 0 )
                    return;

                VerifyTypeOf(source,true);

                if(RVi.c(source))
                    SetKeyHexStr(source, true);
                else
                    SetKeyBase64(source, true);
	      }

	   
	      /* Summary:
	       *     Assigns an empty DSA key. This method should be called before the sender
	       *     passes a key pair to the receiver.
	       * 
	       **/
          public void Clear()
          {
                 prime.w();
                 order.w();
                 generator.w();
                 publicKey.w();
                 privateKey.w();
                 keyPackage.w();
                 privateKeyPackage.w();
	    }

	    
	  
	    /* Summary:
         *      Checks whether the DSA key holds no data.
         *
         * Return Value:
         *      true if the key is empty; otherwise, false.
         **/
	    public bool IsEmpty()
	    {
		    // The container counts as empty only when every part, including the private key, is
		    // empty.
		    if(prime.n() <= 0 && order.n() <= 0 && generator.n() <=0 && publicKey.n() <= 0 && privateKey.n() <= 0)
		    {
				return true;
	        }
		    return false;
	    }

	    
	   
	    /*  Summary:
         *      Checks whether the DSA key holds no private key data.
         * Return Value:
         *      true if there is no private key; otherwise, false.
         **/
	    public bool IsPrivateKeyEmpty()
	    {
		    // Both empty checks are needed, so a private key alone does not count as usable.
		    if(IsEmpty() || privateKey.n() <=0 )
		    {
				return true;
		    }
		    
		    return false;
	    }

	    
	   
	    /* Summary:
         *      Assigns the DSA key pair from another one.
	     *
	     * Remarks:
	     *      Only the public key data parts are copied.
	     **/
	    public void SetKeyPairFrom(RTB  source_key_pair)
	    {
		    // The private key is not copied; whatever private key this container held before stays
		    // unchanged.
		    prime.K(source_key_pair.prime.X(), source_key_pair.prime.n());
		    generator.K(source_key_pair.generator.X(), source_key_pair.generator.n());
		    order.K(source_key_pair.order.X(), source_key_pair.order.n());
		    publicKey.K(source_key_pair.publicKey.X(), source_key_pair.publicKey.n());
	    }
	    
	    
	    
	    public override System.Object Clone()
	    {
		    // The clone gets its own part buffers holding copies of this container's parts.
		    RTB copy = (RTB)this.MemberwiseClone();
		    copy.prime = CopyBuffer(prime);
		    copy.order = CopyBuffer(order);
		    copy.generator = CopyBuffer(generator);
		    copy.publicKey = CopyBuffer(publicKey);
		    copy.privateKey = CopyBuffer(privateKey);
		    copy.keyPackage = new RBx();
		    copy.privateKeyPackage = new RBx();
		    return copy;
	    }

	    private static RBx CopyBuffer(RBx source_buffer)
	    {
		    RBx result = new RBx();
		    result.K(source_buffer.X(), source_buffer.n());
		    return result;
	    }
       
		   
	    /* Summary:
	     *     Copies the existing DSA key pair into this container.
	     *
	     * key_pair 
	     *     The existing DSA key pair object.
	     * */
	    public void SetKey(System.Security.Cryptography.DSAParameters key_pair)
	    {
		     SetKey(key_pair, true);
	    }
	    
	    
	     /// <summary>
	     /// When withPrivate is false, the private key held before is kept; it is not cleared.
	     /// </summary>
	     public void SetKey(System.Security.Cryptography.DSAParameters key_pair,bool withPrivate)
	     {
		    SetPrime(key_pair.P);
		    SetOrder(key_pair.Q);
		    SetGenerator(key_pair.G);
		    SetPublicKey(key_pair.Y);
            if (withPrivate)
            {
                SetPrivateKey(key_pair.X);
            }
		    // Every stored part goes through RVi.T after import, so that all containers hold their
		    // parts the same way.
		    RVi.T(prime);
		    RVi.T(order);
		    RVi.T(generator);
		    RVi.T(publicKey);
		    RVi.T(privateKey);

	     }
		     
	      /* Summary:
	     *     Copies the DSA key pair information of this container to the passed key pair.
	     *
	     * key_pair 
	     *     The DSA key pair object to fill.
	     * */
	    public void GetKey( ref System.Security.Cryptography.DSAParameters key_pair)
	    {
		     GetKey(ref key_pair, true);
	    }

	  
	     public void GetKey( ref System.Security.Cryptography.DSAParameters key_pair, bool withPrivate)
	     {
		    // Only parts that are present overwrite key_pair; absent parts keep whatever the
		    // caller passed in.
		    if(prime.n() > 0)
		    {
			    key_pair.P = GetPrime();
		    }

		    if(order.n() > 0)
		    {
			    key_pair.Q = GetOrder();
		    }
		    
		    if(generator.n() > 0)
		    {
			    key_pair.G = GetGenerator();
		    }
		    
		    if(this.publicKey.n() > 0)
		    {
			    key_pair.Y = GetPublicKey();
		    }

             if (withPrivate && this.privateKey.n() > 0)
             {
                key_pair.X = GetPrivateKey();
             }
		    
		    Yx.jF(ref key_pair);
	    }
	    
		   
	    private byte[] GetValueFromBuffer(RBx source_buffer)
	    {	
		    return source_buffer.X();
	    }
		
	    
	    private void SetBufferWithValue(RBx element_buffer, byte[] source, int offset, int length)
	    {

		    // Null or non-positive lengths clear the part instead of failing.
		    if(source == null || length <= 0)
		    {
			    element_buffer.w();
			    return;
		    }
		    
		    // Ranges that do not fit are rejected. Example: offset 4 with length 20 on a 16-byte
		    // array throws error 105.
		    if(offset + length > source.Length)
		    {
			    throw new RBi(105, "DSA key parameters incorrect.");
		    }
		    
		    // The part is copied, so later changes to the source array do not reach the container.
		    byte[] aux = RHz.D(source,offset, length);
		    element_buffer.h(aux);
	    }
	

	    private void GetKeyBase64(bool withPrivate, bool pkcs1, RBx Buffer)
	    {
		    iTH hArg = new iTH();

		    GetKey(ref hArg.W, withPrivate);
       		// The type tag 2 is written on export and required on import in SetKeyBase64.
       		hArg.h = 2;
		    Buffer.q(iTi.Ib(hArg, pkcs1 ? "PKCS1":"PKCS8"));
	    }

	    
	    
	    private void SetKeyBase64(string source, bool withPrivate)
	    {
		    iTH hArg = new iTH();
		    iTi.wx(hArg, source);
		    
		    // Any decoded key without type 2 is refused, even when decoding succeeded.
		    if(hArg.h != 2)
		    {
			     throw new RBi(122,"The specified key is invalid.");
		    }
		    
		    SetKey(hArg.W, withPrivate);
	   }
	    

	    /* Summary:
	     *     Gets the key of the container in encoded form.
	     *
	     * withPrivate 
	     *           Defines whether the private part of the key is included.
	     * Buffer
	     *            Returns the key of the container.
	     * */
	    public void GetKeyHexStr(bool withPrivate, RBx Buffer)
	    {
		    if( IsEmpty())
		    {
			    throw new RBi(102, "No Key specified.");
		    }
			
		    System.Security.Cryptography.DSAParameters key_pair = default(System.Security.Cryptography.DSAParameters);

		    GetKey(ref key_pair, withPrivate);

		    Buffer.q(iTi.IP(key_pair, withPrivate));
	    }
	    
            
	    
	    /* Summary:
	     *     Sets a private or public key in the container from its encoded form.
	     *
	     * Source 
	     *     The encoded key from which key data should be read.
	     * withPrivate 
	     *     Defines whether the private part of the key is taken.
	     * */
	    public void SetKeyHexStr(string Source, bool withPrivate)
	    {
		    System.Security.Cryptography.DSAParameters sourceKey = (System.Security.Cryptography.DSAParameters)iTi.M(new iTs(17, Source, "",  "*"));
		    SetKey(sourceKey, withPrivate);
	  }

	  /* Summary:
	   *     Verifies that the key is in a valid format.
	   *
	   * source 
	   *     The key that needs to be verified.
   	 *
	   * isPrivate 
	   *     true if this is the private key; otherwise, false.
	   * */
	  private void VerifyTypeOf(string source, bool isPrivate)
	  {
		    bool isValid = false;
		    string privateKeyStart = "-----BEGIN DSA PRIVATE";
		    string otherPrivateKeyStart = "-----BEGIN PRIVATE";
		    string xmlKeyStart = "<DSAKeyValue>";
		    RBx buffer = new RBx();
		    buffer.q(source);
		    // The text is normalized before the prefix checks.
		    buffer.s();
		    if(isPrivate)
		    {
			    // A private import needs a private-key header, or XML that contains an X element.
			    isValid = buffer.Af(privateKeyStart) || buffer.Af(otherPrivateKeyStart);
			    if(!isValid && buffer.Af(xmlKeyStart))
			    {
				    isValid = buffer.Ac("<X>") > 0 || buffer.Ac("<x>") > 0;
			    }
		    }
		    else
		    {
			    // The public prefix check also accepts DSA private-key headers, because it tests
			    // only "-----BEGIN DSA".
			    privateKeyStart = "-----BEGIN DSA";
			    otherPrivateKeyStart = "-----BEGIN PUBLIC";
			    xmlKeyStart = "<DSAKeyValue>";
			    isValid = buffer.Af(privateKeyStart) || buffer.Af(otherPrivateKeyStart) || buffer.Af(xmlKeyStart); 
		    }
		
		    if(!isValid)
		    {
			    throw new RBi(122,"The specified key is invalid.");
		    }
	}
}
}
