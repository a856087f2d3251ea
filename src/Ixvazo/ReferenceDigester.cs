/*
 * Recomputes the digest of every reference of a parsed signature by streaming the document once
 * through this writer. VerifyDigests checks the results against the stored values and
 * ComputeDigests fills them in. Both entry points store the SignatureParser in pSInfo and build
 * each reference's pipe before WriteFromSources runs. During that pass DispatchDefault hands the
 * text of each event to every unchecked reference, and FinishWrite closes each pipe so the
 * reference can record its digest. A missing or mismatching digest ends with PgpException 603.
 */
using Ixvazo;

namespace Ixvazo
{
	/// <summary>
	/// Calculates and verifies the digest values of the references of a signature.
	/// </summary>
	internal sealed class ReferenceDigester : NamespaceWriter
	{
		/// <summary>
		/// Set by both public entry points and read by DispatchDefault and FinishWrite during
		/// WriteFromSources, so those overrides depend on an entry point having run first.
		/// </summary>
		private SignatureParser pSInfo;	                        // Signature info.	

		/// <summary>
		/// Holds the expected digest of reference i at position i. One entry is pushed per
		/// reference, checked or not, so the indexes stay aligned with pSInfo.references.
		/// </summary>
		private ValueStack digestList = new ValueStack();			// The list for digest value of the specified element.

		public ReferenceDigester() : 
			base( null, new object() )
		{
		}




		public void VerifyDigests( SignatureParser aSignedInfo, bool bUseExcC14N, bool bUseExcTP )
		{
			this.pSInfo = aSignedInfo;

			this.digestList.Clear();
			SignatureReference pRef;

			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				digestList.PushString( pRef.GetDigestValue() );
				// Clearing the value lets the pass write the recomputed digest into it. If nothing
				// was digested for the reference, the value stays cleared and the length test
				// below reports the element as not found.
				pRef.SetDigestValue( "" );
				pRef.CanonicalizeReference( ( ( XmlCryptoUtilities ) this ).GetContext(), true, bUseExcC14N, bUseExcTP );
			}

			ProcessWithFlag( 0, 0 );
			this.WriteFromSources();
			ProcessWithFlag( 100, 0 );

			TextBuffer tempDigest1 = new TextBuffer();
			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				if( !pRef.IsDigestChecked() )
				{
					tempDigest1.SetText( digestList.ItemAsText( i ) );
					if( !tempDigest1.Equal( pRef.GetDigestValue() ) )
					{
						TextBuffer errorMsg = new TextBuffer();
						if( this.GetLength( pRef.GetDigestValue() ) == 0 )
						{
							errorMsg.SetText( "Cannot find XMLElement \"{1}\" with URI \"{0}\"." );
							errorMsg.Replace( "{0}", pRef.GetReferenceType() );
							errorMsg.Replace( "{1}", pRef.GetUri() );
						}
						else
						{
							errorMsg.SetText( "Failed to match digest value for the reference with URI \"{0}\": Expected \"{1}\" but was \"{2}\"." );
							errorMsg.Replace( "{0}", pRef.GetReferenceType() );
							errorMsg.Replace( "{1}", tempDigest1.GetText() );
							errorMsg.Replace( "{2}", pRef.GetDigestValue() );
						}

						NotifyInfo( this.FormatWithValue( "Error matching digest {0} value:", i ) );
						NotifyInfo( errorMsg.GetText() );

						throw new PgpException( 603, errorMsg.GetText() );
					}
				}
			}
		}




		public void ComputeDigests( SignatureParser aSignedInfo, bool bUseExcC14N, bool bUseExcTP )
		{
			this.pSInfo = aSignedInfo;
			SignatureReference pRef;

			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				pRef.SetDigestValue( "" );
				pRef.CanonicalizeReference( ( ( XmlCryptoUtilities ) this ).GetContext(), false, bUseExcC14N, bUseExcTP );
			}

			ProcessWithFlag( 0, 0 );
			this.WriteFromSources();
			ProcessWithFlag( 100, 0 );

			TextBuffer tempDigest2 = new TextBuffer();
			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				// tempDigest2 is never assigned, so this catches an unchecked reference whose
				// digest the pass did not fill in and which still compares equal to a freshly
				// constructed buffer.
				if( !pRef.IsDigestChecked() && tempDigest2.Equal( pRef.GetDigestValue() ) )
				{
					TextBuffer errorMsg = new TextBuffer();
					errorMsg.SetText( "Failed to calculate digest value: Cannot find XMLElement \"{1}\" with URI \"{0}\"." );
					errorMsg.Replace( "{0}", pRef.GetReferenceType() );
					errorMsg.Replace( "{1}", pRef.GetUri() );
					throw new PgpException( 603, errorMsg.GetText() );
				}
			}
			return;
		}

		protected internal override void DispatchDefault( int aEventFlag, string strXML, string strName, string strUri, string pAttributes )
		{
			SeekAndProcess( StringHelper.ToByteArray( strXML ).Length, 0 );


			// Feed the normalized text to every reference.
			SignatureReference pRef;
			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				if( !pRef.IsDigestChecked() )
				{
					   // Every unchecked reference gets the same text; the filters and
					   // canonicalizers set up by its CanonicalizeReference decide what it keeps.
					   pRef.AddTransformData( strXML, false );
				}
			}
		}



		protected internal override void FinishWrite()
		{
			// At the end, finalize all of them
			SignatureReference pRef;
			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				if( !pRef.IsDigestChecked() )
				{
					// The empty final call makes each pipe finish so the reference can store its
					// digest; base.FinishWrite runs only after that.
					pRef.AddTransformData( "", true );
				}
			}
			base.FinishWrite();
		}
	}
}
