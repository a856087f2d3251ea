namespace Ixvazo {
internal sealed class ErrorDetail : AtomBase {
	/* The severity */
	private int severity;
	/* The error code */
	private string errorCode = "";
	/* The long description of the error */
	private string description = "";
	/* The short description of the error */
	private string shortDescription = "";
	/* The location of the error */
	private string location = "";
	/* The error category */
	private string category = "Communication";
	/* The protocol */
	private string protocol = "ebms";
	/* The reference of the error */
	private string reference = "";
	/* Whether this error is captured in the response */
	private bool enabled = true;

	/*
	 * Default constructor.
	 */
	public ErrorDetail() {
	}

	/*
	 * Constructor.
	 */
	public ErrorDetail(string newError,int newSeverity) : this(newError,newSeverity,"",""){
	}

	/*
	 * Constructor.
	 */
	public ErrorDetail(string newError,int newSeverity,string newLocation,string newShortDescription){
		errorCode = newError;
		severity = newSeverity;
		location = newLocation;
		shortDescription = newShortDescription;
	}

	/*
	 * Returns the error category.
	 * @return The error category.
	 */
	public string GetCategory() {
		return category;
	}

	/*
	 * Sets the error category.
	 */
	public void SetCategory(string newErrorCategory) {
		category = newErrorCategory;
	}

	/*
	 * Returns the error code.
	 */
	public string GetErrorCode() {
		return errorCode;
	}

	/*
	 * Sets the error code.
	 */
	public void SetErrorCode(string newError) {
		errorCode = newError;
	}

	/*
	 * Returns the long description of the error.
	 */
	public string GetDescription() {
		return description;
	}

	/*
	 * Sets the long description of the error.
	 */
	public void SetDescription(string newErrorText) {
		description = newErrorText;
	}

	/*
	 * Returns the location of the error.
	 */
	public string GetLocation() {
		return location;
	}

	/*
	 * Sets the location of the error.
	 */
	public void SetLocation(string newLocation) {
		location = newLocation;
	}

	/*
	 * Returns the protocol.
	 */
	public string GetProtocol() {
		return protocol;
	}

	/*
	 * Sets the protocol.
	 */
	public void SetProtocol(string newProtocol) {
		protocol = newProtocol;
	}

	/*
	 * Returns the reference of this error.
	 */
	public string GetReference() {
		return reference;
	}

	/*
	 * Sets the reference of this error.
	 */
	public void SetReference(string newReference) {
		reference = newReference;
	}

	/*
	 * Returns the severity of the error.
	 */
	public int GetSeverity() {
		return severity;
	}

	/*
	 * Sets the severity of the error.
	 */
	public void SetSeverity(int newSeverity) {
		severity = newSeverity;
	}

	/*
	 * Returns the short description of the error.
	 */
	public string GetShortDescription() {
		return shortDescription;
	}

	/*
	 * Sets the short description of the error.
	 */
	public void SetShortDescription(string newShortDescription) {
		shortDescription = newShortDescription;
	}

	/*
	 * Returns whether this error should be recorded in the response.
	 * @return true if recorded, false if not.
	 */
	public bool IsEnabled() {
		return enabled;
	}

	/*
	 * Sets whether this error should be recorded in the response.
	 * @param pValue true if should be recorded, false if not.
	 */
	public void SetEnabled(bool pValue) {
		enabled = pValue;
	}

	public override string ToString() {
		return "errorCode: "+this.GetErrorCode()+", severity: "+EbmsComponent.FormatSeverity(this.GetSeverity())
				+ (StringHelper.IsEmpty(this.GetShortDescription()) ? "":", ShortDescription: "+this.GetShortDescription())
				+ (StringHelper.IsEmpty(this.GetDescription()) ? "":", Description: "+this.GetDescription());
	}
}

}
