/*
 * Wraps an SmimeMessage and forwards most setters and getters to it, then runs its envelope, sign
 * and encrypt operations over this message. Each operation feeds the message either from memory
 * or, when useTempFile is set, from a temp file that MergeIntoTempFile builds. The result replaces
 * the message bytes or the temp file, and the operation's result headers are kept so
 * GetExtraHeaders can append them. ApplyConfigProperty decides which settings go to the
 * SmimeMessage, which go to the base class and which stay here.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal sealed class SignedDataBuilder : HtmlMessage
	{
		public SignedDataBuilder(object owner, object context) : base(owner, context)
		{
			signer = new SmimeMessage(owner, context);
		}

		protected internal override bool ShouldUseTempFile()
		{
			return useTempFile;
		}
		
		public void SetCertificate(CertificateManager2 certificate)
		{
			signer.SetSigningIdentity(certificate);
		}
		
		public CertificateManager2 GetSynchronizeEvents()
		{
			return signer.GetSigningIdentity();
		}
		
		public void SetContent(byte[] certificate)
		{
			signer.AddEncryptionCertificate(certificate);
		}

		public void SetPlatformSecurityApi(bool value)
		{
			signer.SetIncludeOriginator(value);
		}
		
		public bool IsWindowsPlatform()
		{
			return signer.GetIncludeOriginator();
		}
		
		public void SetThreadCulture(string value)
		{
			signer.ParseLong(value);
		}
		
		public string GetState()
		{
			return signer.GetEncryptionAlgorithm();
		}
		
		public void ApplyConfig(string value)
		{
			signer.SetDigestAlgorithmName(value);
		}
		
		public string GetSyncLock()
		{
			return signer.GetDigestAlgorithmName();
		}
		
		public void SetRequirePss(bool value)
		{
			signer.SetUseCertChain(value);
		}

		public bool CleanSession()
		{
			return signer.GetUseCertChain();
		}
		
		public void QueueMessage(string value)
		{
			signer.SetMimeHeaderText(value);
		}
		
		public string IsPlatformSecurityEnabled()
		{
			return signer.GetMimeHeaderText();
		}
		
		/// <summary>
		/// Once an operation has produced result headers, they are appended to the raw extra
		/// headers. Before that, the base result is returned unchanged.
		/// </summary>
		public override string GetExtraHeaders()
		{
			if (resultHeaders.Length <= 0) {
				return base.GetExtraHeaders();
			}
			return GetExtraHeadersRaw() + resultHeaders;
		}

		/// <summary>
		/// Writes the in-memory message bytes followed by the current temp file's contents into a
		/// new temp file. The message bytes are emptied first. On success the new file replaces
		/// TempFile; on failure the bytes are put back and the new file is deleted.
		/// </summary>
		private FilePath MergeIntoTempFile()
		{
			FilePath tempFile = null;
			byte[] message = GetMessageBytes();
			bool merged = false;
			SetMessageBytes(Ixvazo.SecurityProvider.EmptyBytes);
			ByteStream2 input = null;
			ByteStream2 output = null;
			try {
				// An IOException here or while copying is reported as code 304. One raised while
				// opening the two streams is reported as 306.
				tempFile = FilePath.CreateTemp("ipw", "tmp");
				try {
					input = new FileInputStream(this.TempFile);
					output = new FileOutputStream(tempFile);
				} catch (IOException createError) {
					throw new PgpException(306, "Error creating temporary file (" + PgpException.Describe((Exception)createError, true) + ").");
				}
				output.Write(message);
				byte[] chunk = new byte[FlagWide];
				int read = 0;
				while ((read = input.Read(chunk)) > 0) {
					output.Write(chunk, 0, read);
				}
				merged = true;
			} catch (IOException writeError) {
				throw new PgpException(304, "Error writing to temporary file (" + PgpException.Describe((Exception)writeError, true) + ").");
			} finally {
				try {
					if (input != null) {
						input.Dispose();
					}
					if (output != null) {
						output.Dispose();
					}
				} catch (IOException) {}
				// The old temp file is replaced only after a complete copy; otherwise the message
				// bytes are restored and the new file is removed.
				if (merged) {
					if (this.TempFile.Exists()) {
						this.TempFile.Delete();
					}
					this.TempFile = tempFile;
				} else {
					SetMessageBytes(message);
					if (tempFile != null && tempFile.Exists()) {
						tempFile.Delete();
					}
				}
			}
			return this.TempFile;
		}

		// After a complete run the output file replaces the old temp file and becomes the message
		// body through SetLocalPath; after a failed one the partial output is removed.
		private void ReplaceTempFile(bool done, FilePath tempFile)
		{
			if (done) {
				if (this.TempFile.Exists()) {
					this.TempFile.Delete();
				}
				this.TempFile = tempFile;
				this.SetLocalPath(this.TempFile.GetPath());
			} else if (tempFile != null && tempFile.Exists()) {
				tempFile.Delete();
			}
		}

		/// <summary>
		/// Envelopes the message through signer. In temp-file mode the merged file is the input and
		/// a fresh temp file is the output. Both streams are closed before ReplaceTempFile, so
		/// neither file is open when it is replaced or deleted, and a close error is ignored.
		/// resultHeaders changes only when the operation returns normally.
		/// </summary>
		public void GetDataStream()
		{
			base.IsPlatformSecurityEnabled();
			bool done = false;
			if (this.useTempFile) {
				FilePath tempFile = null;
				ByteStream2 input = null;
				ByteStream2 output = null;
				try {
					tempFile = FilePath.CreateTemp("ipw", "tmp");
					try {
						input = new FileInputStream(this.MergeIntoTempFile());
						output = new FileOutputStream(tempFile);
					} catch (IOException createError) {
						throw new PgpException(306, "Error creating temporary file (" + PgpException.Describe((Exception)createError, true) + ").");
					}
					this.signer.SetInputStream(input);
					this.signer.SetOutputStream(output);
					// The call goes to base.GetExtraHeaders rather than the override, so result
					// headers from an earlier operation are not fed back in as input headers.
					this.signer.SetInputHeaderText(base.GetExtraHeaders());
					this.signer.EnvelopeMessage();
					done = true;
				} finally {
					try {
						if (input != null) {
							input.Dispose();
						}
						if (output != null) {
							output.Dispose();
						}
					} catch (IOException) {}
					ReplaceTempFile(done, tempFile);
				}
			} else {
				// In memory, the whole message is passed as bytes and the output bytes replace it.
				this.signer.SetInputBytes(GetMessageBytes());
				this.signer.SetInputHeaderText(base.GetExtraHeaders());
				this.signer.EnvelopeMessage();
				this.SetMessageBytes(this.signer.GetOutputBytes());
			}
			this.resultHeaders = this.signer.GetResultHeadersFormatted();
		}
		
		/// <summary>
		/// Same flow as GetDataStream, but signs through SignMessage.
		/// </summary>
		public void IsReady()
		{
			base.IsPlatformSecurityEnabled();
			bool done = false;
			if (this.useTempFile) {
				FilePath tempFile = null;
				ByteStream2 input = null;
				ByteStream2 output = null;
				try {
					tempFile = FilePath.CreateTemp("ipw", "tmp");
					try {
						input = new FileInputStream(this.MergeIntoTempFile());
						output = new FileOutputStream(tempFile);
					} catch (IOException createError) {
						throw new PgpException(306, "Error creating temporary file (" + PgpException.Describe((Exception)createError, true) + ").");
					}
					this.signer.SetInputStream(input);
					this.signer.SetOutputStream(output);
					this.signer.SetInputHeaderText(base.GetExtraHeaders());
					this.signer.SignMessage();
					done = true;
				} finally {
					try {
						if (input != null) {
							input.Dispose();
						}
						if (output != null) {
							output.Dispose();
						}
					} catch (IOException) {}
					ReplaceTempFile(done, tempFile);
				}
			} else {
				this.signer.SetInputBytes(GetMessageBytes());
				this.signer.SetInputHeaderText(base.GetExtraHeaders());
				this.signer.SignMessage();
				this.SetMessageBytes(this.signer.GetOutputBytes());
			}
			this.resultHeaders = this.signer.GetResultHeadersFormatted();
		}
		
		/// <summary>
		/// Same flow as GetDataStream, but calls EncryptMessage.
		/// </summary>
		public void GetConfiguration()
		{
			base.IsPlatformSecurityEnabled();
			bool done = false;
			if (this.useTempFile) {
				FilePath tempFile = null;
				ByteStream2 input = null;
				ByteStream2 output = null;
				try {
					tempFile = FilePath.CreateTemp("ipw", "tmp");
					try {
						input = new FileInputStream(this.MergeIntoTempFile());
						output = new FileOutputStream(tempFile);
					} catch (IOException createError) {
						throw new PgpException(306, "Error creating temporary file (" + PgpException.Describe((Exception)createError, true) + ").");
					}
					this.signer.SetInputStream(input);
					this.signer.SetOutputStream(output);
					this.signer.SetInputHeaderText(base.GetExtraHeaders());
					this.signer.EncryptMessage();
					done = true;
				} finally {
					try {
						if (input != null) {
							input.Dispose();
						}
						if (output != null) {
							output.Dispose();
						}
					} catch (IOException) {}
					ReplaceTempFile(done, tempFile);
				}
			} else {
				this.signer.SetInputBytes(GetMessageBytes());
				this.signer.SetInputHeaderText(base.GetExtraHeaders());
				this.signer.EncryptMessage();
				this.SetMessageBytes(this.signer.GetOutputBytes());
			}
			this.resultHeaders = this.signer.GetResultHeadersFormatted();
		}
		
		/// <summary>
		/// A UseCryptoAPI or UseInternalSecurityAPI property with a value goes to both signer and
		/// the base class, and the base result is returned. Without a value, signer alone answers
		/// it. The other listed names go only to signer, UseTempFile is handled here, and anything
		/// else goes to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (!property.IsValueless()) {
				if (property.IsNamed("UseCryptoAPI") || property.IsNamed("UseInternalSecurityAPI")) {
					this.signer.ReadSetting(property);
					return base.ApplyConfigProperty(property);
				}
			}
			if (property.IsNamed("UseCryptoAPI") || property.IsNamed("UseInternalSecurityAPI") || property.IsNamed("UsePSS") || property.IsNamed("UseOAEP") || property.IsNamed("RequirePSS") || property.IsNamed("RequireOAEP") || property.IsNamed("SMIMECapabilities") || property.IsNamed("OAEPRSAHashAlgorithm") || property.IsNamed("OAEPMGF1HashAlgorithm") || property.IsNamed("OAEPParams")) {
				return this.signer.ReadSetting(property);
			} else if (property.IsNamed("UseTempFile")) {
				if (!property.IsValueless()) {
					this.useTempFile = property.GetBooleanValue();
					return "";
				}
				// Without a value this is a query, answered with "True" or "False".
				return Convert.ToString(this.useTempFile) + "";
			} else {
				return base.ApplyConfigProperty(property);
			}
		}
		
		/// <summary>
		/// Defaults to false, which selects the in-memory path in each operation.
		/// </summary>
		private bool useTempFile;

		/// <summary>
		/// Empty until an operation finishes; GetExtraHeaders tests its length.
		/// </summary>
		private string resultHeaders = "";

		internal SmimeMessage signer;
	}

}
