/*
 * Fills native certificate structures and passes them to CertApi calls for key export, key
 * provider setup, certificate encoding, signing request creation and certificate export. Every
 * CertApi call that returns false becomes an NSSystemException. Managed buffers are pinned with
 * fixed only while the native call runs. SetSignatureAlgorithmOid and ExportPublicKeyInfo are the
 * exceptions: their results keep addresses into GCHandle-pinned arrays after they return.
 * SetKeyProvider resolves a provider type and then delegates to SetKeyProviderInfo, and the two
 * Advance methods step a native array pointer by one element.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
    internal sealed class CertificateHelper
    {
        // set algorith object identifier(OID)
        internal static unsafe void SetSignatureAlgorithmOid(byte[] b, ref CERT_INFO c)
        {
            // c keeps the address after this returns, so b stays pinned for good.
            c.SignatureAlgorithm.pszObjId = (byte*)GCHandle.Alloc(b, GCHandleType.Pinned).AddrOfPinnedObject();
        }

        // export public key for provate key container
        internal static unsafe void ExportPublicKeyInfo(int b, IntPtr c, int d, ref CERT_PUBLIC_KEY_INFO e)
        {
            // The scratch buffer holds b chars, that is 2*b bytes. The fields copied into e point
            // into it, so it stays pinned after this returns.
            char[] buffer = new char[b];
            GCHandle.Alloc(buffer, GCHandleType.Pinned);
            fixed (char* ptr = buffer)
            {
                CERT_PUBLIC_KEY_INFO* s = (CERT_PUBLIC_KEY_INFO*)ptr;
                // b goes in by ref, so the call can rewrite it; the buffer was already sized from
                // the value b had on entry.
                if (!CertApi.wv(c, d, 65537, s, ref b))
                {
                    QosInterop.GetLastErrorCode();
                    throw new NSSystemException("Can't export public key.");
                }
                e = *s;
            }
        }

        internal static void SetKeyProvider(string b, string c, uint d, int e, IntPtr f)
        {
            // c is passed by ref, so the provider name handed on is whatever GetProviderType leaves in
            // it.
            SetKeyProviderInfo(b, c, d, e, CertificateStore.GetProviderType(ref c), f);
        }

        // set cert key context data
        internal static unsafe void SetKeyProviderInfo(string b, string c, uint d, int e, uint f, IntPtr i)
        {
            // The caller's f is replaced only when c is non-empty and its first colon sits past
            // index 0; GetProviderType then supplies the type and may also rewrite c.
            if (!string.IsNullOrEmpty(c) && c.IndexOf(':') > 0)
            {
                f = CertificateStore.GetProviderType(ref c);
            }

            ProviderInfo k;
            k = default(ProviderInfo);
            // Each string gets a trailing '\0' so the native side sees terminated UTF-16 text. A
            // null b or c becomes just that terminator, since concatenating null gives an empty
            // string. The pointers stored in k are valid only inside these fixed blocks, which is
            // why the call sits in the inner one.
            fixed (char* ptr = (b + "\0").ToCharArray())
            {
                k.l = ptr;
                fixed (char* ptr2 = (c + "\0").ToCharArray())
                {
                    k.r = ptr2;
                    k.x = f;
                    k.e = (uint)e;
                    k.bia = d;
                    if (!CertApi.bM((CERT_CONTEXT*)(void*)i, 2, 0, &k))
                    {
                        throw new NSSystemException("Can't set key provider info.");
                    }
                }
            }
        }

        // Encode certificate infor
        internal static unsafe void EncodeCertificate(IntPtr b, int c, CERT_INFO d, CRYPT_ALGORITHM_IDENTIFIER e, byte[] f, ref int i)
        {
            fixed (byte* ptr = f)
            {
                // fixed on a null or empty f yields a null pointer, so f may be null; i goes in by
                // ref and holds whatever the call leaves in it.
                if (!CertApi.y(b, c, 1, 2, &d, &e, IntPtr.Zero, ptr, ref i))
                {
                    throw new NSSystemException("The certificate could not be encoded.");
                }
            }
        }

        internal static unsafe void CreateSigningRequest(IntPtr b, int c, byte[] d, CERT_REQUEST_INFO e, byte[] f, byte[] i, byte[] k, ref int l)
        {
            CRYPT_BLOB n;
            n = default(CRYPT_BLOB);
            CRYPT_ALGORITHM_IDENTIFIER o;
            o = default(CRYPT_ALGORITHM_IDENTIFIER);
            CRYPT_BLOB p;
            NativeBlobRef s;
            fixed (byte* ptr = d)
            {
                o.pszObjId = ptr;
                o.Parameters = n;
                fixed (byte* ptr2 = k)
                {
                    fixed (byte* ptr3 = i)
                    {
                        // The single attribute is attached only when both i and k are given. It
                        // points at p and at the pinned k and i, so the native call must run
                        // inside these fixed blocks. e is a by-value copy, so setting its
                        // attribute fields does not change the caller's struct.
                        if (i != null && k != null)
                        {
                            p.cbData = i.Length;
                            p.pbData = (IntPtr)ptr3;
                            s.Pointer = ptr2;
                            s.Length = 1;
                            s.BlobPointer = &p;
                            e.cAttribute = 1;
                            e.rgAttribute = &s;
                        }
                        fixed (byte* ptr4 = f)
                        {
                            if (!CertApi.y(b, c, 65537, 4, &e, &o, IntPtr.Zero, ptr4, ref l))
                            {
                                throw new NSSystemException("Cannot create certificate signing request.");
                            }
                        }
                    }
                }
            }
        }

        // export certificate
        internal static unsafe byte[] ExportCertificate(int b, IntPtr c, CRYPT_BLOB d, string e, uint f)
        {
            // The first call, with zero length and a null pbData, is relied on to report the
            // needed size in d.cbData; the second call fills a buffer of that size.
            d.cbData = 0;
            d.pbData = IntPtr.Zero;
            if (!CertApi.Z(c, &d, e, null, f))
            {
                throw new NSSystemException("Can't export certificate.");
            }
            byte[] buffer = new byte[d.cbData];
            d.cbData = buffer.Length;
            byte[] exported;
            fixed (byte* ptr = buffer)
            {
                d.pbData = (IntPtr)ptr;
                if (!CertApi.Z(c, &d, e, null, f))
                {
                    throw new NSSystemException("Can't export certificate.");
                }
            }
            // The second call may report fewer bytes than the first, and only those are copied:
            // 1200 reserved and 1180 written gives a 1180-byte result.
            exported = new byte[d.cbData];
            Array.Copy(buffer, 0, exported, 0, d.cbData);

            return exported;
        }

        internal static unsafe CERT_REQUEST_INFO ToRequestInfo(byte[] b)
        {
            CERT_REQUEST_INFO result;
            fixed (byte* ptr = b)
            {
                // Reinterprets the first bytes of b as a CERT_REQUEST_INFO and copies it out, so b
                // must hold at least one whole struct.
                result = *(CERT_REQUEST_INFO*)ptr;
            }
            return result;
        }

        internal static unsafe IntPtr AdvanceAkPointer(IntPtr b)
        {
            // Incrementing a TrustInfo* moves the address by sizeof(TrustInfo), to the next
            // element of a contiguous native array.
            TrustInfo* ptr = (TrustInfo*)b;
            ptr++;
            return (IntPtr)ptr;
        }

        internal static unsafe IntPtr AdvanceAcPointer(IntPtr b)
        {
            // Steps the address by one element of CertChainElement's size.
            CertChainElement* ptr = (CertChainElement*)b;
            ptr++;
            return (IntPtr)ptr;
        }
    }
}
