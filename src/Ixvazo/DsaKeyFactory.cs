/*
 * Builds DSA key objects from DsaPublicKeySpec and DsaPrivateKeySpec and lets them serialize
 * themselves. Each key reads its value out of the spec and wraps the prime, subprime and generator
 * in a private DsaParameters holder, which Encode and Equals read back through IGroupFactory.
 * Encode assembles nested tagged byte blocks with BerCodec. Equals accepts any object implementing
 * the matching interface, so keys from other implementations can compare equal.
 */
namespace Ixvazo {
    using System;

    internal sealed class DsaKeyFactory : AsymmetricKeyFactory {
        internal DsaKeyFactory() : base(null) {
        }
        internal DsaKeyFactory(string name) : base(name) {
        }
        public override IPublicKey CreatePublicKey(AsymmetricKeyParameters spec) {
            // Anything other than a DsaPublicKeySpec, including null, throws a plain Exception
            // before any key is built.
            if (!(spec is DsaPublicKeySpec))
                throw new Exception("KeySpec must be a DSA public key spec.");

            return new DsaPublicKey((DsaPublicKeySpec)spec);
        }

        public override IPrivateKey CreatePrivateKey(AsymmetricKeyParameters spec) {
            // Null and non-DSA private specs are rejected the same way. The spec's four values are
            // read once into the new key.
            if (!(spec is DsaPrivateKeySpec))
                throw new Exception("KeySpec must be a DSA public key spec.");

            return new DsaPrivateKey((DsaPrivateKeySpec)spec);
        }

        /// <summary>
        /// Holds the group triple for both key classes. It checks nothing, so nulls from a spec are
        /// stored as given.
        /// </summary>
        private sealed class DsaParameters : IGroupFactory {
            private BigIntegerValue prime;
            private BigIntegerValue subprime;
            private BigIntegerValue generator;

            internal DsaParameters(BigIntegerValue prime, BigIntegerValue subprime, BigIntegerValue generator) {
                this.prime = prime;
                this.subprime = subprime;
                this.generator = generator;
            }

            public BigIntegerValue Prime() => prime;

            public BigIntegerValue Subprime() => subprime;

            public BigIntegerValue Generator() => generator;
        }

        private sealed class DsaPublicKey : IContainer, IGroupProvider, IPublicKey, IReadable {
            private BigIntegerValue publicValue;
            private IGroupFactory parameters;
            internal DsaPublicKey(DsaPublicKeySpec spec) {
                publicValue = spec.PublicValue();
                parameters = new DsaParameters(spec.Prime(), spec.Subprime(), spec.Generator());
            }
            public BigIntegerValue PublicValue() => publicValue;

            public IGroupFactory Parameters() => parameters;

            /// <summary>
            /// Builds from the inside out. The three group integers are written under tag 2 (ASN.1
            /// INTEGER) and grouped under tag 48 (SEQUENCE) after the DSA object identifier. The
            /// public value becomes an INTEGER placed after a leading 0 byte, the unused-bit count,
            /// under tag 3 (BIT STRING). The algorithm block and the bit string then go into the
            /// outer sequence.
            /// </summary>
            public byte[] Encode() {
                BerCodec group = new BerCodec();
                group.WriteTaggedBytes(parameters.Prime().ToByteArray(), 2);
                group.WriteTaggedBytes(parameters.Subprime().ToByteArray(), 2);
                group.WriteTaggedBytes(parameters.Generator().ToByteArray(), 2);
                byte[] groupBytes = group.GetEncodedBytes();
                BerCodec algorithm = new BerCodec();
                algorithm.WriteObjectId("1.2.840.10040.4.1");
                algorithm.WriteTaggedBytes(groupBytes, 48);
                byte[] algorithmBytes = algorithm.GetEncodedBytes();
                BerCodec key = new BerCodec();
                key.WriteTaggedBytes(publicValue.ToByteArray(), 2);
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
            /// Hashing only the public value agrees with Equals, because any two keys that compare
            /// equal share that value.
            /// </summary>
            public override int GetHashCode() => publicValue.GetHashCode();

            public override bool Equals(object obj) {
                // A null obj fails the type test and returns false.
                if (!(obj is IContainer))
                    return false;

                IContainer other = (IContainer)obj;
                IGroupFactory otherParameters = other.Parameters();
                return otherParameters.Prime().Equals(parameters.Prime()) && otherParameters.Subprime().Equals(parameters.Subprime()) && otherParameters.Generator().Equals(parameters.Generator()) && other.PublicValue().Equals(publicValue);
            }
        }
        private sealed class DsaPrivateKey : IRecordProvider, IGroupProvider, IPrivateKey, IReadable {
            private BigIntegerValue privateValue;
            private IGroupFactory parameters;

            internal DsaPrivateKey(DsaPrivateKeySpec spec) {
                privateValue = spec.PrivateValue();
                parameters = new DsaParameters(spec.Prime(), spec.Subprime(), spec.Generator());
            }

            public BigIntegerValue PrivateValue() => privateValue;

            public IGroupFactory Parameters() => parameters;

            /// <summary>
            /// Uses the same group block as the public key, but the private value is an INTEGER
            /// wrapped under tag 4 (OCTET STRING). Integer 0 and the algorithm block precede it
            /// inside the outer sequence.
            /// </summary>
            public byte[] Encode() {
                BerCodec group = new BerCodec();
                group.WriteTaggedBytes(parameters.Prime().ToByteArray(), 2);
                group.WriteTaggedBytes(parameters.Subprime().ToByteArray(), 2);
                group.WriteTaggedBytes(parameters.Generator().ToByteArray(), 2);
                byte[] groupBytes = group.GetEncodedBytes();
                BerCodec algorithm = new BerCodec();
                algorithm.WriteObjectId("1.2.840.10040.4.1");
                algorithm.WriteTaggedBytes(groupBytes, 48);
                byte[] algorithmBytes = algorithm.GetEncodedBytes();
                BerCodec key = new BerCodec();
                key.WriteTaggedBytes(privateValue.ToByteArray(), 2);
                byte[] keyBytes = key.GetEncodedBytes();
                BerCodec result = new BerCodec();
                result.WriteInteger(0);
                result.WriteTaggedBytes(algorithmBytes, 48);
                result.WriteTaggedBytes(keyBytes, 4);
                result.SetSequenceTag();
                return result.GetEncodedBytes();
            }

            /// <summary>
            /// Only the private value is hashed, which agrees with Equals since equal keys share
            /// it.
            /// </summary>
            public override int GetHashCode() => privateValue.GetHashCode();

            public override bool Equals(object obj) {
                if (!(obj is IRecordProvider))
                    return false;

                IRecordProvider other = (IRecordProvider)obj;
                IGroupFactory otherParameters = other.Parameters();
                return otherParameters.Prime().Equals(parameters.Prime()) && otherParameters.Subprime().Equals(parameters.Subprime()) && otherParameters.Generator().Equals(parameters.Generator()) && other.PrivateValue().Equals(privateValue);
            }
        }
    }
}
