/*
 * Represents an affine point with two big-integer coordinates, plus a shared Infinity instance
 * whose coordinates are null and which only the private constructor can make. The public
 * constructor rejects null coordinates, so Infinity alone carries nulls. Infinity equals only
 * itself by reference. a() returns the x coordinate and X() returns y.
 */
namespace Ixvazo {
    using System;

    internal sealed class EcPoint {
        public static readonly EcPoint Infinity = new EcPoint();
        private BigIntegerValue affineX;
        private BigIntegerValue affineY;
        private EcPoint() {
            affineX = affineY = null;
        }
        public EcPoint(BigIntegerValue x, BigIntegerValue y) {
            if (x == null || y == null)
                throw new NullReferenceException("Affine coordinate x or y is null");

            this.affineX = x;
            this.affineY = y;
        }

        public BigIntegerValue AffineX() => affineX;

        public BigIntegerValue AffineY() => affineY;

        public BigIntegerValue a() => AffineX();

        public BigIntegerValue X() => AffineY();

        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            else if (object.ReferenceEquals(this, obj))
                return true;
            else if (object.ReferenceEquals(this, Infinity))
                return false;
            else if (obj.GetType() != GetType())
                return false;

            EcPoint other = (EcPoint)obj;
            return affineX.Equals(other.affineX) && affineY.Equals(other.affineY);
        }

        public override int GetHashCode() {
            // Infinity hashes to 0 through the reference check in Equals, so its null coordinates
            // below are never touched.
            if (Equals(Infinity))
                return 0;
            return affineX.GetHashCode() << 5 + affineY.GetHashCode();
        }
    }
}
