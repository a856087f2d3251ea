using System;
using System.IO;
using System.Security.Cryptography;

namespace talvoria {
  internal sealed class ROx {
    private ROG _seed = null;

    public ROx(ROG InputSeed) {
      _seed = InputSeed;
    }

    protected internal void D() {
      return;
    } //ends D() 

    /// <summary>
      /// Reads all bytes from the stream.
      /// </summary>
      /// <param name="inrStream"></param>
      /// <returns></returns>
      /// <exception cref="RBi"></exception>
    public static Byte[] I(RCD inrStream) {
      RBV _rocstreammemory = new RBV();
      Int32 iBytesRead = 0;
      // The stream is read in 64 KiB chunks, and only the first iBytesRead bytes of each chunk are
      // copied.
      Byte[] _buffer = new Byte[0x10000]; //init byte[]
      try {
        // The loop ends as soon as kP returns zero or less, so an empty stream yields an empty
        // result.
        while ((iBytesRead = inrStream.kP(_buffer)) > 0)
          _rocstreammemory.X(_buffer, 0, iBytesRead);
      }
      catch (IOException _inrException) {
        // The IOException is wrapped in RBi so callers only need to handle the library's own error
        // type.
        throw new RBi(_inrException);
      }

      return (_rocstreammemory.h());
    } // ends I(RCD inrStream)

    protected internal void B() {
      return;
    } // B()

    public void f(RCD InputStream, RCD OutputStream, RCi Algorithm, RCi EncodedParameters) {
    }

    public void g(RCD InputStream, RCD OutputStream, RCi Algorithm, RCi EncodedParameters) {
    }

    public void K(RCD InputStream, RCD OutputStream, RCi Algorithm, RCi EncodedParameters) {
    }

    public void U(RCD InputStream, RCD OutputStream, RCi Algorithm, RCi EncodedParameters) {
    }

    public void M(RCD InputStream, RCD OutputStream, RCi Algorithm, RCi EncodedParameters) {
    }

    public void I(RCD InputStream, RCD OutputStream, RCi Algorithm, RCi EncodedParameters) {
      // Setup MemoryStream to store the encrypted data ...

      RCQ _memorystream = new RCQ();
      RCi _parameters = new RCi();

      // U must run first: it fills _parameters, which M then receives as its algorithm argument.
      U(InputStream, _memorystream, Algorithm, _parameters);

      // The encrypted bytes are wrapped as an octet string before they are passed on to M.
      RCj _asn1octetstring = new RCj(_memorystream.X());

      M(_asn1octetstring, OutputStream, _parameters, EncodedParameters);
    }

  } // ends ROx
} // ends Namespace
