/*
 * Empty virtual implementations of every IRouteSender callback, serving listeners of EdiWriter2. A
 * subclass overrides only the events it handles, and the rest do nothing. The protected
 * constructor means only subclasses are instantiated.
 */
namespace Ixvazo
{
	internal abstract class WriterEventSinkBase : IRouteSender
	{
		public virtual void OnDocumentStart(string sScriptPath, string sDataPath, int iErrorCol, string sProcessErrorText)
		{
		}

		public virtual void OnGroupStart(string sScriptPath, string sDataInput, string sProcessErrorText)
		{
		}

		public virtual void OnEnd()
		{
		}

		public virtual void OnTransactionStart(string sScriptPath, string sDataOutput, int iErrorCol, string sMapError)
		{
		}

		public virtual void OnSegmentStart(int iID, string sData)
		{
		}

		public virtual void OnElement(string sData1, string sData2)
		{
		}

		public virtual void OnSegmentEnd(string sMessage, string sSeverity, string sScriptPath, string sCol)
		{
		}

		public virtual void OnGroupEnd(string sMessage, string sSeverity, string sDataPath)
		{
		}

		public virtual void OnTransactionEnd(string sMessage, string sSeverity, string sScriptPath)
		{
		}

		public virtual void OnError(string sMessageText)
		{
		}

		public virtual void OnWarning(string sMessage, string sSeverity, string sScriptPath, string sCol)
		{
		}

		/// <summary>
		/// Receives the eight arguments of EdiWriter2.WriteSessionRecord in the same order.
		/// </summary>
		public virtual void OnDetail(int eMessageType, string sMessage, int bIsValid, string sScriptFile, string sScriptPath, string sDataFile, string sDataPath, int iContext)
		{
		}

		protected WriterEventSinkBase()
		{
		}
	}
}
