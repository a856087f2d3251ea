namespace Ixvazo {
	internal static class BitMath {
		/// <summary>
		/// LZMA distance slot: twice the index of the highest set bit plus the bit below it, or
		/// the value itself below 4. Example: 4095 gives 2 * 11 + 1 = 23.
		/// </summary>
		public static int GetDistanceSlot(int distance) {
			if (distance < 4) {
				return distance;
			}
			int high = 31 - System.Numerics.BitOperations.LeadingZeroCount((uint)distance);
			return (high << 1) + ((distance >> (high - 1)) & 1);
		}
	}
}
