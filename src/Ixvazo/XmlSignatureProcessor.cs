/*
 * Drives XML signing and verification on top of TransformProcessor, keeping one SignatureParser as
 * shared working state. IsReady signs: it makes sure a reference exists and has ReferenceDigester
 * compute the digests. It then places the signer's key XML into the parser and has
 * SignatureAppender write the Signature element at the XPath, with this object as the output
 * document. Verify has SignatureElementFinder collect every Signature element, then parses each
 * one, raises the signature info event, and checks the digests and then the SignatureValue. The
 * first failure throws. Events go to the owner when it implements IRangeWriter.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Signs XML documents and verifies their signatures.
	/// </summary>
	internal class XmlSignatureProcessor : TransformProcessor
	{
		// Process modes.
		private const int ModeIdle = 0;
		private const int ModeVerify = 1;
		private const int ModeSign = 2;
		private const int ModeInvalid = -1;
		/// <summary>
		/// Set to 1 by CloseTagNode and Verify, to 2 by IsReady, and back to 0 in both finally
		/// blocks; these values match ModeVerify, ModeSign and ModeIdle.
		/// </summary>
		private int processMode;                  // Indicates the current process mode.

		/// <summary>
		/// *******************************Result Related Variables******************************************
		/// </summary>
		private int signatureRelationship;					// Keep the relationship flag for verify
		/// <summary>
		/// Replaced by the parsed KeyInfo only when that signature's verifier reports IsValid; RSA
		/// and DSA verification read it.
		/// </summary>
		private CertificateManager2 keyInfo;               // Keep KeyInfo in verify.
		/// <summary>
		/// When set, AppendX509Data copies its XML into the verifier before signing, and
		/// SignatureAppender receives it for the signature calculation.
		/// </summary>
		private CertificateManager2 x509Data;					// Keep the X509Data element in sign

		/// <summary>
		/// *******************************Main Control Variables******************************************
		/// </summary>
		private bool matched;				// Marks whether a match is successful.
		/// <summary>
		/// Null unless the owner implements IRangeWriter, in which case every forwarding method
		/// does nothing.
		/// </summary>
		private IRangeWriter callback;				// Callback for verification events.
		private SignatureParser signatureInfo = new SignatureParser();			// Signature information.
		/// <summary>
		/// Filled by FindSignatures with the text of each Signature element, in the order the parse
		/// meets them.
		/// </summary>
		private ValueStack signatureList = new ValueStack();			// The signature list. Used for multiple verification.
		/// <summary>
		/// Reset to "/" by CloseTagNode; SignatureAppender treats "/" and an empty path alike.
		/// </summary>
		private TextBuffer xpath = new TextBuffer();					// The xpath which indicates the position of the signature.
		/// <summary>
		/// SetKeyBytes appends text to it, SetEncodedBytes replaces it, and CloseTagNode clears it.
		/// HMAC verification uses it as the key only when it is non-empty, and signing hands it to
		/// SignatureAppender.
		/// </summary>
		private ByteBuffer3 keyData = new ByteBuffer3();				// Key bytes, used for HMAC verification.
		private ObjectList attachedObjects = new ObjectList();

		// Merge encoding.
		private const int MergeEncodingNone = 0;
		private const int MergeEncodingFirst = 1;
		private const int MergeEncodingSecond = 2;


		public XmlSignatureProcessor( object pOwner, object pSyncLock ) : 
			base( pOwner, pSyncLock )
		{
			if( pOwner is IRangeWriter )
			{
				callback = ( IRangeWriter ) pOwner;
			}
			// Runs the reset path once; a PgpException from it is ignored, leaving the objects
			// from the field initializers in place.
			try
			{
				CloseTagNode();
			}
			catch( PgpException )
			{
			}
			matched = false;
		}

		/// <summary>
		/// Get the references.
		/// </summary>
		public ObjectList GetConfiguration()
		{
			return signatureInfo.references;
		}

		/// <summary>
		/// The KeyInfo data.
		/// </summary>
		public CertificateManager2 GetSignatureNode()
		{
			return keyInfo;
		}

		public void SetSignatureNode( CertificateManager2 aVal )
		{
			keyInfo = aVal;
		}

		public CertificateManager2 GetOutputText()
		{
			return x509Data;
		}

		public void SetInsertionNode( CertificateManager2 v )
		{
			x509Data = v;
		}

		public ObjectList GetTreatEntityAsText()
		{
			return attachedObjects;
		}


		public byte[] IsPlatformSecurityEnabled()
		{
			return keyData.GetBytes();
		}

		/// <summary>
		/// Each recognized name is read when valueless and written otherwise, and a write falls
		/// through to return an empty string. SignerCertCount and SignerCertEncoded are read-only,
		/// so writes to them go to the base like unknown names.
		/// </summary>
		protected internal override string ApplyConfigProperty( ConfigProperty rGetPty )
		{
			if( rGetPty.IsNamed( "SignatureID" ) )
			{
				if( rGetPty.IsValueless() )
				{
					return this.GetCharsetModeValue();
				}
				else
				{
					// ParseLong here is this class's setter for the signature id.
					this.ParseLong( rGetPty.GetRawValue() );
				}
			}
			else if( rGetPty.IsNamed( "SignatureXML" ) )
			{
				if( rGetPty.IsValueless() )
				{
					return IsBuffering();
				}
				else
				{
					// ParseInt stores the text as the signature XML.
					ParseInt( rGetPty.GetRawValue() );
				}
			}
			else if( rGetPty.IsNamed( "KeyInfoXML" ) )
			{
				if( rGetPty.IsValueless() )
				{
					return signatureInfo.signatureVerifier.CachedKeyInfo.GetText();
				}
				else
				{
					signatureInfo.signatureVerifier.CachedKeyInfo.SetText( rGetPty.GetRawValue() );
				}
			}
			else if( rGetPty.IsNamed( "KeyName" ) )
			{
				if( rGetPty.IsValueless() )
				{
					return signatureInfo.signatureVerifier.KeyName.GetText();
				}
				else
				{
					signatureInfo.signatureVerifier.KeyName.SetText( rGetPty.GetRawValue() );
				}
			}
			else if( rGetPty.IsNamed( "SignatureRelationship" ) )
			{
				if( rGetPty.IsValueless() )
				{
					return signatureRelationship.ToString() ?? "";
				}
				else
				{
					signatureRelationship = ( rGetPty.GetIntValue() );
				}
			}
			else if( rGetPty.IsNamed( "SignerCertCount" ) && rGetPty.IsValueless() )
			{
				return signatureInfo.signatureVerifier.Certificates.Count().ToString() ?? "";
			}
			else if( rGetPty.IsNamed( "SignerCertEncoded" ) && rGetPty.IsValueless() )
			{
				int nPos = rGetPty.GetIndex();
				// Out-of-range indexes give an empty string; with two certificates, index 2 or -1
				// returns "".
				if( nPos < 0 || nPos >= signatureInfo.signatureVerifier.Certificates.Count() )
				{
					return "";
				}
				return signatureInfo.signatureVerifier.Certificates.ItemAsText( nPos );
			}
			else
			{
				return base.ApplyConfigProperty( rGetPty );
			}
			return "";
		}


		public override void WriteTokenCode( int perform, string strMsg )
		{
			if( callback != null )
			{
				callback.WriteRangeCode( perform, strMsg );
			}
		}


		public virtual void RaiseSignatureInfoEvent( string id, bool add )
		{
			if( callback != null )
			{
				callback.WriteRangeFlag( id, add );
			}
		}


		public override void ReadRangeName( string strInfo )
		{
			if( callback != null )
			{
				callback.WriteRangeName( strInfo );
			}
		}


		public override void ReadRangeFlags( long serverTime, int clientTime, int netDelay, bool[] isTimeSynced )
		{
			if( callback != null )
			{
				callback.WriteRangeFlags( serverTime, clientTime, netDelay, isTimeSynced );
			}
		}



		/// <summary>
		/// Set\Get functions.
		/// </summary>
		public int GetLevel()
		{
			return SetEncoding( signatureInfo.canonicalizationMethod.GetText() );
		}

		public string IsWindowsPlatform()
		{
			return signatureInfo.signatureMethod.GetText();
		}

		public string GetCharsetModeValue()
		{
			return signatureInfo.signatureId.GetText();
		}

		public string IsBuffering()
		{
			return signatureInfo.signatureXml.GetText();
		}

		public string IsLegacyPlatformSecurity()
		{
			return xpath.GetText();
		}

		public void SetAlgorithmCode( int aVal )
		{
			// Converts the canonicalization index to its name in the inherited leftBuffer, then
			// copies the name into the parser.
			C14nIndexToName( aVal, leftBuffer );
			signatureInfo.canonicalizationMethod.SetText( leftBuffer.GetText() );
		}

		public void SetSignatureMethod( string aVal )
		{
			signatureInfo.signatureMethod.SetText( aVal );
		}

		public void ParseLong( string aVal )
		{
			signatureInfo.signatureId.SetText( aVal );
		}

		public void ParseInt( string aVal )
		{
			signatureInfo.signatureXml.SetText( aVal );
		}

		public void SetKeyBytes( string aVal )
		{
			keyData.AddText( aVal );
		}

		public void SetXPath( string aVal )
		{
			xpath.SetText( aVal );
		}

		public void SetEncodedBytes( byte[] pRaw )
		{
			keyData.SetData( pRaw );
		}



		/// <summary>
		/// Reinitializes the processor.
		/// </summary>
		public override void CloseTagNode()
		{
			// base.CloseTagNode runs first; the null checks then recreate any missing member
			// before it is cleared or used.
			base.CloseTagNode();

			// Initialize status variables.
			processMode = 1;
			signatureRelationship = 0;
			// Initialize other memory pointers.
			if( signatureInfo == null )
			{
				signatureInfo = new SignatureParser();
			}
			if( signatureList == null )
			{
				signatureList = new ValueStack();
			}
			if( keyData == null )
			{
				keyData = new ByteBuffer3();
			}
			if( xpath == null )
			{
				xpath = new TextBuffer();
			}

			signatureList.Clear();
			keyData.Clear();
			( ( NamespaceWriter ) this ).SetMode( 2 );

			// Resets the parser and hands it the current context; the XPath then returns to "/".
			signatureInfo.CloseOpenElement();				// Set signature information.
			signatureInfo.SetContext( ( ( XmlCryptoUtilities ) this ).GetContext() );
			xpath.SetText( "/" );
		}

		/// <summary>
		/// Signs the document.
		/// </summary>
		public override void IsReady()
		{
			processMode = 2;
			// Used for debug.
			NotifyInfo( "Starting to sign XML." );

			bool destroySignatureInfoKeyList = false;
			try
			{
				// A call without references signs with one default reference (URI "/", SHA1, C14N)
				// and removes it in finally. The default therefore does not carry into a later
				// call that adds its own references.
				destroySignatureInfoKeyList = signatureInfo.references.GetCount() == 0;
				if( destroySignatureInfoKeyList )
				{
					SignatureReference keyRef = new SignatureReference();
					signatureInfo.references.Add( ( object ) keyRef );
				}

				// Stream input or readProgressEvent switches to a temporary input path. The
				// finally block deletes the file named by
				// XmlOutputWriter.IsPlatformSecurityEnabled and clears the input path, on success
				// or failure.
				if( InputStream != null || readProgressEvent )
				{
					TextBuffer strExtraCert = new TextBuffer();
					CreateTempFileName( strExtraCert );
					SetInputPath( strExtraCert.GetText() );
				}

				// The steps run in this order so that digests and key data are already in
				// signatureInfo when SignatureAppender computes the SignatureValue while writing
				// the element.
				ProcessRange( 0, 100, 0, 0 );

				// 1. Calculate digest values of all references
				ComputeReferenceDigests();

				// 2. Calculate SignatureValue
				BuildSignatureValue();

				// 3. Append the Signature element
				AppendSignature();

				ProcessRange( 0, 100, 100, 0 );
			}
			finally
			{
				NotifyInfo( "Finished signing XML." );

				processMode = 0;
				if( destroySignatureInfoKeyList )
				{
					signatureInfo.references.Clear();
				}
				DeleteFileQuietly( ( ( XmlOutputWriter ) this ).IsPlatformSecurityEnabled() );
				SetInputPath( "" );
			}
		}

		/// <summary>
		/// Verifies all signatures of the document.
		/// </summary>
		public void Verify()
		{
			processMode = 1;
			NotifyInfo( "Starting to verify signature(s)." );

			base.GetOutputText();

			try
			{
				if( InputStream != null || readProgressEvent )
				{
					TextBuffer strExtraCert = new TextBuffer();
					CreateTempFileName( strExtraCert );
					SetInputPath( strExtraCert.GetText() );
				}

				// Start the progress bar.
				ProcessRange( 0, 100, 0, 0 );

				// Find the signature.
				FindSignatures();
				ProcessRange( 50, 95, 0, 0 );

				// Verify the signature one-by-one.
				for( int i = 0; i < signatureList.Count(); i++ )
				{
					// Integer slices of the 50 to 95 range: with three signatures, they get 50 to
					// 65, 65 to 80 and 80 to 95.
					int begin = 50 + 45 * i / signatureList.Count();
					int end = 50 + 45 * ( i + 1 ) / signatureList.Count();

					// Used for debug.
					NotifyInfo( this.FormatWithValue( "Verifying signature {0}:", i ) );
					SetStartProgress( begin );
					SetEndProgress( end );

					// Each item is the text of one Signature element despite the parameter name;
					// the first failing signature throws, and the rest are not checked.
					VerifySignature( signatureList.ItemAsText( i ) );
				}

				ProcessRange( 50, 95, 100, 0 );

				// Finish the progress.
				ProcessRange( 0, 100, 100, 0 );
			}
			finally
			{
				NotifyInfo( "Finished verify signature(s)." );

				processMode = 0;
				DeleteFileQuietly( ( ( XmlOutputWriter ) this ).IsPlatformSecurityEnabled() );
				SetInputPath( "" );
			}
		}

		/// <summary>
		/// Find all signatures in the XML and store them for verification.
		/// </summary>
		private void FindSignatures()
		{
			SignatureElementFinder pSigsFinder = new SignatureElementFinder();

			// Start progress bar(5%); 45% progress is kept for the actual parsing followed.
			this.ReadAhead( 5 );
			WriteBits( 45 );
			pSigsFinder.SetContext( ( ( XmlCryptoUtilities ) this ).GetContext() );
			pSigsFinder.CopySettingsFrom( this );
			pSigsFinder.FindSignatureElements( signatureList );

			// A document without any Signature element fails with ErrorUnbalancedDocument.
			if( signatureList.Count() == 0 )
			{
				throw new PgpException( ErrorUnbalancedDocument, "Cannot find a valid signature in the XML document." );
			}
		}


		/// <summary>
		/// Verifies a single signature.
		/// </summary>
		/// <param name="strXPath"></param>
		private void VerifySignature( string strXPath )
		{
			int begin = ( ( XmlCryptoUtilities ) this ).GetSyncLock();
			int end = ( ( XmlCryptoUtilities ) this ).GetPosition2();

			// keyInfo persists across signatures; the freshly parsed TempKeyInfo replaces it only
			// when the verifier reports IsValid.
			if( keyInfo == null )
			{
				keyInfo = new CertificateManager2();
			}
			CertificateManager2 TempKeyInfo = new CertificateManager2();

			// Clears the fields left by the previous signature before the new element text is
			// stored and parsed.
			signatureInfo.ResetFields( true );

			this.ApplyConfig( "" );
			signatureInfo.signatureXml.SetText( strXPath );


			// Parse the Signature element.
			ProcessWithFlag( 10, 0 );
			signatureInfo.ParseSignatureElement( ( TransformProcessor ) this, TempKeyInfo );

			// Show progress
			ProcessWithFlag( 30, 0 );

			if( signatureInfo.signatureVerifier.IsValid )
			{
				keyInfo = TempKeyInfo;
			}

			base.ParseLong( "Firing SignatureInfo event." );
			// Listeners get the signature id and the verifier's validity before any digest or
			// signature check runs.
			RaiseSignatureInfoEvent( this.GetCharsetModeValue(), signatureInfo.signatureVerifier.IsValid );

			base.ParseLong( "SignatureInfo event has returned. The current references are:" );
			signatureInfo.GetContext();

			// Start verifying signed values now.
			this.ReadAhead( begin + ( end - begin ) * 35 / 100 );
			// Digest checking gets the 35% to 65% share of this signature's range: with begin 50
			// and end 65, integer division gives ReadAhead(55) and WriteBits(59). The signature
			// value check then gets the whole range.
			WriteBits( begin + ( end - begin ) * 65 / 100 );
			VerifyReferenceDigests();

			this.ReadAhead( begin );
			WriteBits( end );
			VerifySignatureValue();
		}


		/// <summary>
		/// Verifies the reference digests of the current signature.
		/// </summary>
		private void VerifyReferenceDigests()
		{
			NotifyInfo( "Verifying digest value for all references." );
			ReferenceDigester pSigVerifyer = new ReferenceDigester();
			pSigVerifyer.SetContext( ( ( XmlCryptoUtilities ) this ).GetContext() );
			pSigVerifyer.CopySettingsFrom( this );
			// GetSyncLock() and PopDepth() supply the bUseExcC14N and bUseExcTP flags; the same
			// pair is passed to every digest and canonicalization call in this class.
			pSigVerifyer.VerifyDigests( signatureInfo, GetSyncLock(), PopDepth() );
			NotifyInfo( "Finished verifying digest value for all references." );
		}




		/// <summary>
		/// Verifies the signature value of the current signature.
		/// </summary>
		private void VerifySignatureValue()
		{
			NotifyInfo( "Starting to verify signature value." );
			// Use different verification module according to algorithm selection.
			RsaOperation pVerifyRSAPKCS1 = new RsaOperation( null, new object() );
			DsaSigner pVerifyDSA = new DsaSigner( null, new object() );
			HashCalculator pVerifyHMAC = new HashCalculator( null, new object() );

			TextBuffer strNSList = new TextBuffer();

			TransformPipe pSInfo = new TransformPipe();

			// 0: RSA-PKCS1;
			// 1: DSA;
			// 2: HMAC;
			int nAlgType = -1;
			// Show progress.
			ProcessWithFlag( 70, 0 );

			// Canonicalize the SignedInfo element.
			pSInfo.SetContext( ( ( XmlCryptoUtilities ) this ).GetContext() );
			// SignedInfo is taken from the stored Signature text and canonicalized with the
			// signature's own method and inclusive prefixes; the output is the data the signature
			// covers.
			pSInfo.AddDefaultCanonicalProcessor( signatureInfo.canonicalizationMethod.GetText(), "SignedInfo", GetSyncLock(), PopDepth(), signatureInfo.inclusiveNamespacePrefixes.GetText() );
			pSInfo.SetFirstInput( signatureInfo.signatureXml.GetText(), true );
			strNSList.SetText( pSInfo.GetOutput() );

			// Setup status into inner class
			if( XmlCryptoUtilities.CompareOrdinal( signatureInfo.signatureMethod.GetText(), RsaSha256Name ) )
			{
				// Only four signature method names are accepted, compared exactly; any other name
				// throws 602.
				pVerifyRSAPKCS1.SetHashAlgorithmId( 2 );
				nAlgType = 0;
			}
			else if( XmlCryptoUtilities.CompareOrdinal( signatureInfo.signatureMethod.GetText(), RsaSha1Name ) )
			{
				pVerifyRSAPKCS1.SetHashAlgorithmId( 0 );
				nAlgType = 0;
			}
			else if( XmlCryptoUtilities.CompareOrdinal( signatureInfo.signatureMethod.GetText(), DsaSha1Name ) )
			{
				pVerifyDSA.SetHashId( 0 );
				nAlgType = 1;
			}
			else if( XmlCryptoUtilities.CompareOrdinal( signatureInfo.signatureMethod.GetText(), HmacSha1Name ) )
			{
				nAlgType = 2;
			}
			else
			{
				throw new PgpException( 602, this.FormatOne( "Signature algorithm '{0}' is not supported.", signatureInfo.signatureMethod.GetText() ) );
			}

			// Prepare data
			byte[] signedInfoBytes = StringHelper.ToByteArray( strNSList.GetText() );
			// Despite the name, these are the base64-decoded SignatureValue bytes.
			byte[] keyBytes = StringHelper.DecodeBase64( signatureInfo.signatureValue.GetText() );

			// RSA and DSA need a certificate or key value in KeyInfo.
			if( nAlgType == 0 || nAlgType == 1 )
			{
				// HMAC needs no KeyInfo; RSA and DSA without X509Data or KeyValue fail with 611
				// before any check.
				if( !HasReferenceData( this.keyInfo ) )
				{
					throw new PgpException( 611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue." );
				}
			}

			// Set different verification status in different algorithm
			if( nAlgType == 0 )
			{
				pVerifyRSAPKCS1.SetSignerCertificate( this.keyInfo );
				pVerifyRSAPKCS1.SetSignature( keyBytes );
				pVerifyRSAPKCS1.SetDataBuffer( signedInfoBytes );
				if( pVerifyRSAPKCS1.Verify() == false )
				{
					throw new PgpException( 604, "Failed to verify signature using SignerCert." );
				}
			}
			else if( nAlgType == 1 )
			{
				pVerifyDSA.SetSignerCertificate( this.keyInfo );
				pVerifyDSA.SetSignatureData( keyBytes );
				pVerifyDSA.SetInputBytes( signedInfoBytes );
				if( pVerifyDSA.VerifyData() == false )
				{
					throw new PgpException( 604, "Failed to verify signature using SignerCert." );
				}
			}
			else
			{
				// The HMAC is recomputed over the canonical SignedInfo, and its base64 text is
				// compared with the stored SignatureValue text; when no key bytes are present, no
				// key is set.
				TextBuffer decodingBuffer = new TextBuffer();

				pVerifyHMAC.SetRawOutput( false );
				pVerifyHMAC.SetHashId( 11 );
				pVerifyHMAC.SetHashValue( signedInfoBytes );
				// Set the key
				if( keyData.GetLength() > 0 )
				{
					pVerifyHMAC.SetKey( keyData.GetBytes() );
				}
				pVerifyHMAC.ProcessInput();
				decodingBuffer.SetText( StringHelper.ToText( StringHelper.EncodeBase64( pVerifyHMAC.GetFinalResult(), false ) ) );
				if( !decodingBuffer.Equal( signatureInfo.signatureValue.GetText() ) )
				{
					throw new PgpException( 604, "Failed to verify signature." );
				}
			}
			NotifyInfo( "Finished verifying signature value." );


			ProcessWithFlag( 90, 0 );
		}

		private void ComputeReferenceDigests()
		{
			// Calculate the digest values of the references.
			ReferenceDigester pSigVerifyer = new ReferenceDigester();

			this.ReadAhead( 5 );
			// Set the progress bar range of this sub-operation:
			WriteBits( 45 );
			pSigVerifyer.SetContext( ( ( XmlCryptoUtilities ) this ).GetContext() );
			pSigVerifyer.CopySettingsFrom( this );
			// Uses the same flag pair as verification, so signing and verifying canonicalize
			// alike.
			pSigVerifyer.ComputeDigests( signatureInfo, GetSyncLock(), PopDepth() );
		}

		private void BuildSignatureValue()
		{
			// Calculate and sign the SignatureValue element
			this.ProcessRange( 50, 70, 0, 0 );
			AppendX509Data();
			signatureInfo.GetSyncLock();
			this.ProcessRange( 50, 70, 100, 0 );
		}

		private void AppendX509Data()
		{
			// Add the X509Data element into the signature
			if( x509Data != null )
			{
				TextBuffer c14nXMLStr = new TextBuffer();

				c14nXMLStr.SetBytes( x509Data.BuildXmlCertificate( false ) );
				c14nXMLStr.Replace( "\r\n", "" );
				// It's important to remove \r\n as C14N does.
				if( c14nXMLStr.Contains( "<X509Data>" ) )
				{
					// Text containing "<X509Data>" fills the verifier's X509Data; any other
					// certificate XML is stored as KeyValue.
					signatureInfo.signatureVerifier.X509Data.SetText( c14nXMLStr.GetText() );
				}
				else
				{
					signatureInfo.signatureVerifier.KeyValue.SetText( c14nXMLStr.GetText() );
				}
			}
		}

		private void AppendSignature()
		{
			// Append the Signature element to the document.
			SignatureAppender pSigAppender = new SignatureAppender();

			this.ReadAhead( 75 );
			// Extend progress bar to the full scale.
			WriteBits( 95 );

			SetValidateInput( true );

			pSigAppender.SetContext( ( ( XmlCryptoUtilities ) this ).GetContext() );
			pSigAppender.CopySettingsFrom( this );
			// This processor is passed as the output document, so SignatureAppender's WriteDefault
			// and FinishWrite write through it; keyData becomes the appender's
			// customDomOutputInfo.
			pSigAppender.AppendSignatureElement( this, xpath.GetText(), signatureRelationship, GetSyncLock(), PopDepth(), signatureInfo, x509Data, keyData );
		}
	}
}
