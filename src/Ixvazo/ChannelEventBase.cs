/*
 * Supplies an abstract IBufferWriter whose eight members are all virtual and have empty bodies. A
 * subclass overrides only the buffer callbacks it cares about, and any call it does not override
 * does nothing.
 */
namespace Ixvazo
{
	internal abstract class ChannelEventBase : IBufferWriter
	{
		
		public virtual void  WriteBufferPart(byte[] data, int offset, int length)
		{
		}
		
		public virtual void  WriteBufferCode(int code, System.String text)
		{
		}
		
		public virtual void  WriteBufferBlock(byte[] data, System.String first, System.String second, System.String third, bool[] flags)
		{
		}
		
		public virtual void  FlushBuffer()
		{
		}
		
		public virtual void  WriteBufferRange(byte[] data, int offset, int length)
		{
		}
		
		public virtual void  ResetBuffer()
		{
		}
		
		public virtual void  WriteBufferSegment(byte[] data, System.String first, System.String second, System.String third, bool[] flags)
		{
		}
		
		public virtual void  WriteBufferName(System.String name)
		{
		}
	}
}
