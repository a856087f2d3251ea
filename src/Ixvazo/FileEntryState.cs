using System;

namespace Ixvazo
{

	/// <summary>
	/// Holds the state of a file entry.
	/// </summary>
	internal sealed class FileEntryState
	{
		public string Name = "";
		public bool IsActive = false;
		public int Index = 0;
		public bool IsDeleted = false;
		public long Size = 0;
		public int Attributes;
		public bool IsLocked = false;
		public bool IsCached = false;
		public ByteStream2 Source;
		public long Offset;
		public int Kind = 0;
		public long Start = 0;
		public long End;
		public long Length;
		public long Time;
		private static long epochOffset = 0;

		/// <summary>
		/// Pending means not deleted and holding at least one byte; an empty entry is never
		/// pending.
		/// </summary>
		public bool IsPending()
		{
			return !IsDeleted && Size > 0;
		}

		/// <param name="millis"> milliseconds since 1970-01-01 00:00:00 UTC. </param>
		/// <returns> 100-nanoseconds since 1601-01-01 00:00:00 UTC. </returns>
		public static long FromEpochMillis(long millis)
		{
			long offset = GetEpochOffset();

			// Example: 0 ms, the Unix epoch, becomes 11644473600000 * 10000 = 116444736000000000.
			return (millis + offset) * 10000;
		}

		/// <param name="ntfsTime"> 100-nanoseconds since 1601-01-01 00:00:00 UTC. </param>
		/// <returns> ms since 1970-01-01 00:00:00 UTC. </returns>
		public static long ToEpochMillis(long ntfsTime)
		{
			long offset = GetEpochOffset();

			// Integer division drops any sub-millisecond remainder.
			return (ntfsTime / 10000) - offset;
		}

		/// <summary>
		/// Returns a copy of this entry state.
		/// </summary>
		public object Clone()
		{
			try
			{
				// Source is shared with the copy, not duplicated.
				FileEntryState copy = (FileEntryState) Activator.CreateInstance(GetType());
				copy.IsDeleted = IsDeleted;
				copy.Name = Name;
				copy.Kind = Kind;
				copy.Index = Index;
				copy.IsActive = IsActive;
				copy.Attributes = Attributes;
				copy.IsLocked = IsLocked;
				copy.Size = Size;
				copy.Source = Source;
				copy.Time = Time;
				copy.Start = Start;
				copy.End = End;
				copy.Length = Length;
				copy.IsCached = IsCached;
				copy.Offset = Offset;
				return copy;
			}
			catch (Exception e)
			{
				throw new PgpException(e);
			}
		}

		// calculate once and cache the number of milliseconds between
		// 1601-01-01 and 1970-01-01, i.e. the offset of the NTFS time epoch
		private static long GetEpochOffset()
		{
			// Zero marks the offset as not yet computed; the computed value is never zero.
			if (epochOffset == 0)
			{
				int one = 1;
				// Both dates are built with the same kind, so the difference is exact:
				// 11644473600000 ms.
				DateTime unixEpoch = new DateTime(1970, one, 1);
				DateTime ntfsEpoch = new DateTime(1601, one, 1);

				epochOffset = (long)(unixEpoch - ntfsEpoch).TotalMilliseconds;
			}
			return epochOffset;
		}
	}

}
