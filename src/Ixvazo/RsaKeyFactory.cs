/*
 * Builds RSA key objects from RsaPublicKeySpec, RsaPrivateKeySpec and RsaCrtPrivateKeySpec,
 * choosing the private key class by the spec's runtime type. Each key reads its numbers out of the
 * spec at construction. The public and CRT keys serialize them with BerCodec after the RSA
 * encryption object identifier and a null parameter. Each Equals accepts any object implementing
 * the matching interface, and each GetHashCode mixes only the modulus and public exponent.
 */
namespace Ixvazo {
    using System;

    internal sealed class RsaKeyFactory : AsymmetricKeyFactory {
        internal RsaKeyFactory() : base(null) {
        }

        internal RsaKeyFactory(string name) : base(name) {
        }

        public override IPublicKey CreatePublicKey(AsymmetricKeyParameters spec) {
            // Null or any other spec type throws a plain Exception.
            if (!(spec is RsaPublicKeySpec))
                throw new Exception("KeySpec must be an RSA public key spec.");

            return new RsaPublicKey((RsaPublicKeySpec)spec);
        }

        public override IPrivateKey CreatePrivateKey(AsymmetricKeyParameters spec) {
            // RsaCrtPrivateKeySpec derives from RsaPrivateKeySpec, so the first test passes for
            // both and the CRT test must come second to pick the fuller key. A null spec fails the
            // first test.
            if (!(spec is RsaPrivateKeySpec))
                throw new Exception("KeySpec must be an RSA public key spec.");
            else if (spec is RsaCrtPrivateKeySpec)
                return new RsaCrtPrivateKey((RsaCrtPrivateKeySpec)spec);

            return new RsaPrivateKey((RsaPrivateKeySpec)spec);
        }

        private sealed class RsaPublicKey : IItemProvider, IPublicKey, IReadable, IFactory {
            private BigIntegerValue modulus;
            private BigIntegerValue publicExponent;

            internal RsaPublicKey(RsaPublicKeySpec spec) {
                modulus = spec.Modulus();
                publicExponent = spec.PublicExponent();
            }
            public BigIntegerValue PublicExponent() => publicExponent;

            public BigIntegerValue Modulus() => modulus;

            /// <summary>
            /// The modulus and public exponent are written as INTEGERs (tag 2) in a sequence,
            /// placed after a leading 0 byte (the unused-bit count) and written under tag 3 (BIT
            /// STRING). The outer sequence holds the algorithm block under tag 48 (SEQUENCE), then
            /// that bit string.
            /// </summary>
            public byte[] Encode() {
                BerCodec algorithm = new BerCodec();
                algorithm.WriteObjectId("1.2.840.113549.1.1.1");
                algorithm.WriteNull();
                byte[] algorithmBytes = algorithm.GetEncodedBytes();
                BerCodec key = new BerCodec();
                key.WriteTaggedBytes(modulus.ToByteArray(), 2);
                key.WriteTaggedBytes(publicExponent.ToByteArray(), 2);
                key.SetSequenceTag();
                byte[] keyBytes = key.GetEncodedBytes();
                byte[] bitString = new byte[keyBytes.Length + 1];
                Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
                bitString[0] = 0;
                BerCodec result = new BerCodec();
                result.WriteTaggedBytes(algorithmBytes, 48);
                result.WriteTaggedBytes(bitString, 3);
                result.SetSequenceTag();
                return result.GetEncodedBytes();
            }

            /// <summary>
            /// The XOR of the two hashes agrees with Equals, since equal keys share both values.
            /// </summary>
            public override int GetHashCode() => modulus.GetHashCode() ^ publicExponent.GetHashCode();

            public override bool Equals(object obj) {
                if (!(obj is IItemProvider))
                    return false;

                IItemProvider other = (IItemProvider)obj;
                return other.Modulus().Equals(modulus) && other.PublicExponent().Equals(publicExponent);
            }
        }
        private sealed class RsaPrivateKey : IValueProvider, IPrivateKey, IReadable, IFactory {
            private BigIntegerValue modulus;
            private BigIntegerValue publicExponent;
            internal RsaPrivateKey(RsaPrivateKeySpec spec) {
                modulus = spec.Modulus();
                publicExponent = spec.PublicExponent();
            }

            public BigIntegerValue PublicExponent() => publicExponent;

            public BigIntegerValue Modulus() => modulus;

            public byte[] Encode() {
                return null;
            }

            public override int GetHashCode() => modulus.GetHashCode() ^ publicExponent.GetHashCode();

            public override bool Equals(object obj) {
                // Any IValueProvider with the same modulus and public exponent compares equal,
                // including an RsaCrtPrivateKey, which also implements IValueProvider.
                if (!(obj is IValueProvider))
                    return false;

                IValueProvider other = (IValueProvider)obj;
                return other.Modulus().Equals(this.modulus) && other.PublicExponent().Equals(this.publicExponent);
            }
        }
        private sealed class RsaCrtPrivateKey : IFullProvider, IValueProvider, IPrivateKey, IReadable, IFactory {
            private BigIntegerValue modulus;
            private BigIntegerValue publicExponent;
            private BigIntegerValue privateExponent;
            private BigIntegerValue prime1;
            private BigIntegerValue prime2;
            private BigIntegerValue exponent1;
            private BigIntegerValue exponent2;
            private BigIntegerValue coefficient;

            internal RsaCrtPrivateKey(RsaCrtPrivateKeySpec spec) {
                modulus = spec.Modulus();
                // The cast matters because RsaCrtPrivateKeySpec hides PublicExponent with a member
                // that returns exponent1. Calling through RsaPrivateKeySpec reaches the stored
                // public exponent.
                publicExponent = ((RsaPrivateKeySpec)spec).PublicExponent();
                privateExponent = spec.PrivateExponent();
                prime1 = spec.Prime1();
                prime2 = spec.Prime2();
                // Without a cast, spec.PublicExponent() resolves to the hiding member and so
                // returns the spec's exponent1.
                exponent1 = spec.PublicExponent();
                exponent2 = spec.Exponent2();
                coefficient = spec.Coefficient();
            }
            public BigIntegerValue PrivateExponent() => privateExponent;

            public BigIntegerValue Prime1() => prime1;

            public BigIntegerValue Prime2() => prime2;

            public BigIntegerValue Exponent1() => exponent1;

            public BigIntegerValue Exponent2() => exponent2;

            public BigIntegerValue Coefficient() => coefficient;

            public BigIntegerValue PublicExponent() => publicExponent;

            public BigIntegerValue Modulus() => modulus;

            /// <summary>
            /// The inner sequence holds integer 0, then modulus, private exponent, public exponent,
            /// prime1, prime2, exponent1, exponent2 and coefficient as INTEGERs, in that order. It
            /// goes under tag 4 (OCTET STRING) after integer 0 and the algorithm block in the outer
            /// sequence.
            /// </summary>
            public byte[] Encode() {
                BerCodec algorithm = new BerCodec();
                algorithm.WriteObjectId("1.2.840.113549.1.1.1");
                algorithm.WriteNull();
                byte[] algorithmBytes = algorithm.GetEncodedBytes();
                BerCodec key = new BerCodec();
                key.WriteInteger(0);
                key.WriteTaggedBytes(modulus.ToByteArray(), 2);
                key.WriteTaggedBytes(privateExponent.ToByteArray(), 2);
                key.WriteTaggedBytes(publicExponent.ToByteArray(), 2);
                key.WriteTaggedBytes(prime1.ToByteArray(), 2);
                key.WriteTaggedBytes(prime2.ToByteArray(), 2);
                key.WriteTaggedBytes(exponent1.ToByteArray(), 2);
                key.WriteTaggedBytes(exponent2.ToByteArray(), 2);
                key.WriteTaggedBytes(coefficient.ToByteArray(), 2);
                key.SetSequenceTag();
                byte[] keyBytes = key.GetEncodedBytes();
                BerCodec result = new BerCodec();
                result.WriteInteger(0);
                result.WriteTaggedBytes(algorithmBytes, 48);
                result.WriteTaggedBytes(keyBytes, 4);
                result.SetSequenceTag();
                return result.GetEncodedBytes();
            }

            /// <summary>
            /// Only two of the eight compared values are hashed. Keys that are equal under Equals
            /// still share them, so the hash stays consistent.
            /// </summary>
            public override int GetHashCode() => modulus.GetHashCode() ^ publicExponent.GetHashCode();

            public override bool Equals(object obj) {
                if (!(obj is IFullProvider))
                    return false;

                IFullProvider other = (IFullProvider)obj;
                return other.Modulus().Equals(modulus) && other.PrivateExponent().Equals(privateExponent) && other.PublicExponent().Equals(publicExponent) && other.Prime1().Equals(prime1) && other.Prime2().Equals(prime2) && other.Exponent1().Equals(exponent1) && other.Exponent2().Equals(exponent2) && other.Coefficient().Equals(coefficient);
            }
        }
    }
}
