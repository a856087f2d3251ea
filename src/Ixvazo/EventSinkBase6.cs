/*
 * Supplies empty virtual implementations of every ISessionEvents callback, so a listener for
 * DocumentParser can derive from it and override only the events it handles. Any callback left
 * alone ignores the call. The protected constructor means only subclasses can be created.
 */
namespace Ixvazo
{
	internal abstract class EventSinkBase6 : ISessionEvents
	{
		public virtual void OnInterchangeStart(string sLabel, string sScriptPath, int iCol, string sMessage)
		{
		}

		public virtual void OnGroupStart(string sLabel, string sDataPath, string sMessage)
		{
		}

		public virtual void OnEnd()
		{
		}

		public virtual void OnTransactionStart(string sLabel, string sScriptPath, int iCol, string sMessage)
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
		/// Receives the eight values that DocumentParser.WriteAccountRecord passes, in the same
		/// order.
		/// </summary>
		public virtual void OnDetail(int eMessageType, string sMessage, int bIsValid, string sScriptFile, string sScriptPath, string sDataFile, string sDataPath, int iContext)
		{
		}

		protected EventSinkBase6()
		{
		}
	}
}
