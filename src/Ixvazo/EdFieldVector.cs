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

		public uint Limb0;
		public uint Limb1;
		public uint Limb2;
		public uint Limb3;
		public uint Limb4;
		public uint Limb5;
		public uint Limb6;
		public uint Limb7;
		public uint Limb8;
		public uint Limb9;
		public uint Limb10;
		public uint Limb11;
		public uint Limb12;
		public uint Limb13;
		public uint Limb14;
		public uint Limb15;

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
					return this.Limb0;
				case 1:
					return this.Limb1;
				case 2:
					return this.Limb2;
				case 3:
					return this.Limb3;
				case 4:
					return this.Limb4;
				case 5:
					return this.Limb5;
				case 6:
					return this.Limb6;
				case 7:
					return this.Limb7;
				case 8:
					return this.Limb8;
				case 9:
					return this.Limb9;
				case 10:
					return this.Limb10;
				case 11:
					return this.Limb11;
				case 12:
					return this.Limb12;
				case 13:
					return this.Limb13;
				case 14:
					return this.Limb14;
				case 15:
					return this.Limb15;
					default:
						throw new System.IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
				case 0:
					this.Limb0 = value;
					break;
				case 1:
					this.Limb1 = value;
					break;
				case 2:
					this.Limb2 = value;
					break;
				case 3:
					this.Limb3 = value;
					break;
				case 4:
					this.Limb4 = value;
					break;
				case 5:
					this.Limb5 = value;
					break;
				case 6:
					this.Limb6 = value;
					break;
				case 7:
					this.Limb7 = value;
					break;
				case 8:
					this.Limb8 = value;
					break;
				case 9:
					this.Limb9 = value;
					break;
				case 10:
					this.Limb10 = value;
					break;
				case 11:
					this.Limb11 = value;
					break;
				case 12:
					this.Limb12 = value;
					break;
				case 13:
					this.Limb13 = value;
					break;
				case 14:
					this.Limb14 = value;
					break;
				case 15:
					this.Limb15 = value;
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
