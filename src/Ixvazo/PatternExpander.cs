using System;

namespace Ixvazo
{
	/// <summary>
	/// Expands range keys of the form "from:to" (both parts of equal length) into
	/// every key that lies between both ends.
	/// </summary>
	internal sealed class PatternExpander : AtomBase
	{

		/// <summary>
		/// Requires a separator after at least one character, so a key starting with ':' is not a
		/// range.
		/// </summary>
		public static bool HasRangeSeparator(string key)
		{
			return key.IndexOf(':') > 0;
		}

		public static bool SeedCounter(char c, char g, char[] c_g_left)
		{
			c_g_left[0] = c;
			return AdvanceCharAt(c_g_left, 0, g);
		}

		/// <summary>
		/// Returns false without changing the array once the character has reached the limit, which
		/// ends the caller's counting loop.
		/// </summary>
		public static bool AdvanceCharAt(char[] charArray, int charArrayIndex, char g)
		{
			if (charArray[charArrayIndex] >= g)
			{
				return false;
			}

			charArray[charArrayIndex] = (char)(charArray[charArrayIndex] + (char)1);
			return true;
		}

		/// <summary>
		/// Letters and digits map to the top of their own class; any other character is its own
		/// limit, so it never advances.
		/// </summary>
		public static char ToMaxChar(char c)
		{
			int cValue = c;

			if (cValue >= (int)'A' && cValue <= (int)'Z')
			{
				return 'Z';
			}

			if (cValue >= (int)'a' && cValue <= (int)'z')
			{
				return 'z';
			}

			if (cValue >= (int)'0' && cValue <= (int)'9')
			{
				return '9';
			}

			return c;
		}

		public static char ToMinChar(char c)
		{
			int cValue = c;

			if (cValue >= (int)'A' && cValue <= (int)'Z')
			{
				return 'A';
			}

			if (cValue >= (int)'a' && cValue <= (int)'z')
			{
				return 'a';
			}

			if (cValue >= (int)'0' && cValue <= (int)'9')
			{
				return '0';
			}

			return c;
		}

		//--Expand a range key: the lower end is added first, then every following
		//--combination up to the upper end.
		public static void ExpandRange(string key, ObjectList indices)
		{
			int idxLoc = key.IndexOf(':');
			string group = StringHelper.Substring(key, 0, idxLoc); //--Lower end is up to and before the idxLoc
			string indexString = StringHelper.Substring(key, idxLoc + 1); //--Upper end.
			if (group.Length != indexString.Length)
			{
				return;
			}

			char[] left = group.ToCharArray();
			char[] right = indexString.ToCharArray();

			char[] curCount = new char[left.Length];

			for (int i = 0; i < curCount.Length; i++)
			{
				curCount[i] = left[i];
			}

			indices.Add(group); //add the lower end first.

			for (int j = curCount.Length - 1; j >= 0; j--)
			{
				char expand = ToMaxChar(curCount[j]);

				if ((j > 0 && curCount[j - 1] == right[j - 1]) || j == 0)
				{
					expand = right[j]; //-- Limit to the upper end only if the previous position reached it.
				}

				while (AdvanceCharAt(curCount, j, expand))
				{
					for (int k = j + 1; k < curCount.Length; k++)
					{
						curCount[k] = ToMinChar(curCount[k]);
					}
					indices.Add(new string(curCount)); //-- A combination is found.
					for (int m = curCount.Length - 1; m > j; m--)
					{	//count up the positions after j
						char downTo = ToMaxChar(curCount[m]);

						if ((m > 0 && curCount[m - 1] == right[m - 1]) || m == 0)
						{
							downTo = right[m];
						}

						while (AdvanceCharAt(curCount, m, downTo))
						{
							indices.Add(new string(curCount));
						}

						for (int n = m; n < curCount.Length; n++)
						{
							curCount[n] = ToMinChar(curCount[n]);
						}
					}
				}
			}
		}
	}
}
