/*
 * Computes a Diffie-Hellman shared secret through the BCryptNative interop layer from big-integer
 * values the caller supplies. The two short overloads fix the derivation function, KdfTruncate
 * with no parameters or KdfHash with a hash name and optional prepend and append bytes, and both
 * forward to the full overload. That overload packs the group and the peer public value into one
 * blob, then the group and the local key pair into the same buffer, and hands each to
 * BCryptNative.X. It combines the two handles and calls BCryptNative.F twice to size and fill the
 * result. A finally block frees every native handle and buffer.
 */
namespace Ixvazo {
    using System;
    using System.Runtime.InteropServices;

    internal sealed class DiffieHellman {
        /// <summary>
        /// Uses the BCryptNative.KdfTruncate derivation function with no hash or extra data. The
        /// result of that function is byte-reversed before it is returned.
        /// </summary>
        public static byte[] DeriveSecret(BigIntegerValue peerPublicValue, BigIntegerValue publicValue, BigIntegerValue privateValue, BigIntegerValue prime, BigIntegerValue generator) => DeriveSecret(peerPublicValue, publicValue, privateValue, prime, generator, BCryptNative.KdfTruncate, null, null, null);

        /// <summary>
        /// On this path hashAlgorithm must be non-null, because the full overload reads its Length.
        /// prepend and append may be null or empty, and then no native buffer is allocated for
        /// them.
        /// </summary>
        public static byte[] DeriveSecret(BigIntegerValue peerPublicValue, BigIntegerValue publicValue, BigIntegerValue privateValue, BigIntegerValue prime, BigIntegerValue generator, string hashAlgorithm, byte[] prepend, byte[] append) => DeriveSecret(peerPublicValue, publicValue, privateValue, prime, generator, BCryptNative.KdfHash, hashAlgorithm, prepend, append);

        public static byte[] DeriveSecret(BigIntegerValue peerPublicValue, BigIntegerValue publicValue, BigIntegerValue privateValue, BigIntegerValue prime, BigIntegerValue generator, string kdf, string hashAlgorithm, byte[] prepend, byte[] append) {
            IntPtr algorithm = IntPtr.Zero;
            IntPtr peerKey = IntPtr.Zero;
            IntPtr keyPair = IntPtr.Zero;
            IntPtr secret = IntPtr.Zero;
            IntPtr prependBuffer = IntPtr.Zero;
            IntPtr appendBuffer = IntPtr.Zero;
            IntPtr hashName = IntPtr.Zero;
            GCHandle buffersHandle = default(GCHandle);
            // The three descriptor slots are filled only on the KdfHash path, in the order hash
            // name, prepend bytes, append bytes.
            var buffers = new BCryptNative.CryptBuffer[3];
            byte[] blob = null;
            // This call sits before the try block, so a failure throws error 1003 with nothing yet
            // to free. Once it succeeds, the finally block below owns the handle.
            if (BCryptNative.w(out algorithm, BCryptNative.BCRYPT_DH_ALGORITHM, (string)null, 0) != 0)
                throw new CryptoException(1003, "Cannot open Diffie Hellman algorithm provider.");

            try {
                byte[] primeBytes = prime.ToByteArray();
                // Rounds the prime's byte length to a multiple of 8, up when the remainder is 4 or
                // more and down otherwise. For example, 129 bytes gives 128, 132 gives 136, and
                // 128 stays 128.
                int keyLength = primeBytes.Length - primeBytes.Length % 8 + (primeBytes.Length % 8 < 4 ? 0 : 8);
                // Every value goes through PadToLength with the same keyLength, because the blob
                // copies below take exactly keyLength bytes from each. The prime is padded last
                // because its unpadded length fed the calculation above.
                byte[] peerPublicBytes = CryptoUtilities.PadToLength(keyLength, peerPublicValue.ToByteArray());
                byte[] publicBytes = CryptoUtilities.PadToLength(keyLength, publicValue.ToByteArray());
                byte[] privateBytes = CryptoUtilities.PadToLength(keyLength, privateValue.ToByteArray());
                primeBytes = CryptoUtilities.PadToLength(keyLength, primeBytes);
                byte[] generatorBytes = CryptoUtilities.PadToLength(keyLength, generator.ToByteArray());
                // One buffer sized for the larger private layout, 8 + 4 * keyLength bytes, serves
                // both blobs, and the public blob uses only its first 8 + 3 * keyLength. With
                // keyLength 128 that is a 520-byte buffer and a 392-byte public blob.
                blob = new byte[8 + keyLength * 4];
                // BitConverter writes keyLength in the machine's byte order, and these four bytes
                // form the second field of both blobs.
                byte[] lengthBytes = BitConverter.GetBytes(keyLength);
                int blobLength = 8 + keyLength * 3;
                int offset = 0;
                // The public layout is magic, keyLength, prime, generator and peer public value,
                // each field placed right after the previous one.
                Array.Copy(BCryptNative.BCRYPT_DH_PUBLIC_MAGIC, 0, blob, offset, 4);
                offset += 4;
                Array.Copy(lengthBytes, 0, blob, offset, 4);
                offset += 4;
                Array.Copy(primeBytes, 0, blob, offset, keyLength);
                offset += keyLength;
                Array.Copy(generatorBytes, 0, blob, offset, keyLength);
                offset += keyLength;
                Array.Copy(peerPublicBytes, 0, blob, offset, keyLength);
                // The peer blob is submitted first, and a nonzero status aborts with error 1004.
                if (BCryptNative.X(algorithm, IntPtr.Zero, BCryptNative.BCRYPT_DH_PUBLIC_BLOB, ref peerKey, blob, blobLength, 0u) != 0)
                    throw new CryptoException(1004, "Cannot import Diffie Hellman key pair. A");

                // The same buffer is rewritten from offset 0 with the private magic. The private
                // layout adds the local public value and then the private value, filling all 8 + 4
                // * keyLength bytes and overwriting the peer fields.
                blobLength = 8 + keyLength * 4;
                offset = 0;
                Array.Copy(BCryptNative.BCRYPT_DH_PRIVATE_MAGIC, 0, blob, offset, 4);
                offset += 4;
                Array.Copy(lengthBytes, 0, blob, offset, 4);
                offset += 4;
                Array.Copy(primeBytes, 0, blob, offset, keyLength);
                offset += keyLength;
                Array.Copy(generatorBytes, 0, blob, offset, keyLength);
                offset += keyLength;
                Array.Copy(publicBytes, 0, blob, offset, keyLength);
                offset += keyLength;
                Array.Copy(privateBytes, 0, blob, offset, keyLength);
                if (BCryptNative.X(algorithm, IntPtr.Zero, BCryptNative.BCRYPT_DH_PRIVATE_BLOB, ref keyPair, blob, blobLength, 0u) != 0)
                    throw new CryptoException(1004, "Cannot import Diffie Hellman key pair.");

                // The buffer now holds the private value in plain bytes. It is zeroed once both
                // blob calls have succeeded and before the exchange call, which may throw.
                Array.Clear(blob, 0, blob.Length);
                // The key pair and peer handles are combined here into the secret handle, and
                // error 1005 is thrown on failure.
                if (BCryptNative.X(keyPair, peerKey, ref secret, 0u) != 0)
                    throw new CryptoException(1005, "Cannot do Diffie Hellman key exchange.");

                uint secretLength = 0;
                // For any kdf other than KdfHash this descriptor stays a default struct with every
                // field zero.
                BCryptNative.CryptBufferDesc parameters = new BCryptNative.CryptBufferDesc();
                if (kdf == BCryptNative.KdfHash) {
                    buffers[0].x = BCryptNative.KDF_HASH_ALGORITHM;
                    // The value stored is the UTF-16 byte count of the name including its
                    // terminator, so "SHA256" gives (6 + 1) * 2 = 14.
                    buffers[0].b = (hashAlgorithm.Length + 1) * 2;
                    hashName = Marshal.StringToCoTaskMemUni(hashAlgorithm);
                    buffers[0].cep = hashName;
                    buffers[1].x = BCryptNative.KDF_SECRET_PREPEND;
                    buffers[1].b = prepend == null ? 0 : prepend.Length;
                    // A null prepend records 0, and an empty one also leaves prependBuffer at
                    // IntPtr.Zero, so only non-empty arrays take native memory; the append slot
                    // below follows the same rule.
                    if (prepend != null && prepend.Length > 0) {
                        prependBuffer = Marshal.AllocHGlobal(prepend.Length);
                        Marshal.Copy(prepend, 0, prependBuffer, prepend.Length);
                    }
                    buffers[1].cep = prependBuffer;
                    buffers[2].x = BCryptNative.KDF_SECRET_APPEND;
                    buffers[2].b = append == null ? 0 : append.Length;
                    if (append != null && append.Length > 0) {
                        appendBuffer = Marshal.AllocHGlobal(append.Length);
                        Marshal.Copy(append, 0, appendBuffer, append.Length);
                    }
                    buffers[2].cep = appendBuffer;
                    parameters.b = buffers.Length;
                    // The slot array is pinned so the address taken next cannot move while the
                    // native calls read it. The handle is freed in the finally block.
                    buffersHandle = GCHandle.Alloc(buffers, GCHandleType.Pinned);
                    parameters.ceo = Marshal.UnsafeAddrOfPinnedArrayElement(buffers, 0);
                    parameters.a = 0;
                }
                // The first call passes no output array in order to learn secretLength. The second
                // call reuses the same kdf and descriptor to fill an array of exactly that size.
                if (BCryptNative.F(secret, kdf, ref parameters, null, 0, out secretLength, 0) != 0)
                    throw new CryptoException(1005, "Cannot derive Diffie Hellman key pair.");

                byte[] result = new byte[(int)secretLength];
                if (BCryptNative.F(secret, kdf, ref parameters, result, secretLength, out secretLength, 0) != 0)
                    throw new CryptoException(1005, "Cannot derive Diffie Hellman key pair.");

                if (kdf == BCryptNative.KdfTruncate)
                    Array.Reverse(result, 0, result.Length);
                return result;
            }
            finally {
                // Cleanup runs on success and on every throw. Each release is guarded by a
                // non-zero check so that anything never obtained is skipped, and the order is
                // roughly the reverse of acquisition: pinned slots, native buffers, secret, both
                // key handles, then the provider.
                if (buffersHandle.IsAllocated)
                    buffersHandle.Free();
                if (hashName != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(hashName);
                if (appendBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(appendBuffer);
                if (prependBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(prependBuffer);
                if (secret != IntPtr.Zero)
                    BCryptNative.w(secret);
                if (peerKey != IntPtr.Zero)
                    BCryptNative.X(peerKey);
                if (keyPair != IntPtr.Zero)
                    BCryptNative.X(keyPair);
                if (algorithm != IntPtr.Zero)
                    BCryptNative.w(algorithm, 0);
            }
        }
    }
}
