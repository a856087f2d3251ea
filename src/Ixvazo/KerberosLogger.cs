namespace Ixvazo
{
	internal sealed class KerberosLogger : LoggerBase
	{
		private HttpRequestClient client;
		public KerberosLogger(object t, object aa, HttpRequestClient ab) : base(t, aa)
		{
			client = ab;
		}
		public override void OnLogEntry(int t, string aa, string ab)
		{
			if (client != null)
			{
				client.ForwardTriple(t, "[Kerberos] " + aa, "Kerberos");
			}
		}
		public override void OnTraceData(int t, string aa)
		{
			if (client != null)
			{
				client.ForwardTriple(3, "[Kerberos] Direction: " + t + ", Description: " + aa, "Kerberos");
			}
		}
		public void DetachLogger()
		{
			client = null;
		}
	}
}
