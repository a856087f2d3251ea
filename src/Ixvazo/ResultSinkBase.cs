/*
 * Gives IStatusWriter2 empty virtual handlers, so a FileDocumentWriter listener overrides only the
 * callbacks it needs.
 */
using System;
namespace Ixvazo
{
	internal abstract class ResultSinkBase : IStatusWriter2
	{ // Abstract Class
		public virtual void OnStatus(int KeyAscii, string Window)
		{
		}
		
		public virtual void OnBytes(byte[] Data)
		{
		}
		
		public virtual void OnFullRecord(int ID, string Text, int cmd, String Line, string Sym, string Cat, int Level)
		{
		}
		
		protected ResultSinkBase()
		{
		}
	}
}
