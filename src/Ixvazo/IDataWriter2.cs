namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with reports for status, entries, data blocks with a final flag, codes,
/// warnings, pairs, an end marker, named flags, response records with a redirected flag, and
/// code/name/value triples.
/// </summary>
internal interface IDataWriter2 : IBaseWriter2
{
	void ReportStatus(int code, string text);

	void ReportEntry(string name, int index, string text);

	/// <summary>
	/// final marks whether more data follows for the same code, so one block can be split over
	/// several calls.
	/// </summary>
	void ReportData(int code, byte[] data, bool final);

	void ReportCode(int code, string text);

	void ReportWarning(int code, string text);

	void ReportPair(string name, string value);

	void ReportEnd();

	void ReportFlags(string name, bool[] flags);

	void ReportRecord(string url, string status, string type, string location, string text, bool redirected);

	void ReportTriple(int code, string name, string value);
}
