/*
 * Gives IRecordSink empty virtual handlers, so a subclass overrides only the callbacks it needs.
 * The protected constructor means only subclasses can be created.
 */
using System;
namespace Ixvazo
{
	internal abstract class EventSinkBase3 : IRecordSink
	{ // Abstract Class
		public virtual void OnFieldInt(int ID, string Text)
		{
		}
		
		public virtual void OnNamedValue(string Path, int DirCount, string Text)
		{
		}
		
		public virtual void OnLabel(int BytesPercent, string Text)
		{
		}
		
		public virtual void OnCount(int Temp)
		{
		}
		
		public virtual void OnKey(int ID, string Text)
		{
		}
		
		public virtual void OnPair(String Path, string Text)
		{
		}
		
		public virtual void OnTriple(int ID, string Text, string Output)
		{
		}
		
		/// <summary>
		/// Cancel arrives as a bool array, so an override can set an element that the caller sees
		/// afterward. OnFullEntry's plain bool Cancel is a copy and cannot report back.
		/// </summary>
		public virtual void OnFlags(String Path, bool[] Cancel)
		{
		}
		
		public virtual void OnFullEntry(string Path, string Name, string Attributes, string ArchiveTime, string LastAccessTime, bool Cancel)
		{
		}
		
		public virtual void OnBinaryEntry(byte[] Buffer, string Path, string Name, string LastModFileTime, bool[] Cancel)
		{
		}
		
		public virtual void OnMarker(string PackageName)
		{
		}
		
		public virtual void OnIndex(int Temp)
		{
		}
		
		public virtual void OnSpan(string Path, int Size, string Text)
		{
		}
		
		public virtual void OnSequence(int ID, Int64 FileSize, int eventType, byte[] PswCheck)
		{
		}
		
		protected EventSinkBase3()
		{
		}
	}
}
