using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;

namespace Security.Tests
{
	/// <summary>
	/// The loopback peers started by .ci/servers/15-cloud.sh, and a listener that accepts only
	/// the certificate that script made for them.
	/// </summary>
	internal class CloudPeer : IRequestHandler, IRecordReader, IColumnWriter, IHeaderSender, ISchemaSender, IFileReader
	{
		public const string AzureAccount = "devstoreaccount1";
		public const string AzureKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
		public const string S3Url = "http://127.0.0.1:10600";
		public const string S3Key = "S3RVER";

		public static string Name(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		public void HandleBlock(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			X509Certificate2 expected = X509Certificate2.CreateFromPem(File.ReadAllText("/tmp/security-ci/cloud/cert.pem"));
			accept[0] = expected.Equals(X509Certificate2.CreateFromPem(Encoding.ASCII.GetString(certificate)));
		}

		public void ReadBlock(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			HandleBlock(certificate, subject, issuer, status, accept);
		}

		public void OnDataBlockReceived(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			HandleBlock(certificate, subject, issuer, status, accept);
		}

		public void OnDataReceived(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			HandleBlock(certificate, subject, issuer, status, accept);
		}

		public void ReadFileBlock(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			HandleBlock(certificate, subject, issuer, status, accept);
		}

		public void HandleRequest(string p0, string p1, int p2, string p3, long p4, string p5, string p6, string p7, string p8, bool p9, bool p10, int p11) { }
		public void HandleRange(string p0, int p1, int p2) { }
		public void HandleOption(string p0, string p1, string p2, bool p3, int p4) { }
		public void HandleCode(int p0) { }
		public void HandleMessage(int p0, string p1) { }
		public void HandleFlags(int p0, int p1, bool[] p2) { }
		public void HandlePair(string p0, string p1) { }
		public void HandleField(int p0, string p1, string p2) { }
		public void HandleRecord(string p0, string p1, string p2, string p3, string p4) { }
		public void HandleName(string p0) { }
		public void HandleSpan(int p0, long p1, long p2, int p3) { }
		public void HandleKey(string p0) { }
		public void HandleStatus(int p0) { }
		public void HandleBuffer(int p0, long p1, int p2, byte[] p3) { }
		public void ReadRecord(string p0, bool p1, long p2, string p3) { }
		public void ReadCode(int p0) { }
		public void ReadText(int p0, string p1) { }
		public void ReadPair(int p0, string p1, string p2) { }
		public void ReadRange(int p0, long p1, long p2, int p3) { }
		public void ReadName(string p0) { }
		public void ReadFlag(int p0) { }
		public void ReadBuffer(int p0, long p1, int p2, byte[] p3) { }
		public void HandltorleLixionInfo(string p0, string p1, string p2, int p3, string p4, string p5) { }
		public void OnStatusChanged(int p0) { }
		public void OnItemRenamed(int p0, string p1) { }
		public void OnFlagsUpdated(int p0, int p1, bool[] p2) { }
		public void OnKeyValueReceived(string p0, string p1) { }
		public void OnMessageReceived(int p0, string p1, string p2) { }
		public void OnRangeReported(int p0, long p1, long p2, int p3) { }
		public void OnTransferCompleted(string p0, string p1, string p2, string p3, int p4, string p5, string p6, long p7, string p8, bool p9) { }
		public void OnErrorReported(string p0) { }
		public void OnCodeReceived(int p0) { }
		public void OnBufferReceived(int p0, long p1, int p2, byte[] p3) { }
		public void OnConnectionOpened(string p0, string p1, bool p2, string p3, int p4) { }
		public void OnErrorReported(int p0, string p1) { }
		public void OnValueChanged(string p0, string p1) { }
		public void OnEntryAdded(int p0, string p1, string p2) { }
		public void OnRequestCompleted(string p0, int p1, int p2, string p3, string p4, bool p5) { }
		public void OnProgressUpdated(int p0, long p1, long p2, int p3) { }
		public void OnRecordSaved(string p0, string p1, string p2, string p3, int p4, string p5, string p6, string p7, long p8, bool p9) { }
		public void OnItemLoaded(string p0, string p1, string p2, bool p3, int p4, int p5) { }
		public void OnMessageReceived(string p0) { }
		public void OnStateChanged(int p0) { }
		public void OnBlockWritten(int p0, long p1, int p2, byte[] p3) { }
		public void OnStart(int p0) { }
		public void OnWarning(int p0, string p1) { }
		public void OnPacketReceived(int p0, int p1, bool[] p2) { }
		public void OnNameResolved(string p0, string p1) { }
		public void OnFailure(int p0, string p1, string p2) { }
		public void OnProgress(int p0, long p1, long p2, int p3) { }
		public void OnResponse(string p0, string p1, string p2, int p3, string p4, long p5, int p6, string p7, string p8, bool p9) { }
		public void OnRecordParsed(string p0, string p1, string p2, string p3, int p4, int p5, string p6) { }
		public void OnNotice(string p0) { }
		public void OnComplete(int p0) { }
		public void OnBytesReceived(int p0, long p1, int p2, byte[] p3) { }
		public void BeginRead(int p0) { }
		public void ReadFileLine(int p0, string p1) { }
		public void ReadFileFlags(int p0, int p1, bool[] p2) { }
		public void ReadFileEntry(string p0, string p1) { }
		public void ReadFileField(int p0, string p1, string p2) { }
		public void ReadFileRecord(string p0, string p1, int p2, string p3, string p4, string p5) { }
		public void ReadFileRange(int p0, long p1, long p2, int p3) { }
		public void ReadFileHeader(string p0, string p1, string p2, int p3, string p4, string p5, long p6, string p7, string p8, string p9, bool p10, string p11) { }
		public void ReadFileName(string p0) { }
		public void EndRead(int p0) { }
		public void ReadFileBuffer(int p0, long p1, int p2, byte[] p3) { }
	}
}
