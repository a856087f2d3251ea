using System;

namespace talvoria
{
	/// <summary>
	/// Helper funtions to manage the producion code
	/// </summary>
	internal sealed class RTm : RBk
	{
		/// <summary>
		/// Assumes it is an enum while searching for seperator
		/// </summary>
		/// <param name="s">String to evaluate</param>
		/// <returns>Boolean result of evaluation</returns>
		public static bool c(string s)
		{
			// Only a colon after the first character counts, so ":X" is not a range.
			return s.IndexOf(':') > 0;
		}

		/// <summary>
		/// Sets the first character of the array to the start character and
		/// increments it when it is below the max character.
		/// </summary>
		/// <param name="start">The value the first character is set to</param>
		/// <param name="max">The maximum character of the character sequence</param>
		/// <param name="currentChar">Array whose first character is set and incremented</param>
		/// <returns>Boolean result of the evaluation</returns>
		public static bool p(char start, char max, char[] currentChar)
		{
			currentChar[0] = start;
			return J(currentChar, 0, max);
		}

		/// <summary>
		/// Performs the change of the  character until it reaches the passed in max value, in which it returns false
		/// </summary>
		/// <param name="pCurChars">Array of characters to process</param>
		/// <param name="pIndex">The position of the character in the array <paramref name="pCurChars"/></param>
		/// <param name="pMax">The maximum character for the sequence</param>
		/// <returns>Boolean result from evaluating the character</returns>
		public static bool J(char[] pCurChars, int pIndex, char pMax)
		{
			// At or past pMax the character is left unchanged and false is returned, which ends
			// the caller's increment loop.
			if(pCurChars[pIndex] >= pMax) return false;

			pCurChars[pIndex] = (char)(pCurChars[pIndex] + 1);

			return true;
		}

		/// <summary>
		/// Initializes the current character for the start of the rolling segment for the Enum max values
		/// </summary>
		/// <param name="pChar">Starting character of the sequence</param>
		/// <returns>The updated character within its sequence</returns>
		public static char f(char pChar)
		{
			int tmpCharInt = (int)pChar;

			if(tmpCharInt >= 65 && tmpCharInt <= 90) return 'Z'; //A to Z

			if(tmpCharInt >= 97 && tmpCharInt <= 122) return 'z'; //a to z

			if(tmpCharInt >= 48 && tmpCharInt <= 57) return '9'; //0 to 9

			return pChar;
		}

		/// <summary>
		/// Lowest possible value in the sequence
		/// </summary>
		/// <param name="pChar">Character to evaluate in the sequence</param>
		/// <returns>Returns the lowest character</returns>
		public static char X(char pChar)
		{
			int tmpCharInt = (int)pChar;

			if(tmpCharInt >= 65 && tmpCharInt <= 90) return 'A'; //A to Z

			if(tmpCharInt >= 97 && tmpCharInt <= 122) return 'a'; //a to z

			if(tmpCharInt >= 48 && tmpCharInt <= 57) return '0'; //0 to 9

			return pChar;
		}

		/// <summary>
		/// Main function for processing the Enum Input string in code
		/// </summary>
		/// <param name="pCurInput">String to process</param>
		/// <param name="pCheckList">CharList to append the checks too</param>
		public static void f(string pCurInput, RCi pCheckList)
		{
			// The input is "ceiling:floor", and both halves must have the same length. For
			// example, "A:C" adds "A", "B" and "C" in that order.
			int tmpIndex = pCurInput.IndexOf(':');
			string tmpCeilingValue = RHz.Nv(pCurInput, 0, tmpIndex), tmpFloorValue = RHz.IM(pCurInput, tmpIndex + 1);

			// Unequal lengths add nothing, not even the ceiling value.
			if(tmpCeilingValue.Length != tmpFloorValue.Length) return;

			char[] tmpCurChars = tmpCeilingValue.ToCharArray();
			char[] tmpFloorChars = tmpFloorValue.ToCharArray();
			char[] tmpForwardChars = new char[tmpCurChars.Length];

			for(int i = 0; i < tmpForwardChars.Length; i++)
			{
				tmpForwardChars[i] = tmpCurChars[i];
			}

			// The ceiling value is always added first. Later values may repeat entries already in
			// the list.
			pCheckList.Add(tmpCeilingValue);

			//go through the reverse path first
			for(int i = (tmpForwardChars.Length - 1); i >= 0; i--)
			{
				char tmpRC = RTm.f(tmpForwardChars[i]);

				// The leftmost position always runs up to the floor character. Any other position
				// is capped by the floor only once its left neighbour equals the floor. Otherwise
				// it runs to the top of its class ('Z', 'z' or '9').
				if((i > 0 && tmpForwardChars[i - 1] == tmpFloorChars[i - 1])
						|| i == 0) tmpRC = tmpFloorChars[i];
				//handle all chars bigger than the bottom one

				while(RTm.J(tmpForwardChars, i, tmpRC))
				{
					//set all left-to-right characters to their bottom bounds (up to max length)
					//duplicative but it doesn't matter here
					for(int j = i + 1; j < tmpForwardChars.Length; j++)
					{
						// Positions to the right are reset to the bottom of their class ('A', 'a'
						// or '0') before each new value is added.
						tmpForwardChars[j] = RTm.X(tmpForwardChars[j]);
					}

					pCheckList.Add(new string(tmpForwardChars));

					//process all of the other right hand side
					for(int j = (tmpForwardChars.Length - 1); j > i; j--)
					{
						char tmpRC2 = RTm.f(tmpForwardChars[j]);
						if((j > 0 && tmpForwardChars[j - 1] == tmpFloorChars[j - 1])
							|| j == 0) tmpRC2 = tmpFloorChars[j];

						while(RTm.J(tmpForwardChars, j, tmpRC2))
						{
							pCheckList.Add(new string(tmpForwardChars));
						}

						for(int k = j; k < tmpForwardChars.Length; k++)
						{
							tmpForwardChars[k] = RTm.X(tmpForwardChars[k]);
						}
					}
				}
			}
		}
	}
}
