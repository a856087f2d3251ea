namespace Ixvazo
{
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Element of the Ed448 field GF(p), p = 2^448 - 2^224 - 1, as sixteen 28-bit limbs, least
	/// significant first: y, k, p, w, j, F, R, M, N, i, U, e, t, o, b, x. The value is
	/// sum(limb[n] * 2^(28 n)); limbs written by the arithmetic are fully reduced.
	/// </summary>
	internal sealed class EdFieldVector
	{
		public const int LimbCount = 16;
		public const int LimbBits = 28;
		public const uint LimbMask = 0xFFFFFFF;

		/// <summary>The field prime 2^448 - 2^224 - 1.</summary>
		public static readonly Numeric Prime = (Numeric.One << 448) - (Numeric.One << 224) - 1;

		public uint y;
		public uint k;
		public uint p;
		public uint w;
		public uint j;
		public uint F;
		public uint R;
		public uint M;
		public uint N;
		public uint i;
		public uint U;
		public uint e;
		public uint t;
		public uint o;
		public uint b;
		public uint x;

		public EdFieldVector()
		{
		}

		public EdFieldVector(EdFieldVector other)
		{
			this.CopyFrom(other);
		}

		public uint this[int index]
		{
			get
			{
				switch (index)
				{
				case 0:
					return this.y;
				case 1:
					return this.k;
				case 2:
					return this.p;
				case 3:
					return this.w;
				case 4:
					return this.j;
				case 5:
					return this.F;
				case 6:
					return this.R;
				case 7:
					return this.M;
				case 8:
					return this.N;
				case 9:
					return this.i;
				case 10:
					return this.U;
				case 11:
					return this.e;
				case 12:
					return this.t;
				case 13:
					return this.o;
				case 14:
					return this.b;
				case 15:
					return this.x;
					default:
						throw new System.IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
				case 0:
					this.y = value;
					break;
				case 1:
					this.k = value;
					break;
				case 2:
					this.p = value;
					break;
				case 3:
					this.w = value;
					break;
				case 4:
					this.j = value;
					break;
				case 5:
					this.F = value;
					break;
				case 6:
					this.R = value;
					break;
				case 7:
					this.M = value;
					break;
				case 8:
					this.N = value;
					break;
				case 9:
					this.i = value;
					break;
				case 10:
					this.U = value;
					break;
				case 11:
					this.e = value;
					break;
				case 12:
					this.t = value;
					break;
				case 13:
					this.o = value;
					break;
				case 14:
					this.b = value;
					break;
				case 15:
					this.x = value;
					break;
					default:
						throw new System.IndexOutOfRangeException();
				}
			}
		}

		public void CopyFrom(EdFieldVector other)
		{
			for (int index = 0; index < LimbCount; index++)
			{
				this[index] = other[index];
			}
		}

		/// <summary>Value of the limbs (not reduced).</summary>
		public Numeric ToNumeric()
		{
			Numeric result = Numeric.Zero;
			for (int index = LimbCount - 1; index >= 0; index--)
			{
				result = (result << LimbBits) + this[index];
			}
			return result;
		}

		/// <summary>Stores value mod p as fully reduced limbs.</summary>
		public void SetNumeric(Numeric value)
		{
			value = Numeric.Remainder(value, Prime);
			if (value.Sign < 0)
			{
				value += Prime;
			}
			for (int index = 0; index < LimbCount; index++)
			{
				this[index] = (uint)(value & LimbMask);
				value >>= LimbBits;
			}
		}
	}
}
