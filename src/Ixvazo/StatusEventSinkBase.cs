/*
 * Gives IPayloadSender empty virtual handlers for its status, data and progress events, so a
 * subclass overrides only those it needs; each default ignores its arguments.
 */
namespace Ixvazo
{
	internal abstract class StatusEventSinkBase : IPayloadSender
	{
		public virtual void OnStatusText(int code, string Detail) 
		{
		}
		public virtual void OnStatusDetail(int code, string Detail) 
		{
		}
		public virtual void OnStatusCode(int iConnectionHandle) 
		{
		}
		public virtual void OnStatusMessage(int code, string Detail) 
		{
		}
		public virtual void OnStatusPair(string pszUrl, string pszData) 
		{
		}
		public virtual void OnStatusBytes(string pszUrl, byte[] pszData) 
		{
		}
		public virtual void OnStatusDetails(string sdpURLNodeId, string owner, string path, string name, string sdpCookie, bool Locked) 
		{
		}
		/// <summary>
		/// Arrays such as cookie and IsExceptionOccured arrive by reference, so an override can
		/// write into elements the caller keeps.
		/// </summary>
		public virtual void OnStatusPayload(byte[] cookie, string diskFilename, string owner, string passwd, bool[] IsExceptionOccured) 
		{
		}
		public virtual void OnStatusCleared(string NodeURL) 
		{
		}
		public virtual void OnStatusProgress(int iLogLevel) 
		{
		}
		public virtual void OnStatusBlock(int NotifyTypeId, long Offset, int StreamLen, byte[] StreamBytes) 
		{
		}

		protected StatusEventSinkBase ()
		{
		}
	}
}
