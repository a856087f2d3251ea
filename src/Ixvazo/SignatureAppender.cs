using System;
using Ixvazo;
using System.Security.Cryptography;


namespace Ixvazo
{
	/// <summary>
	/// Appends the Signature element to a document at the position given by an XPath.
	/// </summary>
	internal sealed class SignatureAppender : NamespaceWriter
	{
		private XmlOutputWriter document;                      // The document being written; receives the output.
		private SignatureParser signatureInfo;                     // Save vital signature information.

		private bool matched;                        // Marks whether match is successful.
		private int appendPosition;						// Indicates position of Signature element to be appended.
		private bool digestIdAttr;							// Indicates whether the argument bDigestIdAttr is true or false.
		private bool useExcC14N;							// Indicates whether the argument bUseExcC14N is true or false.

		private TextBuffer strXPath = new TextBuffer();					// The xpath which indicates the position of the Signature element to be appended.

		private CertificateManager2 retXmlDocument;				// The X509Data passed on to the signature calculation.

		private ByteBuffer3 m_customDomOutputInfo = new ByteBuffer3();

		public SignatureAppender() : 
			base( null, new object() )
		{
			matched = false;
			digestIdAttr = false;
			useExcC14N = true;
			m_customDomOutputInfo.Clear();
			appendPosition = 0;
		}

		public void AppendSignatureElement( XmlOutputWriter aDoc, string bstrXPath, int iAppendPos, bool bDigestIdAttr, bool bUseExcC14N, SignatureParser pSInfo, CertificateManager2 Xml, ByteBuffer3 customDomOutputInfo )
		{
			// Perform the append process.
			this.document = aDoc;
			retXmlDocument = Xml;
			signatureInfo = pSInfo;

			// Initialize the status value.
			matched = false;
			appendPosition = iAppendPos;
			digestIdAttr = bDigestIdAttr;
			useExcC14N = bUseExcC14N;
			m_customDomOutputInfo.AppendBytes( customDomOutputInfo.GetBytes(), customDomOutputInfo.GetLength() );

			this.ApplyConfig( bstrXPath );

			this.SetMode( 2 );

			strXPath.SetText( bstrXPath );

			// Just for debug.
			NotifyInfo( "Starting to append Signature XML element." );
			this.ParseLong( this.FormatOne( "XPath: {0}", bstrXPath ) );

			// Show the progress.
			ProcessWithFlag( 0, 0 );

			// Perform the append procedure.
			this.WriteFromSources();

			// Show the progress.
			ProcessWithFlag( 100, 0 );

			NotifyInfo( "Append of Signature XML element done." );

			if ( !matched )
			{
				throw new PgpException( ErrorReserved208, "Invalid SignatureXPath value." );
			}
		}

		protected internal override void DispatchDefault( int aEventFlag, string strXML, string strName, string strUri, string bAttrList )
		{
			SeekAndProcess( StringHelper.ToByteArray( strXML ).Length, 0 );

			if ( !matched )
			{
				if ( strXPath.GetLength() == 0 || strXPath.Equal( "/" ) )
				{
					if ( aEventFlag == 2 && GetOutputText() == 1 )
					{
						matched = true;
						this.ParseLong( "XPath found, appending signature element." );
						this.NormalizeSignatureElement();
						this.ParseLong( this.FormatOne( "Signature element: {0}", signatureInfo.signatureXml.GetText() ) );


						// Append signature element, using new xml data header
						WriteDefault( 0, signatureInfo.signatureXml.GetText() );
					}
				}
				else
				{
					if ( aEventFlag == 2 && this.IsPlatformSecurityEnabled().GetMatched() )
					{
						matched = true;
						this.ParseLong( "XPath found, appending signature element." );
						this.NormalizeSignatureElement();
						this.ParseLong( this.FormatOne( "Signature element: {0}", signatureInfo.signatureXml.GetText() ) );


						// Concate Signature element befor/after adding node.
						if ( appendPosition == 0 )
						{
							WriteDefault( 0, signatureInfo.signatureXml.GetText() );
							base.DispatchDefault( aEventFlag, strXML, strName, strUri, bAttrList );
							return;
						}
						else
						{
							if ( appendPosition == 1 )
							{
								base.DispatchDefault( aEventFlag, strXML, strName, strUri, bAttrList );
								WriteDefault( 0, signatureInfo.signatureXml.GetText() );
							}
							return;
						}
					}
				}
			}

			base.DispatchDefault( aEventFlag, strXML, strName, strUri, bAttrList );
		}

		private void NormalizeSignatureElement()
		{
			// Declare all variables.
			ValueStack pParentNameList = new ValueStack();
			TextBuffer strNamespaceXML = new TextBuffer();
			NameMap pGetParentNameSpaces = this.IsPlatformSecurityEnabled();

			this.ProcessWithFlag( 40, 0 );

			// Add all required namespace to the thread.
			this.CollectScopes( pParentNameList );
			pGetParentNameSpaces.CopyPrimaryTo( pParentNameList );
			if ( pParentNameList.Count() > 0 )
			{
				strNamespaceXML.Add( "<doc " );
				for( int i = 0; i < pParentNameList.Count(); i++ )
				{
					string strAttrPrefix = pParentNameList.ItemAsText( i );
					string strAttr = Parse( strAttrPrefix, true );
					strNamespaceXML.Add( this.FormatTwo( "{0}=\"{1}\" ", strAttrPrefix, strAttr ) );
				}
				strNamespaceXML.Add( ">" );
				strNamespaceXML.Add( signatureInfo.signatureXml.GetText() );
				strNamespaceXML.Add( "</doc>" );
			}
			else
			{
				strNamespaceXML.Add( signatureInfo.signatureXml.GetText() );
			}

			// Normalize the Signature element
			TextBuffer pNormalizeXML = new TextBuffer();
			SignatureValueCalculator signatureElementNormalizer = new SignatureValueCalculator();
			IConfigStore documentC14n = ( ( XmlCryptoUtilities ) this ).GetContext();
			bool processCommentsFlag = false;
			if ( documentC14n != null )
			{
				processCommentsFlag = documentC14n.GetValidateInput();
				documentC14n.SetValidateInput( false );
			}
			signatureElementNormalizer.SetContext( documentC14n );
			signatureElementNormalizer.CalculateSignatureValue( strNamespaceXML.GetText(), signatureInfo.canonicalizationMethod.GetText(), digestIdAttr, useExcC14N, signatureInfo.signatureMethod.GetText(),
			                              retXmlDocument, m_customDomOutputInfo, pNormalizeXML );

			signatureInfo.signatureValue.SetText( pNormalizeXML.GetText() );
			signatureInfo.GetSyncLock();

			ProcessWithFlag( 80, 0 );
			
			if ( documentC14n != null )
			{
				documentC14n.SetValidateInput( processCommentsFlag );
			}
		}

		protected internal override void FinishWrite()
		{
			base.FinishWrite();
			this.document.FinishWrite();
		}

		protected internal override void WriteDefault( int aFlag, string strXML )
		{
			this.document.WriteDefault( aFlag, strXML );
		}
	}
}
