/*
 * Adds to IBaseWriter2 a coded status callback and a certificate-event callback that carries an
 * accepted flag.
 */
namespace Ixvazo;

internal interface IAckHandler : IBaseWriter2
{
	void OnStatusChanged(int code, string text);

	void OnCertificateEvent(string subject, string issuer, string serial, string text, bool accepted);
}
