namespace Ixvazo;

/// <summary>
/// Declares void callbacks for operations on keyed records, entries, certificates, key pairs,
/// signatures, imports, exports and bundles. Every method's first parameter is a string id. Many of
/// them report a success flag plus arrays of codes and values, so the flag is the only outcome that
/// is not in those arrays. No array length is tied to another by the signatures.
/// </summary>
internal interface IFieldSender
{
	void OnEntryListed(string id, string name, string type, string[] values);

	void OnEntryDeleted(string id);

	void OnFlagsChanged(string id, int index, bool[] flags);

	/// <summary>
	/// codes and values come after success. Their pairing by index is not enforced, so check both
	/// lengths.
	/// </summary>
	void OnSubjectCreated(string id, string subject, string issuer, bool success, int[] codes, string[] values);

	void OnKeyPairGenerated(string id, string algorithm, bool success, int[] codes, string[] values);

	/// <summary>
	/// This passes names, values, codes and labels in that order, while OnSignatureCompleted passes
	/// names, codes and values. Bind the arrays by parameter name, not by position.
	/// </summary>
	void OnCertificateImported(string id, string subject, string issuer, bool success, string[] names, string[] values, int[] codes, string[] labels);

	void OnRecordUpdated(string id, string name, bool success, int[] codes, string[] values);

	void OnLabelCleared(string id);

	/// <summary>
	/// current and total are separate ints, and nothing here stops current from going past total.
	/// </summary>
	void OnCounterAdvanced(string id, string name, int current, int total, string text);

	void OnValueSet(string id, int index, string value);

	void OnRecordRemoved(string id, string name, bool success, int[] codes, string[] values);

	void OnSignatureCompleted(string id, string algorithm, long size, bool success, string[] names, int[] codes, string[] values);

	void OnDataExported(string id, string format, bool success, string[] names, int[] codes, string[] values);

	void OnDataImported(string id, string format, bool success, string[] names, int[] codes, string[] values);

	void OnItemAdded(string id, string name, string value, bool success, int[] codes, string[] values);

	/// <summary>
	/// The three bools come in a row as success, overwritten and encrypted, so swapped arguments
	/// still compile.
	/// </summary>
	void OnBundleSaved(string id, string path, long size, bool success, bool overwritten, bool encrypted, string[] names, int[] codes, string[] values);

	void OnAttributeSet(string id, int index, string name, string value);

	void OnAttributeRemoved(string id, int index, string name);

	void OnBlobWritten(string id, byte[] data, string name, string type, string text, bool[] flags);

	/// <summary>
	/// Unlike most callbacks here, this carries no success flag, only the codes, names, values and
	/// labels arrays.
	/// </summary>
	void OnChainResolved(string id, string subject, string issuer, int[] codes, string[] names, string[] values, string[] labels);

	void OnPairCleared(string id, string name);

	void OnTagAssigned(string id, string tag, int index);

	/// <summary>
	/// mode is an int and size a long, and size is passed apart from data, so it need not match
	/// data.Length.
	/// </summary>
	void OnSealedPayload(string id, string algorithm, int mode, long size, byte[] data);

	/// <summary>
	/// format is an int while algorithm is a string, and the flags array is separate from the names
	/// and values arrays.
	/// </summary>
	void OnKeyFileWritten(string id, string path, int format, string algorithm, string password, string[] names, string[] values, bool[] flags);
}
