using System;
namespace Ixvazo
{
	/// <summary>
	/// A reference of a signature: its URI, type, digest method, digest value and transforms.
	/// </summary>
	internal sealed class SignatureReference : System.ICloneable
	{
		public void CanonicalizeReference( IConfigStore aXMLEngine, bool bVerifying, bool bUseExcC14N, bool bUseExcTP )
		{
			ValueStack transformAlgoList = new ValueStack();
			ValueStack transformExcNSList = new ValueStack();
			// Prepare engines.
			this.digestPipe.CloseOpenElement();
			this.digestPipe.SetContext( aXMLEngine );
			this.digestPipe.SetByteCount( 0 );
			this.digestPipe.SetDigestMethod( this.GetDigestMethod() );

			// Initialize all the transforms
			this.digestPipe.WriteNonEmptyTokens( this.GetCanonicalMethod(), ",",transformAlgoList);
			this.digestPipe.WriteAllTokens( this.GetTransformData(), ",",transformExcNSList );

			bool bTransformed = false;
			bool bLastIsEnveloped = false;
			// Check every of the transform
			for( int i = 0; i < transformAlgoList.Count(); i++ )
			{
				if( XmlCryptoUtilities.CompareOrdinal( "ENVELOPED", transformAlgoList.ItemAsText( i ) ) )
				{
					bLastIsEnveloped = true;
					if( bVerifying )
					{
						// Trim out the Signature element.
						this.digestPipe.AddInputProcessor( "Signature", 1 );
					}
				}
				else
				{
					bLastIsEnveloped = false;
					
					bTransformed = true;
					this.digestPipe.AddDefaultCanonicalProcessor( transformAlgoList.ItemAsText( i ), GetUri(), bUseExcC14N, bUseExcTP,
					            transformExcNSList.ItemAsText( i ) );
				}
			}

			if( bLastIsEnveloped )
			{
				bUseExcC14N = true;
			}
			this.digestPipe.AddDefaultCanonicalProcessor( "C14N", "", bUseExcC14N, bUseExcTP, "" );
			
			if( !bTransformed )
			{
				// Include all.
				this.digestPipe.AddInputProcessor( this.GetUri(), 0 );
			}

			return;
		}



		private TextBuffer uri = new TextBuffer();		// uri
		private TextBuffer referenceType = new TextBuffer();		// Type
		private TextBuffer digestMethod = new TextBuffer();		// DigestMethod
		private TextBuffer digestValue = new TextBuffer();		// DigestValue
		private TextBuffer transforms = new TextBuffer();		// TransformAlgo
		private TextBuffer inclusivePrefixes = new TextBuffer();        // TransformExcTP

		private bool digestChecked = false;					// If signed hash value is stored, if so, we needn't calculate it ever more

		private DigestPipe digestPipe = new DigestPipe();


		public SignatureReference( string srUri, string srType, string srDigestAlgo, string srDigestVal, string srTransforms )
		{
			ResetDefaults();
			uri.SetContent( srUri );
			referenceType.SetContent( srType );
			digestMethod.SetContent( srDigestAlgo );
			digestValue.SetContent( srDigestVal );
			transforms.SetContent( srTransforms );
		}

		public SignatureReference()
		{
			ResetDefaults();
		}

		public void ResetDefaults()
		{
			uri.SetContent( "/" );
			referenceType.ClearContent();
			digestMethod.SetContent( "SHA1" );
			digestValue.ClearContent();
			transforms.SetContent( "C14N" );
			inclusivePrefixes.ClearContent();
			digestChecked = false;
		}

		public void AddTransformData( string v, bool bFinal )
		{
			this.digestPipe.SetFirstInput( v, bFinal );
			if( bFinal && this.digestPipe.GetPosition2() > 0 )
			{
				// The new digest value has been calculated.
				SetDigestValue( digestPipe.GetOutput() );
			}
		}

		public string GetUri()
		{
			return ( uri.ToText() );
		}

		public string GetReferenceType()
		{
			return ( referenceType.ToText() );
		}

		public string GetDigestMethod()
		{
			return ( digestMethod.ToText() );
		}

		public string GetDigestValue()
		{
			return ( digestValue.ToText() );
		}

		public string GetCanonicalMethod()
		{
			// Return all comma split algorithm names
			return ( transforms.ToText() );
		}

		public string GetTransformData()
		{
			// Return all comma split inclusive namespace prefixes
			return ( inclusivePrefixes.ToText() );
		}

		public bool IsDigestChecked()
		{
			// Return if we have hashed and signed this signed info refernece already.
			return digestChecked;
		}

		public void SetUri( string s )
		{
			uri.SetContent( s );
		}

		public void SetReferenceType( string s )
		{
			referenceType.SetContent( s );
		}

		public void SetDigestMethod( string s )
		{
			digestMethod.SetContent( s );
		}

		public void SetDigestValue( string s )
		{
			digestValue.SetContent( s );
		}

		public void SetCanonicalMethod( string s )
		{
			transforms.SetContent( s );
		}

		public void SetTransformData( string s )
		{
			inclusivePrefixes.SetContent( s );
		}

		public void SetDigestChecked( bool b )
		{
			digestChecked = b;
		}

		public object Clone()
		{
			SignatureReference s = new SignatureReference( uri.ToText(), referenceType.ToText(), digestMethod.ToText(), digestValue.ToText(), transforms.ToText() );
			s.SetTransformData( this.GetTransformData() );
			return s;
		}
	}
}
