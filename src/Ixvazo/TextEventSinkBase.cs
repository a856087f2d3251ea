/*
 * Empty virtual implementations of every IMetricSender callback, so a subclass overrides only
 * those it needs and the rest ignore their calls. The protected constructor restricts creation to
 * subclasses.
 */
namespace Ixvazo
{
	internal abstract class TextEventSinkBase : IMetricSender
	{
		public virtual void OnText(string sMessageText)
		{
		}

		public virtual void OnComment(string sMessageText)
		{
		}

		public virtual void OnAttribute(string sMessage, string sSeverity, string sScriptPath, bool bInWorkFile2)
		{
		}

		public virtual void OnCdata(string sMessageText)
		{
		}

		public virtual void OnProcessing(int iID, string sData)
		{
		}

		/// <summary>
		/// Unlike OnPair and OnLabel, this callback receives its second argument as a string array.
		/// </summary>
		public virtual void OnArray(string sData1, string[] sData2)
		{
		}

		public virtual void OnNotation(string sMessageText)
		{
		}

		public virtual void OnEntity(string sMessageText)
		{
		}

		public virtual void OnDeclaration(string sMessageText)
		{
		}

		public virtual void OnPair(string sData1, string sData2)
		{
		}

		public virtual void OnNamedAttribute(string sMessage, string sSeverity, string sScriptPath, bool bInWorkFile2)
		{
		}

		public virtual void OnLabel(string sData1, string sData2)
		{
		}

		public virtual void OnTail(string sMessageText)
		{
		}

		protected TextEventSinkBase()
		{
		}
	}
}
