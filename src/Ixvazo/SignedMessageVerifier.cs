/*
 * Verifies a PKCS#7 signed message that arrives in chunks, either as a MIME multipart body split
 * on a boundary or as a raw, PEM or Base64 encoded signature structure. The constructor reads
 * micalg and boundary from the headers and starts only the running hashes it needs. ProcessChunk
 * and Write, the sink method this object gives its ContentInfo decoder, feed content into those
 * hashes and on to the content writer. Finish flushes buffered data, decodes any detached
 * signature, finalizes the hashes and passes them to VerifySignature, which picks a signer, finds
 * its certificate, checks the message-digest attribute and the signature itself, and fills the
 * fields the getters read. VerifyDetached runs the same checks on a complete content array and an
 * encoded signature, without the streaming state.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Parses and verifies the signature of a PKCS#7 / S/MIME signed message.
	/// </summary>
	internal sealed class SignedMessageVerifier : IBufferSink
	{
		/// <summary>
		/// Receives every piece of signed content, with a flag marking the last piece of a
		/// multipart part or of buffered encapsulated content.
		/// </summary>
		private IBlockWriter2 contentWriter;
		/// <summary>
		/// Incremental decoder for the signature structure; it is given this object as its sink, so
		/// encapsulated content comes back through Write.
		/// </summary>
		private ContentInfo signature;
		/// <summary>
		/// Set only by Finish, from the certificate that verified the signature.
		/// </summary>
		private CertificateManager2 signerCertificate;
		/// <summary>
		/// Caller-supplied certificates searched before the embedded ones; VerifySignerInfo calls
		/// GetCount on it without a null check, so it must not be null.
		/// </summary>
		private ObjectList signerCerts;
		/// <summary>
		/// Certificates embedded in the signature, rebuilt by CollectCertificates on each
		/// VerifySignature call.
		/// </summary>
		private ObjectList certificates;
		/// <summary>
		/// Running hashes of the content; the constructor creates only the ones the micalg
		/// parameter needs, and any left null are skipped by UpdateDigests and give null from
		/// FinalizeDigest.
		/// </summary>
		private System.Security.Cryptography.HashAlgorithm md5Digest;
		private System.Security.Cryptography.HashAlgorithm sha1Digest;
		private System.Security.Cryptography.HashAlgorithm sha256Digest;
		private System.Security.Cryptography.HashAlgorithm sha384Digest;
		private System.Security.Cryptography.HashAlgorithm sha512Digest;
		private System.Security.Cryptography.HashAlgorithm sha224Digest;

		/// <summary>
		/// States of the multipart parser, in the order ProcessChunk moves through them; they are
		/// used only when a boundary was found in the headers.
		/// </summary>
		private const int StateBoundary = 0;
		private const int StateHeaders = 1;
		private const int StateContent = 2;
		private const int StateSignatureHeaders = 3;
		private const int StateSignature = 4;
		private const int StateDone = 5;

		/// <summary>
		/// Current multipart state; it only moves forward, and Finish does not check that StateDone
		/// was reached.
		/// </summary>
		private int state;

		/// <summary>
		/// Non-null once the input is known to be PEM or Base64 text; every later chunk is decoded
		/// through it.
		/// </summary>
		private Base64Decoder base64Decoder;
		/// <summary>
		/// Number of bytes held in contentBuffer that have not yet been hashed or written.
		/// </summary>
		private int bufferedLength;

		/// <summary>
		/// When set, multipart content has LF and CR CR LF endings turned into CRLF before it is
		/// hashed.
		/// </summary>
		private bool normalizeLineEndings;
		/// <summary>
		/// When set, VerifySignerInfo rejects any signer that does not use RSASSA-PSS.
		/// </summary>
		private bool requirePss;
		/// <summary>
		/// When set and a writer is present, VerifySignature reports the signers without checking
		/// any signature.
		/// </summary>
		private bool extractOnly;
		/// <summary>
		/// When set, the certificates that follow the signer in the signature are checked as its
		/// chain.
		/// </summary>
		private bool verifyChain;

		/// <summary>
		/// Receives signer identities and warning codes; it may be null, and every use checks for
		/// that.
		/// </summary>
		private IBlockWriter blockWriter;
		/// <summary>
		/// When set, Finish reads the signed content from this stream instead of flushing
		/// encapsulated content.
		/// </summary>
		private ByteStream2 detachedContent;
		private IStreamBuffer logger;

		/// <summary>
		/// Signature bytes that ContentInfo.DecodeFrom has not consumed yet; they are put in front
		/// of the next chunk.
		/// </summary>
		private byte[] pending = new byte[0];
		private byte[] digest = new byte[0];
		private byte[] detachedSignature = new byte[0];
		/// <summary>
		/// The MIME delimiter, "--" followed by the boundary parameter; an empty array selects the
		/// non-multipart path in ProcessChunk.
		/// </summary>
		private byte[] boundary = new byte[0];
		/// <summary>
		/// Holds multipart input until a boundary or a blank line can be found, even when it is
		/// split across chunks.
		/// </summary>
		private ByteBuffer2 mimeBuffer = new ByteBuffer2();
		private ObjectList chainCertificates = new ObjectList();
		/// <summary>
		/// True until the first non-PEM chunk has been checked for Base64 text, so the check runs
		/// at most once.
		/// </summary>
		private bool detectBase64 = true;
		private PemBlockReader pemReader = new PemBlockReader();
		/// <summary>
		/// 64 KiB staging area that Write fills before hashing and passing content on.
		/// </summary>
		private byte[] contentBuffer = new byte[65536];
		private string hashAlgorithmName = "";
		private string capabilities = "";
		private string signingTime = "";
		private string signatureAlgorithm = "";

		/// <summary>
		/// Delegates with allDigests false, so a micalg parameter in the headers limits which
		/// hashes are computed.
		/// </summary>
		internal SignedMessageVerifier(IBlockWriter blockWriter, IBlockWriter2 contentWriter, ObjectList signerCerts, string headers) : this(blockWriter, contentWriter, signerCerts, headers, false)
		{
		}

		/// <summary>
		/// Container for parsing a PKCS#7 signed message.
		/// </summary>
		internal SignedMessageVerifier(IBlockWriter blockWriter, IBlockWriter2 contentWriter, ObjectList signerCerts, string headers, bool allDigests)
		{
			// Takes the boundary and the hash choice from the headers, then creates the running
			// hashes that UpdateDigests will feed.
			this.blockWriter = blockWriter;
			this.contentWriter = contentWriter;
			this.signerCerts = signerCerts;

			// The decoder is created before any input, since ProcessChunk hands it the signature
			// bytes as they arrive.
			signature = new ContentInfo(this);

			try
			{
				// One-element arrays act as out parameters for ParseContentType.
				string[] micalg = new string[] {""};
				string[] boundaryName = new string[] {""};

				ParseContentType(headers, micalg, boundaryName);

				// A boundary turns on the multipart states; its absence means the whole input is
				// the signature structure.
				if (boundaryName[0] != null && boundaryName[0].Length > 0)
				{
					boundary = StringHelper.GetBytes("--" + boundaryName[0]);

					Log(logger, 1, "VERIFY", "Input message boundary: " + boundaryName[0]);
				}
				// Clearing micalg sends the choice to the final else branch, which creates every
				// hash.
				if (allDigests)
				{
					micalg[0] = ""; // Force computation of all hash algorithms.
				}

				// Each recognised micalg value, with or without a hyphen and in any case, creates
				// just one hash; VerifySignerInfo later uses only the digest named by the signer,
				// so a mismatch there gives a null digest.
				if (StringHelper.EqualsIgnoreCase(micalg[0], "sha1") || StringHelper.EqualsIgnoreCase(micalg[0], "sha-1"))
				{
					sha1Digest = CryptoUtilities.CreateHashAlgorithm("sha1");
				}
				else if (StringHelper.EqualsIgnoreCase(micalg[0], "md5"))
				{
					md5Digest = CryptoUtilities.CreateHashAlgorithm("md5");
				}
				else if (StringHelper.EqualsIgnoreCase(micalg[0], "sha-256") || StringHelper.EqualsIgnoreCase(micalg[0], "sha256"))
				{
					sha256Digest = CryptoUtilities.CreateHashAlgorithm("sha-256");
				}
				else if (StringHelper.EqualsIgnoreCase(micalg[0], "sha-384") || StringHelper.EqualsIgnoreCase(micalg[0], "sha384"))
				{
					sha384Digest = CryptoUtilities.CreateHashAlgorithm("sha-384");
				}
				else if (StringHelper.EqualsIgnoreCase(micalg[0], "sha-512") || StringHelper.EqualsIgnoreCase(micalg[0], "sha512"))
				{
					sha512Digest = CryptoUtilities.CreateHashAlgorithm("sha-512");
				}
				else if (StringHelper.EqualsIgnoreCase(micalg[0], "sha-224") || StringHelper.EqualsIgnoreCase(micalg[0], "sha224"))
				{
					sha224Digest = CryptoUtilities.CreateHashAlgorithm("sha-224");
				}
				else
				{
					// Empty or unknown micalg: all six hashes run; MD5 and SHA-224 may be
					// unavailable, so failure to create them is ignored and those digests stay
					// null.
					sha1Digest = CryptoUtilities.CreateHashAlgorithm("sha1");
					try
					{
						md5Digest = CryptoUtilities.CreateHashAlgorithm("md5");
					}
					catch (System.Exception)
					{
					}
					sha256Digest = CryptoUtilities.CreateHashAlgorithm("sha-256");
					sha384Digest = CryptoUtilities.CreateHashAlgorithm("sha-384");
					sha512Digest = CryptoUtilities.CreateHashAlgorithm("sha-512");
					try
					{
						sha224Digest = CryptoUtilities.CreateHashAlgorithm("sha-224");
					}
					catch (System.Exception)
					{
					}
				}
			}
			catch (CryptoException2 ex)
			{
				// Hash creation failures are reported as error code 220.
				throw new PgpException(ErrorCodes.ErrorCode220, ex.Message);
			}
		}

		/// <summary>
		/// Empty until Finish has verified a signature; then the digest of the content under the
		/// signer's hash algorithm.
		/// </summary>
		public byte[] GetDigest()
		{
			return digest;
		}

		public CertificateManager2 GetSignerCertificate()
		{
			return signerCertificate;
		}

		/// <summary>
		/// Replaces the certificate list used by FindMatchingCertificate; takes effect if set
		/// before Finish or VerifyDetached.
		/// </summary>
		public void SetSignerCerts(ObjectList certs)
		{
			signerCerts = certs;
		}

		public ObjectList GetCertificates()
		{
			return certificates;
		}

		/// <summary>
		/// Certificates that follow the signer certificate in the embedded list, filled by
		/// VerifySignerInfo and added to on each call.
		/// </summary>
		public ObjectList GetChainCertificates()
		{
			return chainCertificates;
		}

		/// <summary>
		/// Hash name written by VerifySignerInfo, such as "sha-256"; empty until Finish succeeds.
		/// </summary>
		public string GetHashAlgorithmName()
		{
			return hashAlgorithmName;
		}

		/// <summary>
		/// Signature padding name taken from the signer's signature algorithm identifier.
		/// </summary>
		public string GetSignatureAlgorithm()
		{
			return signatureAlgorithm;
		}

		/// <summary>
		/// Comma-separated capability names from the signed attributes, or empty when that
		/// attribute is absent.
		/// </summary>
		public string GetCapabilities()
		{
			return capabilities;
		}

		/// <summary>
		/// Normalized signing time from the signed attributes, or empty when absent or when it
		/// could not be normalized.
		/// </summary>
		public string GetSigningTime()
		{
			return signingTime;
		}

		public bool IsNormalizingLineEndings()
		{
			return normalizeLineEndings;
		}

		public void SetNormalizingLineEndings(bool value)
		{
			normalizeLineEndings = value;
		}

		public void SetRequirePss(bool value)
		{
			requirePss = value;
		}

		/// <summary>
		/// With detached content set, Finish skips flushing contentBuffer and streams this source
		/// into the hashes after any multipart signature has been decoded.
		/// </summary>
		public void SetDetachedContent(ByteStream2 stream)
		{
			detachedContent = stream;
		}

		public void SetLogger(IStreamBuffer log)
		{
			logger = log;
		}

		/// <summary>
		/// Takes effect only on the Finish path, because VerifyDetached passes a null writer.
		/// </summary>
		public void SetExtractOnly(bool value)
		{
			extractOnly = value;
		}

		public void SetVerifyChain(bool value)
		{
			verifyChain = value;
		}

		/// <summary>
		/// Feeds one chunk of input. In multipart mode it always returns 0 and keeps its own
		/// buffer; otherwise it returns how many of the held bytes the signature decoder took.
		/// </summary>
		public int ProcessChunk(byte[] data, int offset, int length)
		{
			int position;
			int end;
			byte[] block;
			try
			{
				// Multipart path: each state block below can fall through to the next in the same
				// call, so one chunk may move from the boundary all the way to the signature.
				if (boundary.Length != 0)
				{
					// After appending, offset is set to end so that the state blocks that follow
					// in this call do not add the chunk again.
					end = offset + length;

					if (state == StateBoundary)
					{
						mimeBuffer.Append(data, offset, end);
						offset = end;
						position = mimeBuffer.IndexOf(boundary);
						if (position < 0)
						{
							return 0;
						}
						// Drops everything up to and including the boundary and the two bytes of
						// line break after it; the preamble is neither hashed nor written.
						mimeBuffer.Remove(0, position + boundary.Length + 2);
						state = StateHeaders;
					}
					if (state == StateHeaders)
					{
						mimeBuffer.Append(data, offset, end);
						offset = end;
						// Looks for the blank line that ends the part headers.
						position = mimeBuffer.IndexOf(SecurityProvider.DoubleCrLfBytes);
						if (position < 0)
						{
							// With no blank line yet, it waits for more data while the buffer
							// still looks like headers; otherwise the part has no headers and
							// parsing moves straight to content.
							if (SmimeMessageFilter.IsValidHeaderBlock(mimeBuffer.ToByteArray(), false))
							{
								return 0;
							}
							state = StateContent;
							return 0;
						}
						// The headers are hashed and written only if they are well formed and no
						// boundary comes before the blank line; in that case they count as signed
						// content.
						if (SmimeMessageFilter.IsValidHeaderBlock(mimeBuffer.ToByteArray(), true) && ByteBuffer2.IndexOf(mimeBuffer.ToByteArray(), boundary) >= position)
						{
							block = mimeBuffer.Slice(0, position + SecurityProvider.DoubleCrLfBytes.Length);
							mimeBuffer.Remove(0, position + SecurityProvider.DoubleCrLfBytes.Length);
							UpdateDigests(block);
							contentWriter.ProcessVerifiedData(block, 0, block.Length, false);
						}
						state = StateContent;
					}
					if (state == StateContent)
					{
						mimeBuffer.Append(data, offset, end);
						offset = end;
						// While no boundary is found, the last boundary.Length + 2 bytes are held
						// back in case a delimiter and its leading line break are split across
						// chunks. For example, with "--abc" (5 bytes) and 100 bytes buffered, 93
						// bytes are hashed and written and 7 are kept.
						position = mimeBuffer.IndexOf(boundary);
						if (position < 0)
						{
							if (mimeBuffer.GetLength() <= boundary.Length + 2)
							{
								return 0;
							}
							block = mimeBuffer.Slice(0, mimeBuffer.GetLength() - (boundary.Length + 2));
							// Records the raw length before canonicalising, since only that many
							// bytes leave the buffer even when CRLF conversion makes the block
							// longer.
							int taken = block.Length;
							if (normalizeLineEndings)
							{
								block = CanonicalizeLineEndings(block);
							}
							UpdateDigests(block);
							mimeBuffer.Remove(0, taken);
							contentWriter.ProcessVerifiedData(block, 0, block.Length, false);
							return 0;
						}
						// The two bytes before the boundary are the line break that belongs to the
						// delimiter, so they are excluded from the signed content; the part is
						// passed on with the last-piece flag set.
						if (position > 1)
						{
							block = mimeBuffer.Slice(0, position - 2);
							if (normalizeLineEndings)
							{
								block = CanonicalizeLineEndings(block);
							}
							UpdateDigests(block);
							mimeBuffer.Remove(0, position + boundary.Length + 2);
							contentWriter.ProcessVerifiedData(block, 0, block.Length, true);
						}
						state = StateSignatureHeaders;
					}
					if (state == StateSignatureHeaders)
					{
						mimeBuffer.Append(data, offset, end);
						offset = end;
						// Skips the headers of the signature part up to and including the blank
						// line (4 bytes).
						position = mimeBuffer.IndexOf(SecurityProvider.DoubleCrLfBytes);
						if (position < 0)
						{
							return 0;
						}
						mimeBuffer.Remove(0, position + 4);
						state = StateSignature;
					}
					if (state == StateSignature)
					{
						mimeBuffer.Append(data, offset, end);
						offset = end;
						// Everything before the closing boundary is the encoded signature; Finish
						// decodes it.
						position = mimeBuffer.IndexOf(boundary);
						if (position >= 0)
						{
							detachedSignature = mimeBuffer.Slice(0, position);
							state = StateDone;
						}
					}
					return 0;
				}

				// Non-multipart path: the PEM reader strips armour and gives back the bytes to
				// use; a zero length means nothing can be passed on yet.
				if (pemReader.Feed(data, offset, length))
				{
					data = pemReader.GetOutputBuffer();
					offset = pemReader.GetOutputOffset();

					length = pemReader.GetOutputLength();
					if (length == 0)
					{
						return 0;
					}
					if (pemReader.IsInBody())
					{
						Log(logger, 1, "INFO", "Input message PEM encoded");
					}

					// PEM bodies are always Base64, so the one-time Base64 detection is turned off
					// and a decoder is started.
					if (base64Decoder == null && pemReader.IsInBody())
					{
						detectBase64 = false;
						base64Decoder = new Base64Decoder();
					}
				}
				// Only the first chunk that reaches here is checked; if it looks like text, all
				// later input is Base64 decoded.
				if (detectBase64)
				{
					if (SmimeMessageFilter.LooksLikeText(data, offset, length))
					{
						Log(logger, 1, "INFO", "Input message Base64 encoded");
						base64Decoder = new Base64Decoder();
					}
					detectBase64 = false;
				}

				if (base64Decoder != null)
				{
					data = base64Decoder.Decode(data, offset, length);
					offset = 0;
					length = data.Length;
				}

				// Unconsumed bytes from earlier calls go in front, so the decoder always sees the
				// structure from where it stopped. For example, 10 pending bytes and 100 new ones
				// with 90 consumed leave 20 pending.
				byte[] combined = new byte[pending.Length + length];
				SystemUtils.CopyElements(pending, 0, combined, 0, pending.Length);
				SystemUtils.CopyElements(data, offset, combined, pending.Length, length);
				int consumed = signature.DecodeFrom(combined, 0);
				pending = new byte[combined.Length - consumed];
				SystemUtils.CopyElements(combined, consumed, pending, 0, combined.Length - consumed);
				return consumed;
			}
			catch (System.Exception ex)
			{
				// Decoding and S/MIME failures pass through unchanged; error codes 447 and 304
				// keep their codes, and anything else becomes error 196.
				if (ex is DecodingException)
				{
					throw (DecodingException) ex;
				}
				if (ex is SmimeFailure)
				{
					throw (SmimeFailure) ex;
				}

				if (ex is PgpException && ((PgpException) ex).GetErrorCode() == 447)
				{
					throw new ValidationException(ex, 447, "Missing data.");
				}

				if (ex is PgpException && ((PgpException) ex).GetErrorCode() == 304)
				{
					throw new ValidationException(ex, 304, PgpException.GetMessage(ex));
				}
				throw new ValidationException(ex, ErrorCodes.ErrorCode196, "Signature is not a correct PKCS7 signature.");
			}
		}

		/// <summary>
		/// Completes the input and verifies. The order matters: leftover PEM data, buffered
		/// content, the multipart signature and detached content must all reach the hashes before
		/// FinalizeDigest closes them.
		/// </summary>
		public void Finish()
		{
			try
			{
				// Decoded bytes still held by the PEM reader go through ProcessChunk like any
				// other chunk.
				byte[] remaining = pemReader.TakeDecodedBlock();

				// Process any trailing bytes.
				if (remaining != null)
				{
					ProcessChunk(remaining, 0, remaining.Length);
				}

				// The last partial block from Write is hashed and sent with the last-piece flag;
				// this is skipped when a detached source supplies the content.
				if (bufferedLength > 0 && detachedContent == null)
				{
					UpdateDigests(contentBuffer, 0, bufferedLength);
					contentWriter.ProcessVerifiedData(contentBuffer, 0, bufferedLength, true);
				}

				if (boundary.Length != 0)
				{
					// Process end of multipart/signed section.
					Log(logger, 3, "VERIFY", "Detach message signature:  (" + detachedSignature.Length.ToString() + ") " + StringHelper.ToHex(detachedSignature));

					// The multipart signature may be binary or Base64; it is decoded in full here
					// because ProcessChunk never fed it to the decoder.
					detachedSignature = DecodeSignature(detachedSignature);
					signature.DecodeComplete(detachedSignature);
				}

				if (detachedContent != null)
				{
					int count = 0;
					byte[] chunk = new byte[65536];
					// Streams detached content in 64 KiB pieces until the source returns a count
					// of 0 or less; every piece goes out with the last-piece flag false.
					while ((count = detachedContent.qk(chunk)) > 0)
					{
						UpdateDigests(chunk, 0, count);
						contentWriter.ProcessVerifiedData(chunk, 0, count, false);
					}
				}

				// Each running hash is finalized once here; those never created are passed as
				// null.
				SigningOptions result = VerifySignature(signature, blockWriter, FinalizeDigest(md5Digest), FinalizeDigest(sha1Digest), FinalizeDigest(sha256Digest), FinalizeDigest(sha384Digest), FinalizeDigest(sha512Digest), FinalizeDigest(sha224Digest));

				// Set verified signer details.
				hashAlgorithmName = result.Reason;
				// The SigningOptions fields carry the outcome: Reason holds the hash name, Content
				// the digest, Location the capabilities, ContactInfo the padding name and Title
				// the signing time.
				digest = result.Content;
				signerCertificate = result.Certificate;
				capabilities = result.Location;
				signatureAlgorithm = result.ContactInfo;
				signingTime = result.Title;
			}
			catch (System.Exception ex)
			{
				// PgpException codes and messages pass through; any other failure becomes error
				// 196.
				if (ex is PgpException)
				{
					PgpException error = (PgpException) ex;
					throw new ValidationException(error, error.GetErrorCode(), error.GetErrorMessage());
				}
				throw new ValidationException(ex, ErrorCodes.ErrorCode196, PgpException.GetMessage(ex));
			}
		}

		/// <summary>
		///   Verify the signature using external content
		/// </summary>
		public SigningOptions VerifyDetached(byte[] content, byte[] signatureBytes)
		{
			// [IN] content - The signed content.
			// [IN] signatureBytes - The encoded PKCS#7 signature.
			// [OUT] - A structure holding the information parsed from the signature.

			try
			{
				// The structure is decoded in one go, with no sink, so encapsulated content is not
				// streamed to Write.
				ContentInfo parsed = new ContentInfo((IBufferSink) null);
				parsed.DecodeComplete(signatureBytes);

				// All six digests are computed from the content here, and VerifySignerInfo uses
				// the one the signer names. The writer is null, so extract-only mode is ignored
				// and nothing is reported.
				return VerifySignature(parsed, null, HashComputer.ComputeHash2("md5", content), HashComputer.ComputeHash2("sha1", content), HashComputer.ComputeHash2("sha-256", content), HashComputer.ComputeHash2("sha-384", content), HashComputer.ComputeHash2("sha-512", content), HashComputer.ComputeHash2("sha-224", content));
			}
			catch (System.Exception ex)
			{
				if (ex is PgpException)
				{
					PgpException error = (PgpException) ex;
					throw new ValidationException(error, error.GetErrorCode(), error.GetErrorMessage());
				}
				throw new ValidationException(ex, ErrorCodes.ErrorCode196, PgpException.GetMessage(ex));
			}
		}

		/// <summary>
		///  Parse the signature and validate it.
		/// </summary>
		private SigningOptions VerifySignature(ContentInfo parsed, IBlockWriter writer, byte[] md5Hash, byte[] sha1Hash, byte[] sha256Hash, byte[] sha384Hash, byte[] sha512Hash, byte[] sha224Hash)
		{
			// [IN] parsed - ASN.1 parsed signature.
			// [IN] writer - Receives the signer details, may be null.
			// [IN] md5Hash .. sha224Hash - Computed digests of the content.
			// [OUT] - A structure holding the signature information parsed.

			if (!parsed.complete)
			{
				// Code 447 means the signature input ended before the structure was complete.
				throw new ValidationException(447, "No more data.");
			}

			if (!(parsed.Body.Value is SignedDataContent))
			{
				throw new ValidationException(ErrorCodes.ErrorCode196, "Signature is not a correct PKCS7 signature.");
			}

			// Refreshes the certificate field for this call, so lookups in VerifySignerInfo see
			// this message's embedded certificates.
			SignedDataContent signedData = (SignedDataContent) parsed.Body.Value;
			certificates = CollectCertificates(signedData);

			// At least one signer is required, and exactly one top-level digest algorithm.
			if (signedData.SignerInfos.ChildCount() <= 0)
			{
				throw new ValidationException(ErrorCodes.ErrorCode196, "Message was signed by multiple signers, or none.");
			}
			if (signedData.DigestAlgorithms.ChildCount() != 1)
			{
				throw new ValidationException(ErrorCodes.ErrorCode196, "Signed message contained multiple message digests, or else none.");
			}

			// Extract-only mode reports every signer's identity and returns an empty result
			// without checking any signature.
			if (extractOnly && writer != null)
			{
				// Skip verification, just report the hash info.
				ReportSignerHashes(signedData);
				return new SigningOptions();
			}

			// Debug dumps are best effort; a failure while logging does not stop verification.
			try
			{
				LogCertificates(logger, "VERIFY", signedData);
				LogSignerInfos(logger, "VERIFY", signedData);
			}
			catch (System.Exception)
			{
			}

			if (signedData.SignerInfos.ChildCount() == 1)
			{
				return VerifySignerInfo(parsed, 0, writer, md5Hash, sha1Hash, sha256Hash, sha384Hash, sha512Hash, sha224Hash);
			}
			else
			{
				// Verify each signer, returning the first successful verification, or the error from the first signer.
				ValidationException firstError = null;
				// With several signers, the first that verifies wins. If all fail, the error from
				// signer 0 is thrown, which is always set because that signer failed.
				for (int index = 0; index < signedData.SignerInfos.ChildCount(); index++)
				{
					try
					{
						return VerifySignerInfo(parsed, index, writer, md5Hash, sha1Hash, sha256Hash, sha384Hash, sha512Hash, sha224Hash);
					}
					catch (ValidationException ex)
					{
						if (index == 0)
						{
							firstError = ex;
						}
					}
				}
				throw firstError;
			}
		}

		/// <summary>
		/// Reports the signer identification of every signature to the block writer
		/// without verifying the signatures.
		/// </summary>
		private void ReportSignerHashes(SignedDataContent signedData)
		{
			// Reports issuer, serial, key identifier and public key bytes for each signer to
			// blockWriter; the public key comes from the embedded certificates only, since the
			// store lookup is turned off.
			string issuer;
			string serial;
			byte[] publicBytes = SecurityProvider.EmptyBytes;
			byte[] keyId;

			for (int index = 0; index < signedData.SignerInfos.ChildCount(); index++)
			{
				SignerInfo info = (SignerInfo) signedData.SignerInfos.GetChild(index);
				issuer = CertificateEncoding.ToDistinguishedName(info.Sid.IssuerName.Rdns);
				serial = StringHelper.ToHex(info.Sid.SerialNumber.content);
				keyId = info.SubjectKeyIdentifier.content;
				PgpException[] error = new PgpException[1];

				// Searches only the embedded certificates, with the store fallback off.
				CertificateManager2 match = FindMatchingCertificate(issuer, serial, keyId, certificates, false, logger, error);

				if (error[0] != null)
				{
					throw error[0];
				}
				if (match != null)
				{
					publicBytes = match.GetPublicBytes();
				}

				if (blockWriter != null)
				{
					blockWriter.WriteBlockBuffer(issuer, serial, StringHelper.ToHex(keyId), publicBytes);
				}
			}
		}

		/// <summary>
		/// Dumps every embedded certificate at log level 2; it returns at once when the log is
		/// missing, below level 2 or disabled.
		/// </summary>
		public static void LogCertificates(IStreamBuffer log, string tag, SignedDataContent signedData)
		{
			// Debug messages, dump all certs
			if (log == null || log.GetStatus() < 2 || !log.GetEnabled())
			{
				return;
			}

			Log(log, 2, tag, "Certificate count: " + signedData.Certificates.ChildCount().ToString());

			for (int index = 0; index < signedData.Certificates.ChildCount(); index++)
			{
				CertificateChoice choice = (CertificateChoice) signedData.Certificates.GetChild(index);
				Log(log, 2, tag, "-----BEGIN Certificate " + index.ToString() + "-----");

				// A certificate choice holds a plain certificate, an extended certificate that
				// wraps one, or neither; the last case is only framed by the BEGIN/END lines.
				if (choice.Certificate != null)
				{
					Log(log, 2, tag, "CertInfoType Certificate");

					LogCertificate(log, tag, choice.Certificate);
				}
				else if (choice.ExtendedCertificate != null)
				{
					Log(log, 2, tag, "CertInfoType ExtendedCertificate");

					CertificateCollection extended = choice.ExtendedCertificate;
					Log(log, 2, tag, "CMSVersion      : " + extended.CertificateEntry.Version.Value.ToString());

					LogCertificate(log, tag, extended.CertificateEntry.CertificateBody);
					Log(log, 2, tag, "UnauthAttributes: " + StringHelper.ToHex(extended.CertificateEntry.Extras.content));
					Log(log, 2, tag, "SignatureAlg    : " + extended.ReservedSlot.Oid.objectId + " (" + CertificateEncoding.GetSignatureAlgorithmName(extended.ReservedSlot.Oid.objectId) + ")");
					Log(log, 2, tag, "SignatureVal    : (" + extended.Trailer.content.Length.ToString() + " bytes) " + StringHelper.ToHex(extended.Trailer.content));
				}

				Log(log, 2, tag, "-----END Certificate " + index.ToString() + "-----");
			}
		}

		/// <summary>
		/// Writes the details of a certificate to the debug log.
		/// </summary>
		private static void LogCertificate(IStreamBuffer log, string tag, SignedCertificateBody cert)
		{
			// Same level-2 gate as LogCertificates, so it is also safe to call directly.
			if (log == null || log.GetStatus() < 2 || !log.GetEnabled())
			{
				return;
			}

			TbsCertificate tbs = cert.TbsCertificate;
			// Optional fields (unique IDs and extensions) are logged only when their header was
			// present in the encoding.
			Log(log, 2, tag, "Version          : " + ((VersionNumber) tbs.Version.Value).Value.ToString());
			Log(log, 2, tag, "Issuer           : " + CertificateEncoding.NormalizeDistinguishedName(CertificateEncoding.ToDistinguishedName(tbs.Issuer.Rdns)));
			Log(log, 2, tag, "SerialNumber     : " + StringHelper.ToHex(tbs.SerialNumber.content));
			Log(log, 2, tag, "Subject          : " + CertificateEncoding.ToDistinguishedName(tbs.Subject.Rdns));
			Log(log, 2, tag, "ValidityFrom     : " + tbs.Validity.First.GetNormalizedTime());
			Log(log, 2, tag, "ValidityTo       : " + tbs.Validity.Second.GetNormalizedTime());
			Log(log, 2, tag, "PublicKeyAlg     : " + tbs.SubjectPublicKeyInfo.Algorithm.Oid.objectId + CertificateEncoding.OidToName(tbs.SubjectPublicKeyInfo.Algorithm.Oid.objectId));

			if (tbs.IssuerUniqueId.IsIncludeHeader())
			{
				Log(log, 2, tag, "IssuerUniqueID   : " + StringHelper.ToHex(tbs.IssuerUniqueId.content));
			}
			if (tbs.SubjectUniqueId.IsIncludeHeader())
			{
				Log(log, 2, tag, "SubjectUniqueID  : " + StringHelper.ToHex(tbs.SubjectUniqueId.content));
			}
			if (tbs.Extensions.IsIncludeHeader())
			{
				Log(log, 2, tag, "Extensions       : " + StringHelper.ToHex(tbs.Extensions.content));
			}

			Log(log, 2, tag, "SignatureAlg     : " + cert.SignatureAlgorithm.Oid.objectId + " (" + CertificateEncoding.GetSignatureAlgorithmName(cert.SignatureAlgorithm.Oid.objectId) + ")");
			Log(log, 2, tag, "SignatureVal     : (" + cert.SignatureValue.content.Length.ToString() + " bytes) " + StringHelper.ToHex(cert.SignatureValue.content));
		}

		/// <summary>
		/// Writes the details of the signer infos to the debug log.
		/// </summary>
		public static void LogSignerInfos(IStreamBuffer log, string tag, SignedDataContent signedData)
		{
			// Dumps each signer at log level 2: its identifier, digest and signature algorithms,
			// signed attributes, PSS parameters and signature.
			if (log == null || log.GetStatus() < 2 || !log.GetEnabled())
			{
				return;
			}

			Log(log, 2, tag, "SignerInfo count : " + signedData.SignerInfos.ChildCount().ToString());

			for (int index = 0; index < signedData.SignerInfos.ChildCount(); index++)
			{
				SignerInfo info = (SignerInfo) signedData.SignerInfos.GetChild(index);
				Log(log, 2, tag, "-----BEGIN SignerInfo " + index.ToString() + "-----");
				Log(log, 2, tag, "CMSVersion   : " + info.Version.Value.ToString());

				// A signer is named either by subject key identifier, when non-empty, or by issuer
				// and serial.
				if (info.SubjectKeyIdentifier.content.Length != 0)
				{
					Log(log, 2, tag, "SubjectKeyIdentifier : " + StringHelper.ToHex(info.SubjectKeyIdentifier.content));
				}
				else
				{
					Log(log, 2, tag, "Issuer       : " + CertificateEncoding.ToDistinguishedName(info.Sid.IssuerName.Rdns));
					Log(log, 2, tag, "SerialNumber : " + StringHelper.ToHex(info.Sid.SerialNumber.content));
				}

				Log(log, 2, tag, "DigestAlg    : " + info.DigestAlgorithm.Oid.objectId + " (" + Oids.GetHashName(info.DigestAlgorithm.Oid.objectId) + ")");

				if (info.SignedAttrs.IsIncludeHeader())
				{
					for (int attrIndex = 0; attrIndex < info.SignedAttrs.ChildCount(); attrIndex++)
					{
						Attribute attr = (Attribute) info.SignedAttrs.GetChild(attrIndex);
						Asn1Sequence value = attr.Values.GetChild(0);
						// The message-digest attribute value is unwrapped as an octet string so
						// the logged digest can be compared with the computed hash.
						if (attr.AttributeType.objectId.Equals("1.2.840.113549.1.9.4"))
						{
							Asn1OctetString digestValue = new Asn1OctetString();
							digestValue.DecodeComplete(value.GetEncoded());
							Log(log, 2, tag, "Signed digest: " + StringHelper.ToHex(digestValue.content));
						}
						else
						{
							Log(log, 2, tag, "SignedAttr " + attrIndex.ToString() + " : (" + attr.AttributeType.objectId + ") " + StringHelper.ToHex(value.GetEncoded()));
						}
					}
				}

				Log(log, 2, tag, "SignatureAlg : " + info.SignatureAlgorithm.Oid.objectId + " (" + CertificateEncoding.GetSignatureAlgorithmName(info.SignatureAlgorithm.Oid.objectId) + ") ");
				// Only for the PSS identifier are the parameters cast to PssParameters.
				if (info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.10"))
				{
					PssParameters pss = (PssParameters) info.SignatureAlgorithm.Parameters;
					Log(log, 2, tag, "PSS sigAlgorithm:     " + pss.HashAlgorithm.Oid.objectId);
					Log(log, 2, tag, "PSS maskGenAlgorithm: " + pss.MaskGenAlgorithm.MaskHashAlgorithm.Oid.objectId);
					Log(log, 2, tag, "PSS saltLength:       " + pss.SaltLength.Value.ToString());
				}
				Log(log, 2, tag, "SignatureVal : (" + info.Signature.content.Length.ToString() + " bytes) " + StringHelper.ToHex(info.Signature.content));
				if (info.UnsignedAttrs.IsIncludeHeader())
				{
					Log(log, 2, tag, "UnsignedAttrs:  (" + info.UnsignedAttrs.content.Length.ToString() + " bytes) " + StringHelper.ToHex(info.UnsignedAttrs.content));
				}
				Log(log, 2, tag, "-----END SignerInfo " + index.ToString() + "-----");
			}
		}

		/// <summary>
		/// This method checks the signature included in the SignedData structure.
		/// It is called for each signature in the message.
		/// </summary>
		private SigningOptions VerifySignerInfo(ContentInfo parsed, int signerIndex, IBlockWriter writer, byte[] md5Hash, byte[] sha1Hash, byte[] sha256Hash, byte[] sha384Hash, byte[] sha512Hash, byte[] sha224Hash)
		{
			// [IN] parsed - The ASN.1 signature structure
			// [IN] signerIndex - The index of the current SignerInfo in the message
			// [IN] writer - Receives the signer details, may be null
			// [IN] md5Hash .. sha224Hash - The digests of the payload
			// [OUT] - A structure recording the information parsed from the signature

			try
			{
				// Checks one signer in order: algorithm rules, certificate lookup, optional chain
				// check, the message-digest attribute, then the signature over the content digest
				// or the re-encoded signed attributes.
				SigningOptions result = new SigningOptions(); // Object to record the verification results in.

				SignedDataContent signedData = (SignedDataContent) parsed.Body.Value;
				AlgorithmIdentifier digestAlgorithm = (AlgorithmIdentifier) signedData.DigestAlgorithms.GetChild(0);
				SignerInfo info = (SignerInfo) signedData.SignerInfos.GetChild(signerIndex);

				// The signer's digest algorithm must match the single top-level one, because only
				// that one is used to pick the digest.
				if (!info.DigestAlgorithm.Oid.objectId.Equals(digestAlgorithm.Oid.objectId))
				{
					throw new ValidationException(ErrorCodes.ErrorCode220, "Mismatch in message digest algorithm information.");
				}

				result.ContactInfo = Oids.GetSignaturePaddingName(info.SignatureAlgorithm.Oid.objectId);

				bool isPss = info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.10"); // Using RSASSA-PSS
				// -1 is passed to the verifier when PSS is not in use.
				int saltLength = -1;

				if (isPss)
				{
					saltLength = ((PssParameters) info.SignatureAlgorithm.Parameters).SaltLength.Value;
				}
				else if (requirePss)
				{ // RSASSA-PSS is required and the signature does not use it.
					throw new PgpException(ErrorCodes.ErrorCode192, "S/MIME message was not signed with RSASSA-PSS.");
				}

				// Only a fixed list of signature algorithm identifiers is accepted, plus PSS
				// through the isPss term; any other one is rejected before certificate lookup.
				if (!info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.1") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.4") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.5") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.11") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.12") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.13") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.113549.1.1.14") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.10045.2.1") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.10045.4.1") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.10045.4.3.1") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.10045.4.3.2") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.10045.4.3.3") && !info.SignatureAlgorithm.Oid.objectId.Equals("1.2.840.10045.4.3.4") && !isPss)
				{
					throw new ValidationException(ErrorCodes.ErrorCode220, "Message digest was encrypted with unknown algorithm: " + info.SignatureAlgorithm.Oid.objectId);
				}

				// Build the issuer name of the signer certificate.

				string serial = StringHelper.ToHex(info.Sid.SerialNumber.content).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				// Raw signature bytes, checked against the public key at the end.
				byte[] signatureBytes = info.Signature.content;
				ObjectList rdns = info.Sid.IssuerName.Rdns.Items;
				string issuer = "";

				// Builds a readable issuer string to match against candidate certificates. Types
				// are replaced by short names where GetOidName knows them; values are decoded as
				// BMPString (tag 30), UTF-8 (tag 12) or single-byte text. Values containing a
				// comma are quoted, giving for example CN=Test, O="A, B".
				for (int rdnIndex = 0; rdnIndex < rdns.GetCount(); rdnIndex++)
				{
					ObjectList atvs = ((RelativeDistinguishedName) rdns.Get(rdnIndex)).Items;
					for (int atvIndex = 0; atvIndex < atvs.GetCount(); atvIndex++)
					{
						AttributeTypeAndValue atv = (AttributeTypeAndValue) atvs.Get(atvIndex);
						string typeName = atv.AttributeType.objectId;
						string value = "";
						if (atv.AttributeValue.expectedTag == 30)
						{ // BMPString
							value = StringHelper.Decode(atv.AttributeValue.content, "UTF-16BE");
						}
						else if (atv.AttributeValue.expectedTag == 12)
						{ // UTF-8
							value = StringHelper.DecodeUtf8(atv.AttributeValue.content);
						}
						else
						{ // Default to ASCII
							value = StringHelper.GetString(atv.AttributeValue.content);
						}

						if (value.IndexOf(",", System.StringComparison.Ordinal) >= 0)
						{
							value = "\"" + value + "\"";
						}

						if (CertificateEncoding.GetOidName(typeName) != null)
						{
							typeName = CertificateEncoding.GetOidName(typeName);
						}

						issuer = issuer + (issuer.Length > 0 ? ", " : "") + typeName + "=" + value;
					}
				}

				// Used as a fallback match when the issuer and serial fail.
				byte[] keyId = info.SubjectKeyIdentifier.content;

				// One-slot out parameter that FindMatchingCertificate fills when a store lookup
				// throws.
				PgpException[] error = new PgpException[1];

				// Look for a matching certificate in the provided signing certificates first.
				Log(logger, 1, "VERIFY", "Attempting to find a matching certificate in SignerCerts. SignerCerts count: " + signerCerts.GetCount().ToString());

				// Caller certificates are searched first and may fall back to a store entry.
				CertificateManager2 match = FindMatchingCertificate(issuer, serial, keyId, signerCerts, true, logger, error);

				// If no signing certificates were provided, look in the certificates included in the signature.
				if (match == null && signerCerts.GetCount() == 0)
				{
					Log(logger, 1, "VERIFY", "Attempting to find a matching certificate in signature (" + CertificateEncoding.NormalizeDistinguishedName(issuer) + ")");
					match = FindMatchingCertificate(issuer, serial, keyId, certificates, false, logger, error);
				}

				// The writer is told the signer identity even when no certificate was found, with
				// empty certificate bytes in that case.
				if (writer != null)
				{
					byte[] certBytes = StringHelper.CertificateToDer(match == null ? SecurityProvider.EmptyBytes : match.GetRawCertBytes()); // Save the matched cert in DER format.
					writer.WriteBlockBuffer(issuer, serial, StringHelper.ToHex(keyId).ToUpper(System.Globalization.CultureInfo.InvariantCulture), certBytes);
				}

				// The caller list is searched once more before giving up.
				if (match == null)
				{
					Log(logger, 1, "VERIFY", "Could not find certificate in signature, check SignerCerts again");
					match = FindMatchingCertificate(issuer, serial, keyId, signerCerts, true, logger, error);
				}
				// The signer certificate was not found.
				if (match == null)
				{
					// The error chosen depends on what was available: a store failure first, then
					// a caller list that did not match, then a message with no certificates at
					// all, else a generic mismatch.
					if (error[0] != null)
					{
						throw error[0];
					}

					// ERROR_INVALID_SIGNING_CERTIFICATE
					if (signerCerts != null && signerCerts.GetCount() > 0)
					{
						throw new ValidationException(ErrorCodes.ErrorCode201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + serial + ".");
					}

					// ERROR_NO_SIGNING_CERTIFICATE
					if (certificates == null || certificates.GetCount() == 0)
					{
						throw new ValidationException(ErrorCodes.ErrorCode198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + serial + ".");
					}

					// ERROR_INVALID_SIGNING_CERTIFICATE
					throw new ValidationException(ErrorCodes.ErrorCode201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + serial + ".");
				}
				Log(logger, 1, "VERIFY", "Matched Issuer      : " + CertificateEncoding.NormalizeDistinguishedName(issuer));
				Log(logger, 1, "VERIFY", "Matched SerialNumber: " + StringHelper.ToHex(info.Sid.SerialNumber.content));

				// Collect the certificates that follow the signer certificate in the signature.
				bool afterSigner = false;
				// Appends every embedded certificate after the one whose serial equals the
				// signer's. For example, [A, S, B, C] with signer S adds B and C.
				for (int certIndex = 0; certIndex < certificates.GetCount(); certIndex++)
				{
					CertificateManager2 candidate = (CertificateManager2) certificates.Get(certIndex);

					if (afterSigner)
					{
						chainCertificates.Add(candidate);
					}
					if (candidate.GetSerialNumber().Equals(match.GetSerialNumber()))
					{
						afterSigner = true;
					}
				}

				// Optionally verify the signer certificate chain.
				if (verifyChain)
				{
					string[] warning = new string[1];
					string[] message = new string[1];
					ObjectList chain = new ObjectList();

					for (int chainIndex = 0; chainIndex < chainCertificates.GetCount(); chainIndex++)
					{
						// The chain is passed as the text form of each chain certificate's key
						// bytes.
						chain.Add(StringHelper.ToText(((CertificateManager2) chainCertificates.Get(chainIndex)).GetKeyBytes()));
					}

					// A warning is reported to the writer under code 280 even when the chain
					// result is success; any other result throws code 280 with the returned
					// message.
					uint chainResult = CertificateEncoding.VerifyServerCertificate(match, chain, "", "", 0, null, null, warning, message);
					if (writer != null && !StringHelper.IsEmpty(warning[0]))
					{
						writer.WriteTokenCode(280, warning[0]);
					}

					if (chainResult != TlsUtilities.ReservedZero)
					{
						throw new PgpException(280, message[0]);
					}
				}

				SignedCertificateBody signerCert = new SignedCertificateBody();

				// The matched certificate is decoded again to reach its public key and key
				// algorithm.
				signerCert.DecodeComplete(match.GetRawCertBytes());

				Asn1Sequence publicKey = signerCert.TbsCertificate.SubjectPublicKeyInfo.PublicKey;
				// Picks the precomputed digest that matches the top-level digest algorithm, and
				// records its hyphenated name for the caller.
				string hashName = Oids.TryGetHashName(digestAlgorithm.Oid.objectId);

				if (hashName.Equals("md5"))
				{
					result.Reason = "md5";
					result.Content = md5Hash;
				}
				else if (hashName.Equals("sha1"))
				{
					result.Reason = "sha1";
					result.Content = sha1Hash;
				}
				else if (hashName.Equals("sha256"))
				{
					result.Reason = "sha-256";
					result.Content = sha256Hash;
				}
				else if (hashName.Equals("sha384"))
				{
					result.Reason = "sha-384";
					result.Content = sha384Hash;
				}
				else if (hashName.Equals("sha512"))
				{
					result.Reason = "sha-512";
					result.Content = sha512Hash;
				}
				else if (hashName.Equals("sha224"))
				{
					result.Reason = "sha-224";
					result.Content = sha224Hash;
				}
				else
				{
					throw new ValidationException(ErrorCodes.ErrorCode196, "Unsupported hash algorithm: " + digestAlgorithm.Oid.objectId);
				}

				// The digest is copied, so the value logged and compared is separate from the
				// array stored in the result.
				byte[] computedHash = StringHelper.Copy(result.Content);
				Log(logger, 2, "VERIFY", "Computed hash: " + StringHelper.ToHex(computedHash));

				byte[] signedHash = null;

				// Without signed attributes the signature covers the content digest itself.
				if (!info.SignedAttrs.includeHeader)
				{
					signedHash = computedHash;
				}
				else
				{
					// The signed attributes are hashed with the SET OF tag.
					byte[] encodedAttrs = info.SignedAttrs.GetEncoded();
					// The attributes are stored with a context tag, so the first byte is replaced
					// by 49 before hashing, as the signature was computed over the SET form.
					encodedAttrs[0] = 49;
					signedHash = HashSignedAttributes(encodedAttrs, digestAlgorithm.Oid.objectId);

					bool digestFound = false;
					for (int attrIndex = 0; attrIndex < info.SignedAttrs.ChildCount(); attrIndex++)
					{
						if (((Attribute) info.SignedAttrs.GetChild(attrIndex)).AttributeType.objectId.Equals("1.2.840.113549.1.9.4"))
						{
							AttributeValueSet digestValues = ((Attribute) info.SignedAttrs.GetChild(attrIndex)).Values;
							// The message-digest attribute must hold exactly one value, and it
							// must equal the computed content digest; without this check a valid
							// signature over the attributes would not bind the content.
							if (digestValues.ChildCount() != 1)
							{
								throw new ValidationException(ErrorCodes.ErrorCode196, "Could not find Message Digest in authenticatedAttributes.");
							}

							Asn1Sequence digestElement = digestValues.GetChild(0);

							Asn1OctetString digestValue = new Asn1OctetString();
							digestValue.DecodeComplete(digestElement.GetEncoded());

							if (!BytesEqual(digestValue.content, computedHash))
							{
								throw new ValidationException(ErrorCodes.ErrorCode196, "Message digest mismatch in signature.");
							}
							digestFound = true;
						}
						else if (((Attribute) info.SignedAttrs.GetChild(attrIndex)).AttributeType.objectId.Equals("1.2.840.113549.1.9.15"))
						{
							// Capture capabilities, if present.
							AttributeValueSet capabilityValues = ((Attribute) info.SignedAttrs.GetChild(attrIndex)).Values;
							// Only the first capabilities value is parsed; an empty set is
							// ignored.
							if (capabilityValues.ChildCount() >= 1)
							{
								Asn1Sequence capabilityElement = capabilityValues.GetChild(0);
								result.Location = ParseCapabilities(capabilityElement.content);
							}
						}
						else if (((Attribute) info.SignedAttrs.GetChild(attrIndex)).AttributeType.objectId.Equals("1.2.840.113549.1.9.5"))
						{
							// Record the signing time.
							AttributeValueSet timeValues = ((Attribute) info.SignedAttrs.GetChild(attrIndex)).Values;
							if (timeValues.ChildCount() >= 1)
							{
								Asn1Sequence timeElement = timeValues.GetChild(0);
								Asn1Time time = new Asn1Time();
								time.DecodeComplete(timeElement.GetEncoded());

								// A signing time that cannot be normalized is reported as code 192
								// and logged, but verification continues.
								try
								{
									result.Title = time.GetNormalizedTime();
								}
								catch (PgpException timeError)
								{
									// Record the exception and move on, since this is not a critical part of the verification.
									if (writer != null)
									{
										writer.WriteTokenCode(ErrorCodes.ErrorCode192, timeError.GetErrorMessage());
									}

									Log(logger, 1, "VERIFY", timeError.GetErrorMessage());
								}
							}
						}
					} // Each signedAttr

					// With signed attributes present, a missing message-digest attribute is fatal.
					if (!digestFound)
					{
						throw new ValidationException(ErrorCodes.ErrorCode196, "Unable to find message digest in signature.");
					}
				}

				Object key = null;

				// For an EC key the curve comes from the algorithm parameters; any other key
				// algorithm is read as an RSA modulus and exponent.
				if (signerCert.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Oid.objectId.Equals("1.2.840.10045.2.1"))
				{
					CertificateKey ecKey = new CertificateKey();
					ecKey.SetAlgorithm(((Asn1ObjectId) signerCert.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Parameters).objectId);
					ecKey.SetPublicKey(publicKey.content);
					key = ecKey;
				}
				else
				{ // RSA
					System.Security.Cryptography.RSAParameters rsaKey = new System.Security.Cryptography.RSAParameters();

					rsaKey.Exponent = ((RsaPublicKey) publicKey).PublicExponent.content;
					rsaKey.Modulus = ((RsaPublicKey) publicKey).Modulus.content;
					key = rsaKey;
				}

				// The last argument is first true, then false if that fails.
				bool valid = CryptoUtilities.VerifyWithKey(key, signatureBytes, signedHash, hashName, isPss, hashName, saltLength, true);

				// Second chance, for implementations that take shortcuts with the hash encapsulation.
				if (!valid)
				{
					valid = CryptoUtilities.VerifyWithKey(key, signatureBytes, signedHash, hashName, isPss, hashName, saltLength, false);
				}

				if (!valid)
				{
					throw new ValidationException(ErrorCodes.ErrorCode196, "Signature is not valid!");
				}

				// Only a verified signer gets its certificate stored; the other fields were set
				// along the way.
				result.Certificate = match;

				Log(logger, 2, "VERIFY", "Matched SignerInfo index: " + signerIndex.ToString());

				return result;
			}
			catch (System.Exception ex)
			{
				// Turns every failure into a ValidationException, keeping PgpException codes and
				// using 196 for the rest.
				if (ex is PgpException)
				{
					PgpException error = (PgpException) ex;
					throw new ValidationException(error, error.GetErrorCode(), error.GetErrorMessage());
				}
				throw new ValidationException(ex, ErrorCodes.ErrorCode196, PgpException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Collects all certificates included in the parsed signature.
		/// </summary>
		private ObjectList CollectCertificates(SignedDataContent signedData)
		{
			// Wraps each embedded certificate, taking the inner certificate from extended
			// certificates, so all later lookups use one type.
			ObjectList list = new ObjectList();
			for (int index = 0; index < signedData.Certificates.ChildCount(); index++)
			{
				CertificateChoice choice = (CertificateChoice) signedData.Certificates.GetChild(index);

				if (choice.Certificate != null)
				{
					list.Add(new CertificateManager2(choice.Certificate.GetEncoded()));
				}
				else if (choice.ExtendedCertificate != null)
				{
					list.Add(new CertificateManager2(choice.ExtendedCertificate.CertificateEntry.CertificateBody.GetEncoded()));
				}
				else if (blockWriter != null)
				{
					blockWriter.WriteTokenCode(ErrorCodes.ErrorCode196, "Signed content contained an empty certificate.");
				}
			}
			return list;
		}

		/// <summary>
		/// Finds the certificate matching the signer's issuer and serial number or subject key identifier.
		/// When allowed, falls back to a wildcard store entry.
		/// </summary>
		private CertificateManager2 FindMatchingCertificate(string issuer, string serial, byte[] keyId, ObjectList candidates, bool allowStore, IStreamBuffer log, PgpException[] error)
		{
			// An empty or null list matches nothing and leaves the error slot untouched.
			if (candidates == null || candidates.GetCount() == 0)
			{
				return null;
			}

			CertificateManager2 found = null;
			// The issuer is normalized once, and each candidate's GetCommonName is normalized the
			// same way before the comparison.
			issuer = CertificateEncoding.NormalizeDistinguishedName(issuer);

			for (int index = 0; index < candidates.GetCount(); index++)
			{
				CertificateManager2 candidate = (CertificateManager2) candidates.Get(index);

				if (log != null && log.GetStatus() >= 2 && log.GetEnabled())
				{
					TextBuffer text = new TextBuffer();
					text.Format("SignerCert issuer: %s, serialNumber: %s\r\n", new object[] {CertificateEncoding.NormalizeDistinguishedName(candidate.GetCommonName()), candidate.GetSerialNumber()});
					text.AppendFormat("SignerInfo issuer: %s, serialNumber: %s", new object[] {CertificateEncoding.NormalizeDistinguishedName(issuer), serial});
					Log(log, 2, "VERIFY", text.GetText());
				}

				string candidateSerial = candidate.GetSerialNumber();
				// Odd-length hex serials get a leading zero so they convert to whole bytes, e.g.
				// "ABC" becomes "0ABC", which is 0A BC; the bytes are then compared as integers.
				candidateSerial = candidateSerial.Length % 2 == 1 ? "0" + candidateSerial : candidateSerial;
				if (candidate != null)
				{
					// A candidate matches on issuer and serial together or, failing that, on a
					// non-empty subject key identifier; the first match in list order wins.
					if (CertificateEncoding.NormalizeDistinguishedName(candidate.GetCommonName()).Equals(issuer) && CertificateEncoding.AreIntegerBytesEqual(StringHelper.HexToBytes(serial), StringHelper.HexToBytes(candidateSerial)))
					{
						found = candidate;
						break;
					}
					else if (keyId != null && keyId.Length != 0 && BytesEqual(candidate.GetSubjectKeyId(), keyId))
					{
						found = candidate;
						break;
					}
				}
			}

			// If the certificate is not in the list, look it up through a wildcard store entry.
			if (allowStore && found == null)
			{
				for (int index = 0; index < candidates.GetCount(); index++)
				{
					CertificateManager2 storeEntry = (CertificateManager2) candidates.Get(index);
					if (storeEntry != null && storeEntry.GetKeyPassword().Equals("*"))
					{
						try
						{
							storeEntry.ImportStore(issuer, serial);
						}
						catch (System.Exception)
						{
							// A failed import fills the error slot and returns null, which
							// VerifySignerInfo throws once no certificate is found.
							error[0] = new ValidationException(ErrorCodes.ErrorCode201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + serial + ".");
							return null;
						}
						found = storeEntry;
						break;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Extracts the capabilities listed in the SMIMECapabilities signed attribute.
		/// </summary>
		private static string ParseCapabilities(byte[] encoded)
		{
			// Split the value into records, each one an individually encoded capability.

			ObjectList names = new ObjectList();
			string text;
			// The value is a run of encoded records. Each loop cuts one record off the front and
			// keeps the rest; it stops when the tag byte lacks bit 16 or the stated length runs
			// past the data.
			while (encoded.Length != 0)
			{
				BerCodec reader = new BerCodec(encoded);
				reader.ReadHeader();

				if ((reader.GetTagByte() & 16) != 16 || reader.GetOffset() + reader.GetContentLength() > encoded.Length)
				{
					break;
				}

				byte[] record = new byte[reader.GetOffset() + reader.GetContentLength()];
				byte[] rest = new byte[encoded.Length - record.Length];

				SystemUtils.CopyElements(encoded, 0, record, 0, record.Length);
				SystemUtils.CopyElements(encoded, record.Length, rest, 0, rest.Length);

				encoded = rest;

				// Only the first object identifier in each record is read; any parameters after it
				// are ignored.
				reader = new BerCodec(record);
				reader.KeepContentOnly();
				string name = CertificateEncoding.OidToName(reader.ReadObjectIdString());

				// Each name is added once; a repeated identifier keeps its first position.
				bool known = false;
				for (int index = 0; index < names.GetCount(); index++)
				{
					if (names.Get(index).Equals(name))
					{
						known = true;
						break;
					}
				}
				if (!known)
				{
					names.Add(name);
				}
			}

			// Names are joined with commas and no spaces; no records give "".
			text = "";

			for (int index = 0; index < names.GetCount(); index++)
			{
				if (index == 0)
				{
					text += names.Get(index)?.ToString();
				}
				else
				{
					text = text + "," + names.Get(index)?.ToString();
				}
			}

			return text;
		}

		/// <summary>
		/// Buffers encapsulated content and passes it on to the digests and the content
		/// writer in blocks of at least 64K.
		/// </summary>
		public void Write(byte[] data, int offset, int length)
		{
			// Once buffered plus new data reaches 64 KiB, both are sent as one block, which may be
			// larger than the buffer. For example, 60000 buffered and 10000 new give a 70000-byte
			// block. Smaller writes are only copied in, and Finish flushes what is left.
			if (bufferedLength + length >= contentBuffer.Length)
			{
				byte[] block = new byte[bufferedLength + length];
				SystemUtils.CopyElements(contentBuffer, 0, block, 0, bufferedLength);
				SystemUtils.CopyElements(data, offset, block, bufferedLength, length);

				UpdateDigests(block, 0, block.Length);

				if (logger != null && logger.GetStatus() >= 3)
				{
					Log(logger, 3, "VERIFY", "Encapsulated content : " + StringHelper.ToHex(block));
				}

				// Blocks sent here are never marked last; only the flush in Finish is.
				contentWriter.ProcessVerifiedData(block, 0, block.Length, false);

				bufferedLength = 0;
			}
			else
			{
				SystemUtils.CopyElements(data, offset, contentBuffer, bufferedLength, length);
				bufferedLength += length;
			}
		}

		/// <summary>
		/// Reads the micalg and boundary parameters from the Content-Type header.
		/// </summary>
		private void ParseContentType(string headers, string[] micalg, string[] boundaryName)
		{
			// Both outputs start empty, so headers with no matching Content-Type give no boundary
			// and the full set of hashes.
			micalg[0] = boundaryName[0] = "";

			ObjectList lines = new ObjectList();

			HeaderBlock.ParseInto(lines, headers);

			for (int index = 0; index < lines.GetCount(); index++)
			{
				TextAccumulator line = (TextAccumulator) lines.Get(index);

				if (line.MatchesPrefix("Content-Type"))
				{
					// Parameters come from the text after the first ';'. Each value is taken from
					// the first Content-Type line that has it, and the loop stops once both are
					// known.
					if (micalg[0].Length <= 0 || boundaryName[0].Length <= 0)
					{
						string value = line.GetContent();
						int separator = value.IndexOf(';');
						if (separator > 0)
						{
							ObjectList parameters = MimeParameter.ParseParameters(StringHelper.Substring(value, separator + 1).Trim());
							if (micalg[0].Length <= 0)
							{
								micalg[0] = MimeParameter.GetParameterValue(parameters, "micalg");
							}
							if (boundaryName[0].Length <= 0)
							{
								boundaryName[0] = MimeParameter.GetParameterValue(parameters, "boundary");
							}
						}
					}
					// Stop once both values are known.
					if (micalg[0].Length > 0 && boundaryName[0].Length > 0)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Two nulls are equal, one null is not, otherwise length and every byte must match.
		/// </summary>
		public static bool BytesEqual(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}

			if (first == null || second == null)
			{
				return false;
			}

			if (first.Length != second.Length)
			{
				return false;
			}

			for (int index = 0; index < first.Length; index++)
			{
				if (first[index] != second[index])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Hashes the re-encoded signed attributes with the hash named by the digest algorithm,
		/// turning library failures into a PgpException.
		/// </summary>
		private static byte[] HashSignedAttributes(byte[] data, string digestOid)
		{
			try
			{
				return HashComputer.ComputeHash2(Oids.GetHashName(digestOid), data);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Decides between binary DER and Base64 text from the first 5000 bytes at most. Any byte
		/// outside '+' to 'z', other than space, CR, LF or tab, means binary, and a copy is
		/// returned; otherwise the whole input is Base64 decoded.
		/// </summary>
		private static byte[] DecodeSignature(byte[] data)
		{
			// Examine the first bytes and guess whether the body is text or not.

			int limit = 5000;

			if (data.Length < limit)
			{
				limit = data.Length;
			}

			for (int index = 0; index < limit; index++)
			{
				if ((data[index] < 0x2B && data[index] != '\x20' && data[index] != '\x0d' && data[index] != '\x0a' && data[index] != '\x09') || data[index] > 0x7A)
				{
					return StringHelper.Copy(data);
				}
			}

			return StringHelper.DecodeBase64Bytes(data);
		}

		/// <summary>
		/// Feeds the same bytes to every hash that was created, in a fixed order.
		/// </summary>
		private void UpdateDigests(byte[] data)
		{
			UpdateDigests(data, 0, data.Length);
		}

		private void UpdateDigests(byte[] data, int offset, int length)
		{
			try
			{
				if (md5Digest != null)
				{
					md5Digest.TransformBlock(data, offset, length, data, 0);
				}
				if (sha1Digest != null)
				{
					sha1Digest.TransformBlock(data, offset, length, data, 0);
				}
				if (sha256Digest != null)
				{
					sha256Digest.TransformBlock(data, offset, length, data, 0);
				}
				if (sha384Digest != null)
				{
					sha384Digest.TransformBlock(data, offset, length, data, 0);
				}
				if (sha512Digest != null)
				{
					sha512Digest.TransformBlock(data, offset, length, data, 0);
				}
				if (sha224Digest != null)
				{
					sha224Digest.TransformBlock(data, offset, length, data, 0);
				}
			}
			catch (System.Exception)
			{
				// Any hash failure becomes error code 220.
				throw new PgpException(ErrorCodes.ErrorCode220, "Unable to calculate message digest.");
			}
		}

		/// <summary>
		/// Closes the hash with an empty final block and returns its value; a null hash gives null.
		/// </summary>
		private byte[] FinalizeDigest(System.Security.Cryptography.HashAlgorithm algorithm)
		{
			if (algorithm == null)
			{
				return null;
			}

			// Finalize the calculation
			try
			{
				byte[] empty = new byte[0];
				algorithm.TransformFinalBlock(empty, 0, 0);
			}
			catch (System.Exception)
			{
				throw new PgpException(ErrorCodes.ErrorCode220, "Unable to calculate message digest.");
			}

			return CryptoUtilities.GetHashValue(algorithm);
		}

		/// <summary>
		/// LF becomes CRLF first, which turns an existing CRLF into CR CR LF, so that is collapsed
		/// back. For example, "a\r\nb\n" becomes "a\r\r\nb\r\n" and then "a\r\nb\r\n". Null and
		/// empty input are returned as they are.
		/// </summary>
		private static byte[] CanonicalizeLineEndings(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return data;
			}

			ByteBuffer2 buffer = new ByteBuffer2();

			buffer.Load(data);
			buffer.ReplaceAll(SecurityProvider.LineFeedBytes, SecurityProvider.CrLfBytes); // Convert LF to CRLF
			byte[] doubled = new byte[3];
			doubled[0] = 13;
			doubled[1] = 13;
			doubled[2] = 10;
			buffer.ReplaceAll(doubled, SecurityProvider.CrLfBytes); // Collapse CR CR LF into CRLF
			return buffer.ToByteArray();
		}

		/// <summary>
		/// A message is reported only when the log exists, is enabled and its status is at least
		/// the given level.
		/// </summary>
		private static void Log(IStreamBuffer log, int level, string tag, string message)
		{
			if (log != null && log.GetStatus() >= level && log.GetEnabled())
			{
				log.Report(level, message, tag);
			}
		}
	}
}
