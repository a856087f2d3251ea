using Ixvazo;

namespace Ixvazo
{
	/// <summary>
	/// Calculates and verifies the digest values of the references of a signature.
	/// </summary>
	internal sealed class ReferenceDigester : NamespaceWriter
	{
		private SignatureParser pSInfo;	                        // Signature info.	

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
					tempDigest1.SetContent( digestList.ItemAsText( i ) );
					if( !tempDigest1.EqualTo( pRef.GetDigestValue() ) )
					{
						TextBuffer errorMsg = new TextBuffer();
						if( this.GetLength( pRef.GetDigestValue() ) == 0 )
						{
							errorMsg.SetContent( "Cannot find XMLElement \"{1}\" with URI \"{0}\"." );
							errorMsg.ReplaceAll( "{0}", pRef.GetReferenceType() );
							errorMsg.ReplaceAll( "{1}", pRef.GetUri() );
						}
						else
						{
							errorMsg.SetContent( "Failed to match digest value for the reference with URI \"{0}\": Expected \"{1}\" but was \"{2}\"." );
							errorMsg.ReplaceAll( "{0}", pRef.GetReferenceType() );
							errorMsg.ReplaceAll( "{1}", tempDigest1.ToText() );
							errorMsg.ReplaceAll( "{2}", pRef.GetDigestValue() );
						}

						NotifyInfo( this.FormatWithValue( "Error matching digest {0} value:", i ) );
						NotifyInfo( errorMsg.ToText() );

						throw new PgpException( 603, errorMsg.ToText() );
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
				if( !pRef.IsDigestChecked() && tempDigest2.EqualTo( pRef.GetDigestValue() ) )
				{
					TextBuffer errorMsg = new TextBuffer();
					errorMsg.SetContent( "Failed to calculate digest value: Cannot find XMLElement \"{1}\" with URI \"{0}\"." );
					errorMsg.ReplaceAll( "{0}", pRef.GetReferenceType() );
					errorMsg.ReplaceAll( "{1}", pRef.GetUri() );
					throw new PgpException( 603, errorMsg.ToText() );
				}
			}
			return;
		}

		protected internal override void DispatchDefault( int aEventFlag, string strXML, string strName, string strUri, string pAttributes )
		{
			SeekAndProcess( StringHelper.EncodeUtf8( strXML ).Length, 0 );


			// Feed the normalized text to every reference.
			SignatureReference pRef;
			for( int i = 0; i < this.pSInfo.references.GetCount(); i++ )
			{
				pRef = ( SignatureReference ) this.pSInfo.references.Get( i );
				if( !pRef.IsDigestChecked() )
				{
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
					pRef.AddTransformData( "", true );
				}
			}
			base.FinishWrite();
		}
	}
}
