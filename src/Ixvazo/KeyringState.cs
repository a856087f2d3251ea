/*
 * Holds a mode number, a key list and a text buffer, with the mode starting at zero.
 */
using System;
using System.Runtime.CompilerServices;
namespace Ixvazo
{

	internal sealed class KeyringState : AtomBase
	{
		public int Mode;
		public ObjectList Keys = new ObjectList();
		public TextBuffer Buffer = new TextBuffer();

		public KeyringState()
		{
			Mode = 0;
		}
	}
}
