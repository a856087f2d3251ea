/*
 * Forwards Kerberos log and trace output to an HttpRequestClient as '[Kerberos]'-prefixed messages
 * in the 'Kerberos' category, with trace data sent at level 3. After DetachLogger clears the
 * client, both callbacks do nothing.
 */
namespace Ixvazo
{
	internal sealed class KerberosLogger : LoggerBase
	{
		private HttpRequestClient client;
		public KerberosLogger(object eventListener, object owner, HttpRequestClient httpClient) : base(eventListener, owner)
		{
			client = httpClient;
		}
		public override void OnLogEntry(int level, string message, string logType)
		{
			if (client != null)
			{
				client.ForwardTriple(level, "[Kerberos] " + message, "Kerberos");
			}
		}
		public override void OnTraceData(int direction, string description)
		{
			if (client != null)
			{
				client.ForwardTriple(3, "[Kerberos] Direction: " + direction + ", Description: " + description, "Kerberos");
			}
		}
		public void DetachLogger()
		{
			client = null;
		}
	}
}
