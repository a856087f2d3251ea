/*
 * Empty virtual IFlushSender callbacks that serve as a listener base for OutputFile; a subclass
 * overrides only the events it handles.
 */
namespace Ixvazo
{
	internal abstract class BinaryEventSinkBase : IFlushSender
	{
		public virtual void OnRecord(int iID, string sData)
		{
		}

		public virtual void OnBytes(byte[] newData)
		{
		}

		public virtual void OnHeader(int eMessageType, string sMessage, int bIsValid, string sScriptFile, string sScriptPath, string sDataFile, int iContext)
		{
		}

		protected BinaryEventSinkBase()
		{
		}
	}
}
