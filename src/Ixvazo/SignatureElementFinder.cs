using System;
using Ixvazo;


namespace Ixvazo
{
	/// <summary>
	/// Finds all Signature elements of a document. Each one is captured as text, its start tag
	/// carrying the namespace and inheritable attribute declarations in scope at that point.
	/// </summary>
	internal sealed class SignatureElementFinder : NamespaceWriter
	{
		private bool bIsSignature;						// Flag shows we are inside a Signature element.
		private ValueStack SigsList = new ValueStack();               // This is another list which stores the Signature elements.
		private TextBuffer strSignature = new TextBuffer();         // The string for output text of Signatures.

		public SignatureElementFinder() : 
			base( null, new object() )
		{
		}

		public void FindSignatureElements( ValueStack aIsSigsList )
		{
			// Perform the Signature finding process.

			NotifyInfo( "Finding all signature elements." );

			// First initialize the signature list.
			strSignature.Clear();
			SigsList.Clear();
			bIsSignature = false;

			// This list will used to string return.
			aIsSigsList.Clear();

			// show the progress
			ProcessWithFlag( 0, 0 );

			// Perform the Signature finding procedure.
			this.WriteFromSources();

			// Show the progress
			ProcessWithFlag( 100, 0 );

			// Return all Signature elements, so that they can be verified later.

			NotifyInfo( this.FormatWithValue( "{0} signature elements found.", this.SigsList.Count() ) );
			for( int i = 0; i < this.SigsList.Count(); i++ )
			{
				aIsSigsList.PushString( this.SigsList.ItemAsText( i ) );

				this.ParseLong( this.FormatWithValue( "Signarue {0}:", i ) );
				this.ParseLong( this.SigsList.ItemAsText( i ) );

			}

			NotifyInfo( "Finished finding signature elements." );
		}



		protected internal override void DispatchDefault( 
			int aEventFlag, 
			string strXML, 
			string strName, 
			string strUri, 
			string bAttrList )
		{
			SeekAndProcess( StringHelper.ToByteArray( strXML ).Length, 0 );

			if ( aEventFlag == 2 && this.IsMatch( strUri, "Signature", "http://www.w3.org/2000/09/xmldsig#" ) )
			{

				bIsSignature = false;
				strSignature.Add( strXML );
				SigsList.PushString( strSignature.GetText() );
				strSignature.Clear();
				return;
			}

			// Inside a Signature element, move content into string Signatures.

			if ( bIsSignature )
			{
				strSignature.Add( strXML );
				return;
			}

			// On the Signature start tag, write it with its ancestor namespaces.

			if ( aEventFlag == 1 )
			{
				if ( this.IsMatch( strUri, "Signature", "http://www.w3.org/2000/09/xmldsig#" ) )
				{
					bIsSignature = true;

					TextBuffer strAncenstor = new TextBuffer();

					this.ParseLong( "Found Signature element, starting to normalize" );
					BuildAncestorTag( strUri, strAncenstor );
					strSignature.Add( strAncenstor.GetText() );
					this.ParseLong( "Normalize succeeded." );

					NotifyError( this.FormatOne( "Signature value with ancestor namespace: {0}", strAncenstor.GetText() ) );

					return;
				}
			}
		}



		private void BuildAncestorTag( string strSigUri, TextBuffer strXML )
		{

			// Declare all variables
			ValueStack strUriList = new ValueStack();
			ValueStack strNamespaceUriList = new ValueStack();
			ValueStack strPrefixList = new ValueStack();
			ValueStack strNamespacePrefixList = new ValueStack();

			ValueStack strAttrPrefix = new ValueStack();
			ValueStack strAttributePrefixList = new ValueStack();

			NameMap pGetParentNameSpaces = this.IsPlatformSecurityEnabled();

			// Collect the names in scope.
			pGetParentNameSpaces.CopySecondaryTo( strUriList );
			pGetParentNameSpaces.CopyPrimaryTo( strPrefixList );

			// Check inheritable attributes and namespaces.
			this.CollectScopes( strAttrPrefix );
			TextBuffer strTemp;
			for( int i = 0; i < strAttrPrefix.Count(); i++ )
			{
				strAttributePrefixList.PushString( Parse( strAttrPrefix.ItemAsText( i ), false ) );
			}

			// Resolve the values.
			strTemp = new TextBuffer();
			for( int j = 0; j < strUriList.Count(); j++ )
			{
				strTemp.Clear();
				if( pGetParentNameSpaces.TryGetSecondary( strUriList.ItemAsText( j ), strTemp ) )
				{
					strNamespaceUriList.PushString( strTemp.GetText() );
				}
				else
				{
					strNamespaceUriList.PushString( "" );
				}
			}
			for( int j = 0; j < strPrefixList.Count(); j++ )
			{
				strTemp.Clear();
				if( pGetParentNameSpaces.TryGetPrimary( strPrefixList.ItemAsText( j ), strTemp ) )
				{
					strNamespacePrefixList.PushString( strTemp.GetText() );
				}
				else
				{
					strNamespacePrefixList.PushString( "" );
				}
			}

			// Build string with namespace.
			strXML.Add( "<" );
			strXML.Add( strSigUri );
			AppendAttributes( strPrefixList, strNamespacePrefixList, strXML );
			AppendAttributes( strAttrPrefix, strAttributePrefixList, strXML );
			AppendAttributes( strUriList, strNamespaceUriList, strXML );
			strXML.Add( ">" );
			return;
		}



		private void AppendAttributes( ValueStack bNameList, ValueStack bValueList, TextBuffer strOutput )
		{

			for( int i = 0; i < bNameList.Count(); i++ )
			{
				if( !XmlCryptoUtilities.CompareOrdinal( bNameList.ItemAsText( i ), "" ) )
				{

					strOutput.Add( " " );
					strOutput.Add( bNameList.ItemAsText( i ) );
					strOutput.Add( "=\"" );
					strOutput.Add( bValueList.ItemAsText( i ) );
					strOutput.Add( "\"" );
				}
			}

			return;
		}

	}
}
