/*
 * Groups static constants and helpers used in XML signing. These cover error, hash and format
 * codes, byte packing with length prefixes, incremental hashing, character-class checks, and file
 * helpers. Wrappers run AuthEncodingStream in a chosen mode. Each method works only on its
 * arguments, and none keeps state between calls.
 */
using System.IO;
using Ixvazo;

namespace Ixvazo
{
	/// <summary>
	/// Static helpers for hashing, encoding and error codes of the XML signature processing.
	/// </summary>
	internal sealed class XmlSignatureHelper
	{
		// Error codes.
		public const int ErrorInvalidKey = 101;
		public const int ErrorInvalidData = 102;
		public const int ErrorInvalidFormat = 103;
		public const int ErrorIoFailure = 104;
		public const int ErrorUnexpectedEnd = 105;
		public const int ErrorNotInitialized = 106;
		public const int ErrorBufferOverflow = 107;
		public const int ErrorNotSupported = 108;
		public const int ErrorTimeout = 109;
		public const int ErrorCancelled = 110;
		public const int ErrorAccessDenied = 111;
		public const int ErrorWrongLength = 112;
		public const int ErrorInvalidParameter = 113;
		public const int ErrorInvalidState = 114;
		public const int ErrorDuplicate = 115;
		public const int ErrorMismatch = 116;
		public const int ErrorOverflow = 117;
		public const int ErrorUnknownType = 118;
		public const int ErrorEmpty = 119;
		public const int ErrorIncomplete = 120;
		public const int ErrorEncoding = 121;
		public const int ErrorChecksum = 122;
		public const int ErrorUnsupportedAlgorithm = 123;
		public const int ErrorCertificate = 124;
		public const int ErrorSignature = 125;
		public const int ErrorReference = 126;
		public const int ErrorTransform = 127;
		public const int ErrorDigest = 128;
		public const int ErrorCanonicalization = 129;
		public const int ErrorKeyInfo = 130;

		/// <summary>
		/// Raised by ConvertEncoding and DecodeEncoding when MapEncodingFormat rejects the format.
		/// </summary>
		public const int ErrorUnsupportedFormat = 500;
		public const int ErrorPrivateKey = 501;
		/// <summary>
		/// Raised by DecodeBase64UrlString before any decoding.
		/// </summary>
		public const int ErrorInvalidBase64Url = 502;

		// Hash algorithms.
		public const int HashSha1 = 0;
		/// <summary>
		/// GetHashAlgorithmName maps these ids to names; any other id gives an empty string.
		/// </summary>
		public const int HashSha224 = 1;
		public const int HashSha256 = 2;
		public const int HashSha384 = 3;
		public const int HashSha512 = 4;
		public const int HashRipemd160 = 5;
		public const int HashMd2 = 6;
		public const int HashMd5 = 7;
		public const int HashMd5Sha1 = 8;

		// Encoding formats.
		public const int FormatNone = 0;
		/// <summary>
		/// FormatNone makes ConvertEncoding and DecodeEncoding copy the bytes unchanged.
		/// </summary>
		public const int FormatCompact = 1;
		public const int FormatFull = 2;
		/// <summary>
		/// 256 KiB, that is 262144 bytes, the chunk size ReadStreamInto reads at a time.
		/// </summary>
		public const int BufferSize = 1024 * 256;           // buffer size

		/// <summary>
		/// Matches the two-byte length field that AppendLengthPrefixed and ReadLengthPrefixed use,
		/// although both pass 2 directly.
		/// </summary>
		public const int LengthFieldSize = 2;
		public const int InvalidIndex = - 1;
		public const int ModeDefault = 0;
		public const int ModeFirst = 1;
		public const int ModeSecond = 2;

		public static long GetTimestampTicks()
		{
			return TimeConverter.ToUnixMillis( SyndicationDate.CreateNow().GetDateTime().Ticks );
		}

		public static void AppendLong( TextBuffer c, long bTime, int iByteCount )
		{
			// Writes bTime into exactly iByteCount bytes through StringHelper.PutBytes and appends
			// them; AppendLengthPrefixed uses a count of 2.
			byte[] buf = new byte[iByteCount];
			StringHelper.PutBytes( bTime, buf, 0, iByteCount );
			c.Append( buf );
		}


		public static int ReadIntBytes( byte[] bBuffer, int offset, int iByteCount )
		{
			return ( StringHelper.BytesToInt( bBuffer, offset, iByteCount ) );
		}

		public static void AppendInt( TextBuffer c, int val )
		{
			// Appends the bytes GenerateRandomBytes returns for val, not the bytes of val itself.
			c.Append( CryptoUtilities.GenerateRandomBytes( val ) );
		}


		/// <summary>
		/// Removes zero characters from the front one at a time. A buffer holding only zeros ends
		/// up empty, and an empty buffer is left as it is.
		/// </summary>
		public static void TrimLeadingZeros( TextBuffer c )
		{
			// strip off leading 0x0
			while(c.GetLength() > 0 && c.GetCharAt(0) == 0)
			{
				c.RemoveStart(1);
			}
		}


		/// <summary>
		/// Feeds one block to an incremental hash. Non-final blocks go to TransformBlock, and the
		/// last goes to TransformFinalBlock, after which the hash bytes are copied into
		/// strDigestVal. A CryptoException2 is rethrown wrapped in PgpException.
		/// </summary>
		public static void HashBlock( System.Security.Cryptography.HashAlgorithm aAlgorithm, byte[] strBuff, int iCount, bool bLast, TextBuffer strDigestVal )
		{
			try
			{
				if( bLast )
				{
					// Finalize the hash with the last block.
					aAlgorithm.TransformFinalBlock( strBuff, 0, iCount );
					strDigestVal.Assign( CryptoUtilities.GetHashValue( aAlgorithm ), CryptoUtilities.GetHashSize( aAlgorithm ) );
				}
				else
				{
					// Append the data without finalizing.
					aAlgorithm.TransformBlock( strBuff, 0, iCount, strBuff, 0 );
				}
			}
			catch( CryptoException2 hex )
			{
				throw new PgpException( hex );
			}
		}



		/// <summary>
		/// Returns whether a file exists at the given path.
		/// </summary>
		public static bool ParseBoolean( string strName )
		{
			FilePath pIMtload = new FilePath( strName );
			return pIMtload.Exists();
		}

		public static string GetHashAlgorithmName( int hashAlgo )
		{
			switch( hashAlgo )
			{
				case HashSha1:
					return ( "SHA1" );
				case HashSha224:
					return ( "SHA224" );
				case HashSha256:
					return ( "SHA256" );
				case HashSha384:
					return ( "SHA384" );
				case HashSha512:
					return ( "SHA512" );
				case HashRipemd160:
					return ( "RIPEMD160" );
				case HashMd2:
					return ( "MD2" );
				case HashMd5:
					return ( "MD5" );
				case HashMd5Sha1:
					return ( "MD5SHA1" );
				default:
					return ( "" );
			}
		}

		/// <summary>
		/// Writes a two-byte length followed by the data, so a 5-byte value appends 7 bytes.
		/// ReadLengthPrefixed reads this layout back.
		/// </summary>
		public static void AppendLengthPrefixed( TextBuffer prefix, TextBuffer encodedVal )
		{
			TextBuffer length = new TextBuffer();
			XmlSignatureHelper.AppendLong( length, encodedVal.GetLength(), 2 );
			prefix.Append( length.GetBytes(), length.GetLength() );
			prefix.Append( encodedVal.GetBytes(), encodedVal.GetLength() );
		}

		public static void ReadLengthPrefixed( TextBuffer value, TextBuffer pPath )
		{
			// Reads the two-byte length n and copies n bytes from offset 2. It then drops n + 2
			// bytes from value, so repeated calls walk successive fields.
			int ret = ReadIntBytes( value.GetBytes(), 0, 2 );
			pPath.Assign( value.GetBytesFrom( 2 ), ret );
			value.RemoveStart( ( ret ) + 2 );
		}

		// Encoding and Decoding
		public static void EncodeHashBytes( byte[] pIpt, int dwInputLen, TextBuffer pOpt )
		{
			pOpt.SetText( StringHelper.GetString( StringHelper.EncodeByCode( 8, pIpt, 0, dwInputLen, true ) ) );
			return;
		}

		public static void ComputeKeyedHash( byte[] bIpt, int dwInputLen, string sIpt, TextBuffer pOpt )
		{
			// Appends StringHelper.PemEncode of a copy of the first dwInputLen bytes, with sIpt as
			// its second argument.
			pOpt.Append( StringHelper.PemEncode( StringHelper.CopyRange( bIpt, 0, dwInputLen ), sIpt ) );
		}

		public static void ComputeKeyedStringHash( string pIpt, string pOpt, TextBuffer pEli )
		{
			pEli.Append( StringHelper.DecodePem( StringHelper.GetBytes( pIpt ), pOpt ) );
		}

		// Character functions
		public static bool IsAlphanumeric( char c )
		{
			// Accepts ASCII letters and digits only.
			if( c >= 'a' && c <= 'z' ||
				c >= 'A' && c <= 'Z' ||
				c >= '0' && c <= '9' )
				return true;
			return false;
		}

		public static void DecodeHex( string sIpt, TextBuffer opt )
		{
			// An odd-length input appends nothing and raises no error.
			if( sIpt.Length % 2 != 0 )
			{
				return;
			}
			opt.Append( StringHelper.DecodeText( 8, StringHelper.GetBytes( sIpt ) ) );
			return;
		}

		public static bool IsHexString( string pIpt )
		{
			// An odd length returns false before scanning, and an empty string returns true.
			if( pIpt.Length % 2 != 0 )
			{
				return false;
			}
			foreach( char c in pIpt )
			{
				if( c >= 'a' && c <= 'f' ||
					c >= 'A' && c <= 'F' ||
					c >= '0' && c <= '9' )
					continue;
				return false;
			}
			return true;
		}

		public static bool IsRawCertificate( string sIpt )
		{
			TextBuffer stemp1 = new TextBuffer();
			stemp1.SetText( sIpt );
			// Trimming and upper-casing first means text with leading whitespace or a lower-case
			// marker is still treated as the text form.
			stemp1.Trim();
			stemp1.ToUpperCase();
			if( stemp1.StartsWith( "-----BEGIN" ) )
			{
				return false;
			}
			return true;
		}

		public static System.Security.Cryptography.AsymmetricAlgorithm LoadAsymmetricKey( string aSigAlgName )
		{
			try
			{
				return CryptoUtilities.CreateAsymmetricAlgorithm( aSigAlgName );
			}
			catch( CryptoException2 aex )
			{
				// Library failures surface as PgpException with ErrorInvalidKey and the original
				// message.
				throw new PgpException( ErrorInvalidKey, aex.Message );
			}
		}

		public static void EncodeBase64Range( byte[] pIpt, int dwInputLen, int dwOutputLen, TextBuffer pOpt )
		{
			pOpt.Append( StringHelper.DecodeByCode( 8, pIpt, dwInputLen, dwOutputLen ) );
		}

		public static void DecodeCompressedString( string sIpt, TextBuffer pOpt )
		{
			byte[] temp = StringHelper.GetBytes( sIpt );
			// The two range arguments act as start offset and length, as the 0 and the array
			// length passed here show.
			DecompressBytes( temp, 0, temp.Length, pOpt );
		}
		public static void DecompressBytes( byte[] pIpt, int dwInputLen, int dwOutputLen, TextBuffer pOpt )
		{
			AuthEncodingStream pB64EnDn = new AuthEncodingStream( null, new object() );
			pB64EnDn.SetLineWrapping( false );
			pB64EnDn.SetPadding( false );
			pB64EnDn.SetDecoded( pIpt, dwInputLen, dwOutputLen );
			pB64EnDn.SetMode( 14 );
			// A PgpException during encoding is swallowed, so pOpt gets whatever the stream holds
			// afterwards.
			try
			{
				pB64EnDn.EncodeAll();
			}
			catch( PgpException )
			{
			}
			pOpt.Append( pB64EnDn.GetEncoded() );
		}

		public static void CompressString( string sIpt, TextBuffer pOpt )
		{
			byte[] temp = StringHelper.GetBytes( sIpt );
			TransformBuffer( temp, 0, temp.Length, 14, pOpt );
		}

		public static void CompressRange( byte[] pIpt, int dwInputLen, int dwOutputLen, TextBuffer pOpt )
		{
			TransformBuffer( pIpt, dwInputLen, dwOutputLen, 14, pOpt );
		}

		public static void DecodeBase64UrlString( string pIpt, TextBuffer pEli )
		{
			// Only letters, digits, '-' and '_' pass; a '=' or '+' throws ErrorInvalidBase64Url
			// before any work.
			if( XmlSignatureHelper.IsBase64UrlString( pIpt ) == false )
			{
				throw new PgpException( XmlSignatureHelper.ErrorInvalidBase64Url, "Invalid character in base64url string.");
			}
			CompressString( pIpt, pEli );
		}

		public static void EncodeBase64Text( string sIpt, TextBuffer pOpt )
		{
			byte[] temp = StringHelper.GetBytes( sIpt );
			TransformBuffer( temp, 0, temp.Length, 1, pOpt );
			return;
		}
		public static void TransformBuffer( byte[] pIpt, int dwInputLen, int dwOutputLen, int nLineLen, TextBuffer pOpt )
		{
			AuthEncodingStream pB64EnDn = new AuthEncodingStream( null, new object() );

			pB64EnDn.SetEncoded( pIpt, dwInputLen, dwOutputLen );
			// nLineLen goes straight to SetMode, receiving 14 or 1 from the callers. Decoding
			// errors are swallowed as in DecompressBytes.
			pB64EnDn.SetMode( nLineLen );

			try
			{
				pB64EnDn.DecodeAll();
			}
			catch( PgpException )
			{
			}
			pOpt.Append( pB64EnDn.GetDecoded() );
			return;
		}

		public static bool IsBase64UrlString( string pIpt )
		{
			// A null input is treated as empty and so returns true.
			foreach( char c in pIpt ?? "" )
			{
				if( !( c >= 'a' && c <= 'z' ||
					   c >= 'A' && c <= 'Z' ||
					   c >= '0' && c <= '9' ||
					   c == '-' || c == '_' ) )
				{
					return false;
				}
			}
			return true;
		}

		private static int MapEncodingFormat( int nOpt )
		{
			// Maps FormatCompact to mode 1 and FormatFull to mode 8; anything else gives -1.
			if( nOpt == 1 )
			{
				return 1;
			}
			if( nOpt == 2 )
			{
				return 8;
			}
			return -1;
		}

		public static void ConvertEncoding( ByteBuffer3 bCmrwIptHandle, int nFmt, ByteBuffer3 bCmrwOptHandle )
		{
			// FormatNone appends the input to the output unchanged, while the other formats
			// replace the output's data through SetData.
			if( nFmt == 0 )
			{
				bCmrwOptHandle.AppendBytes( bCmrwIptHandle.GetBytes(), bCmrwIptHandle.GetLength() );
				return;
			}

			// Example: nFmt 2 maps to mode 8, while nFmt 3 maps to -1 and throws
			// ErrorUnsupportedFormat. Unlike in TransformBuffer, a DecodeAll failure propagates
			// here.
			int nCmrwOpt = XmlSignatureHelper.MapEncodingFormat( nFmt );
			if( nCmrwOpt == -1 )
			{
				throw new PgpException( XmlSignatureHelper.ErrorUnsupportedFormat, "Unsupported encoding format." );
			}
			AuthEncodingStream pB64 = new AuthEncodingStream( null, new object() );
			pB64.SetEncoded( bCmrwIptHandle.GetBytes(), 0, bCmrwIptHandle.GetLength() );
			pB64.SetMode( nCmrwOpt );
			pB64.DecodeAll();
			bCmrwOptHandle.SetData( pB64.GetDecoded() );
			return;
		}

		public static void DecodeEncoding( ByteBuffer3 bCmrwIptHandle, int nFmt, ByteBuffer3 bCmrwOptHandle )
		{
			if( nFmt == 0 )
			{
				bCmrwOptHandle.AppendBytes( bCmrwIptHandle.GetBytes(), bCmrwIptHandle.GetLength() );
				return;
			}

			// Works as ConvertEncoding in the other direction: the input is set as decoded data
			// and EncodeAll runs in the mapped mode.
			int nCmrwIpt = XmlSignatureHelper.MapEncodingFormat( nFmt );
			if( nCmrwIpt == -1 )
			{
				throw new PgpException( XmlSignatureHelper.ErrorUnsupportedFormat, "Unsupported encoding format." );
			}
			AuthEncodingStream pB64 = new AuthEncodingStream( null, new object() );
			pB64.SetDecoded( bCmrwIptHandle.GetBytes(), 0, bCmrwIptHandle.GetLength() );
			pB64.SetMode( nCmrwIpt );
			pB64.EncodeAll();
			bCmrwOptHandle.SetData( pB64.GetEncoded() );
			return;
		}



		public static long ParseLongValue( string filename )
		{
			FilePath fs = new FilePath( filename );
			// Returns the file size in bytes.
			return ( fs.SizeInBytes );
		}

		public static void ReadStreamInto( ByteStream2 aOpenOnly, TextBuffer pSetDtCmrwOpt )
		{
			int iByteRead = 0;
			byte[] buf = new byte[BufferSize];

			try
			{
				// Reads chunks of up to BufferSize bytes until qk returns zero or less, appending
				// only the count read each time. An IOException becomes PgpException 104, the
				// value of ErrorIoFailure.
				while( ( iByteRead = aOpenOnly.qk( buf ) ) > 0 )
				{
					pSetDtCmrwOpt.Append( buf, iByteRead );
				}
			}
			catch( System.IO.IOException aex )
			{
				throw new PgpException( 104, "An I/O exception has occurred: " + PgpException.GetMessage( aex ) );
			}
		}
	}
}
