/*
 * Holds one reference of a signature as text fields and owns the DigestPipe that recomputes its
 * digest. ReferenceDigester first calls CanonicalizeReference to rebuild the pipe from the
 * transform list, then feeds document text through AddTransformData. The final call stores the
 * pipe's output as the digest value. The digester feeds no data to a reference whose digestChecked
 * flag is set.
 */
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
			// Both lists are split on commas and read with the same index, so entry i of
			// inclusivePrefixes belongs to transform i.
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
				// ENVELOPED adds no canonicalizer; only on the verifying path does it add an input
				// processor for the Signature element.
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

			// A final C14N processor is always appended, forced to the exclusive flag when the
			// last listed transform is ENVELOPED. Example: transforms "ENVELOPED" while verifying
			// gives the Signature input processor, the final exclusive C14N and, since
			// bTransformed stayed false, an input processor for the whole URI.
			if( bLastIsEnveloped )
			{
				bUseExcC14N = true;
			}
			this.digestPipe.AddDefaultCanonicalProcessor( "C14N", "", bUseExcC14N, bUseExcTP, "" );
			
			// Without any non-ENVELOPED transform, the URI itself selects the input.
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

		/// <summary>
		/// When set, ReferenceDigester feeds no data to this reference and skips its digest
		/// comparison.
		/// </summary>
		private bool digestChecked = false;					// If signed hash value is stored, if so, we needn't calculate it ever more

		/// <summary>
		/// Rebuilt by each CanonicalizeReference and fed through AddTransformData.
		/// </summary>
		private DigestPipe digestPipe = new DigestPipe();


		public SignatureReference( string srUri, string srType, string srDigestAlgo, string srDigestVal, string srTransforms )
		{
			ResetDefaults();
			uri.SetText( srUri );
			referenceType.SetText( srType );
			digestMethod.SetText( srDigestAlgo );
			digestValue.SetText( srDigestVal );
			transforms.SetText( srTransforms );
		}

		public SignatureReference()
		{
			ResetDefaults();
		}

		/// <summary>
		/// Defaults: URI "/", SHA1 digest, a single C14N transform, no digest value or prefixes,
		/// and unchecked.
		/// </summary>
		public void ResetDefaults()
		{
			uri.SetText( "/" );
			referenceType.Clear();
			digestMethod.SetText( "SHA1" );
			digestValue.Clear();
			transforms.SetText( "C14N" );
			inclusivePrefixes.Clear();
			digestChecked = false;
		}

		public void AddTransformData( string v, bool bFinal )
		{
			this.digestPipe.SetFirstInput( v, bFinal );
			// The digest is written only on the final call and only when GetPosition2 reports more
			// than zero; otherwise the previous value, cleared by the digester, remains.
			if( bFinal && this.digestPipe.GetPosition2() > 0 )
			{
				// The new digest value has been calculated.
				SetDigestValue( digestPipe.GetOutput() );
			}
		}

		public string GetUri()
		{
			return ( uri.GetText() );
		}

		public string GetReferenceType()
		{
			return ( referenceType.GetText() );
		}

		public string GetDigestMethod()
		{
			return ( digestMethod.GetText() );
		}

		public string GetDigestValue()
		{
			return ( digestValue.GetText() );
		}

		public string GetCanonicalMethod()
		{
			// Return all comma split algorithm names
			return ( transforms.GetText() );
		}

		public string GetTransformData()
		{
			// Return all comma split inclusive namespace prefixes
			return ( inclusivePrefixes.GetText() );
		}

		public bool IsDigestChecked()
		{
			// Return if we have hashed and signed this signed info refernece already.
			return digestChecked;
		}

		public void SetUri( string s )
		{
			uri.SetText( s );
		}

		public void SetReferenceType( string s )
		{
			referenceType.SetText( s );
		}

		public void SetDigestMethod( string s )
		{
			digestMethod.SetText( s );
		}

		public void SetDigestValue( string s )
		{
			digestValue.SetText( s );
		}

		public void SetCanonicalMethod( string s )
		{
			transforms.SetText( s );
		}

		public void SetTransformData( string s )
		{
			inclusivePrefixes.SetText( s );
		}

		public void SetDigestChecked( bool b )
		{
			digestChecked = b;
		}

		/// <summary>
		/// The copy gets fresh defaults from the constructor, so digestChecked is false and it has
		/// its own pipe. The prefixes are copied separately because the constructor has no
		/// parameter for them.
		/// </summary>
		public object Clone()
		{
			SignatureReference s = new SignatureReference( uri.GetText(), referenceType.GetText(), digestMethod.GetText(), digestValue.GetText(), transforms.GetText() );
			s.SetTransformData( this.GetTransformData() );
			return s;
		}
	}
}
