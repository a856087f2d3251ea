/*
 * Holds a name with its suffixes, and Count equals the length of the suffix array given at
 * construction.
 */
using System;

namespace Ixvazo
{
	internal sealed class NameSearchList
	{
		public int Count = 0;
		public String Name = "";
		public String[] Suffixes = new String[] { };
		internal NameSearchList(String name, String[] suffixes)
		{
			Name = name;
			Count = suffixes.Length;
			Suffixes = suffixes;
		}
	}
}
