/*
 * Holds an in-memory OpenPGP keyring as a list of PgpKeyManager entries and moves it between
 * files, byte arrays and newly generated keys. Loading clears the list and reads raw bytes. If the
 * first byte calls for it, the bytes are unwrapped from ASCII armor; they are then parsed into
 * TransferableKey packets, and each packet is filed under the entry whose fingerprint matches, so
 * the public and secret halves of one key end up together. Imports go through a temporary
 * KeyringManager or a single PgpKeyManager and are merged by primary user id, while saving
 * collects public and/or secret rings and exports them. Progress text and key-state changes go to
 * the optional PgpPacketHandler listener and are dropped when none is set.
 */
using System;
using System.IO;

namespace Ixvazo
{
    class KeyringManager : AtomBase
    {
        
        /// <summary>
        /// Bit flags choosing which halves of each key to write. UpdateKeyring and GetKeyRingData
        /// test them with &amp;, so KEY_PUB | KEY_SEC (3) selects both rings; Add builds the flags
        /// passed to MergeKeyRings from them.
        /// </summary>
        private const int    KEY_PUB = 0x00000001;
        private const int    KEY_SEC = 0x00000002;

        /// <summary>
        /// Public-key algorithm ids that CreateKey compares against. ECDSA and EdDSA primary keys
        /// get a curve check, and an ECDH, ECDSA or EdDSA subkey gets a curve id resolved.
        /// </summary>
        private const byte   PUBLIC_KEY_ALGORITHM_ECDH = 18;
        private const byte   PUBLIC_KEY_ALGORITHM_ECDSA = 19;
        private const byte   PUBLIC_KEY_ALGORITHM_EDDSA = 22;

        /// <summary>
        /// Optional receiver for all log output and key-state notifications; while it is null,
        /// Debug, Print, Warn and KeyState do nothing.
        /// </summary>
        private PgpPacketHandler     m_logger = null;
        /// <summary>
        /// Passed to TransferableKey.ParseKeyRing each time Add(TextBuffer) parses data, so
        /// changing it affects only loads and imports made afterwards.
        /// </summary>
        private bool m_is_strict = false;

        private ObjectList m_keys = new ObjectList(); // contain valid PgpKeyManager objects only
        /// <summary>
        /// Reused by ToString, which resets it on every call, so the returned string is rebuilt
        /// from the current keys each time.
        /// </summary>
        private TextBuffer m_sb = new TextBuffer(); // class-level String Builder

        // constructor
        internal KeyringManager()
        {
            m_logger = null;
            m_is_strict = false;
            ClearKeys();
        }

        /*
        * Load keyring from files
        */
        public void LoadKeyFiles( String sFullPath, String sPubFileName, String sSecFileName )
        {
            TextBuffer sbPath = new TextBuffer();
            TextBuffer sbData = new TextBuffer();
            TextBuffer sbInfo = new TextBuffer();

            sbInfo.Append( "Starting to load keys from \"" );
            sbInfo.Append( sFullPath );
            sbInfo.Append( "\", secret key file name \"" );
            sbInfo.Append( sSecFileName );
            sbInfo.Append( "\", public key file name \"" );
            sbInfo.Append( sPubFileName );
            sbInfo.Append( "\"" );
            Debug( sbInfo.GetString() );

            // Each load replaces the keyring rather than adding to it; keys loaded earlier are
            // dropped before any file is read.
            ClearKeys(); // reset keyring
            // When IsBlankOrFilePath holds, public and secret keys come from two files resolved
            // against sFullPath; otherwise sFullPath itself is read as one keyring holding both.
            if ( PgpCryptoHelper.IsBlankOrFilePath( sFullPath, sPubFileName, sSecFileName ) )
            {
                // load public keys and secret keys from separate files
                PgpCryptoHelper.ResolveFilePath( sFullPath, sPubFileName, sbPath );
                // A file is read only when its resolved path passes IsValidPathFormat and
                // IsFilePath reports false for it. Otherwise the skip is only logged and no
                // exception is raised.
                if ( PgpCryptoHelper.IsValidPathFormat( sbPath.GetString() ) && !PgpCryptoHelper.IsFilePath( sbPath.GetString() ) )
                {
                    sbInfo.Set( "Starting to load all public keys from \"" );
                    sbInfo.Append( sbPath.GetString() );
                    sbInfo.Append( "\"" );
                    Debug( sbInfo.GetString() );
                    PgpCryptoHelper.ReadFileInto( sbPath.GetString(), sbData );
                    Add( sbData );
                }
                else
                {
                    sbInfo.Set( "Public keys file \"" );
                    sbInfo.Append( sbPath.GetString() );
                    sbInfo.Append( "\" not existed" );
                    Debug( sbInfo.GetString() );
                }

                // The secret file is read after the public one. Add matches packets by
                // fingerprint, so each secret ring joins the entry its public ring already
                // created.
                PgpCryptoHelper.ResolveFilePath( sFullPath, sSecFileName, sbPath );
                if ( PgpCryptoHelper.IsValidPathFormat( sbPath.GetString() ) && !PgpCryptoHelper.IsFilePath( sbPath.GetString() ) )
                {
                    sbInfo.Set( "Starting to load all secret keys from \"" );
                    sbInfo.Append( sbPath.GetString() );
                    sbInfo.Append( "\"" );
                    Debug( sbInfo.GetString() );
                    PgpCryptoHelper.ReadFileInto( sbPath.GetString(), sbData );
                    Add( sbData );
                }
                else
                {
                    sbInfo.Set( "Secret keys file \"" );
                    sbInfo.Append( sbPath.GetString() );
                    sbInfo.Append( "\" not existed" );
                    Debug( sbInfo.GetString() );
                }
            }
            else
            {
                // load all keys from keyring file
                PgpCryptoHelper.ReadFileInto( sFullPath, sbData );
                Add( sbData );
            }

            // An empty keyring is only reported through Print; callers that need keys must check
            // GetKeys themselves.
            if ( m_keys.Size() <= 0 )
            {
                Print( "No key found in keyring" );
            }
        }

        /*
        * Load keyring from data
        */
        public void LoadKeyData( byte [] pubKeyData, int iPubKeyDataLength, byte [] secKeyData, int iSecKeyDataLength )
        {
            TextBuffer sbData = new TextBuffer();

            Debug( "Starting to load keys from pubKeyData and secKeyData" );

            // Secret data is parsed before public data. Because entries are matched by
            // fingerprint, either order leaves one entry per key holding both rings.
            ClearKeys(); // reset keyring

            sbData.Set( secKeyData, iSecKeyDataLength );
            Add( sbData );
            sbData.Set( pubKeyData, iPubKeyDataLength );
            Add( sbData );
        }

        public void LoadKeyBytes( byte [] keyData, int iDataLength )
        {
            TextBuffer sbData = new TextBuffer();

            Debug( "Starting to load keys from data" );

            ClearKeys(); // reset keyring

            // All keys come from this one buffer, which may be armored or binary and may mix
            // public and secret packets.
            sbData.Set( keyData, iDataLength );
            Add( sbData );
        }

        /*
        * Get loaded PGP keys
        */
        public ObjectList GetKeys()
        {
            // Returns the live list, not a copy, so entries a caller adds or removes change this
            // keyring.
            return m_keys;
        }

        /*
        * Set call-back handler
        */
        public void SetListener( PgpPacketHandler logger )
        {
            m_logger = logger;
        }

        /*
        * Query strict flag
        */
        public bool IsStrict()
        {
            return m_is_strict;
        }

        /*
        * Set strict flag
        */
        public void SetStrict( bool bStrict )
        {
            m_is_strict = bStrict;
        }

        /*
        * Check keyring files, throw exception if none is usable
        */
        public void CheckKeyringFiles( String sFullPath, String sPubFileName, String sSecFileName )
        {
            TextBuffer sbPath = new TextBuffer();
            TextBuffer sbInfo = new TextBuffer();

            // bNotFullKeyring marks the public side (or the single keyring file) as unusable and
            // bNoSecKeyring the secret side; the check fails only when both are set.
            bool    bNotFullKeyring = false;
            bool    bNoSecKeyring = false;

            sbInfo.Append( "Starting to check keyring file \"" );
            sbInfo.Append( sFullPath );
            sbInfo.Append( "\", secret key file name \"" );
            sbInfo.Append( sSecFileName );
            sbInfo.Append( "\", public key file name \"" );
            sbInfo.Append( sPubFileName );
            sbInfo.Append( "\"" );
            Debug( sbInfo.GetString() );

            // Uses the same split-file rule as LoadKeyFiles, so a path checked here is read the
            // same way by a following load.
            if ( PgpCryptoHelper.IsBlankOrFilePath( sFullPath, sPubFileName, sSecFileName ) )
            {
                PgpCryptoHelper.ResolveFilePath( sFullPath, sPubFileName, sbPath );
                if ( !PgpCryptoHelper.IsValidPathFormat( sbPath.GetString() ) || PgpCryptoHelper.IsFilePath( sbPath.GetString() ) )
                {
                    bNotFullKeyring = true;
                }

                sbInfo.Set( "Public keys file \"" );
                sbInfo.Append( sbPath.GetString() );
                sbInfo.Append( "\" " );
                sbInfo.Append( ( bNotFullKeyring ) ? "not existed" : "OK" );
                // Per-file status goes out through Print, so a listener sees a missing file even
                // when the check passes because the other file is usable.
                Print( sbInfo.GetString() );

                PgpCryptoHelper.ResolveFilePath( sFullPath, sSecFileName, sbPath );
                if ( !PgpCryptoHelper.IsValidPathFormat( sbPath.GetString() ) || PgpCryptoHelper.IsFilePath( sbPath.GetString() ) )
                {
                    bNoSecKeyring = true;
                }
                sbInfo.Set( "Secret keys file \"" );
                sbInfo.Append( sbPath.GetString() );
                sbInfo.Append( "\" " );
                sbInfo.Append( ( bNoSecKeyring ) ? "not existed" : "OK" );
                Print( sbInfo.GetString() );
            }
            else
            {
                // multi-key file
                if ( !PgpCryptoHelper.IsValidPathFormat( sFullPath ) )
                {
                    // With a single keyring file both flags are set together, so an invalid path
                    // format is the only failure in this branch.
                    bNoSecKeyring = true;
                    bNotFullKeyring = true;
                }
            }

            // With split files the check passes if either file is usable; for example, a missing
            // secret file next to a usable public file throws nothing.
            if ( bNotFullKeyring & bNoSecKeyring )
            {
                throw new PgpException( 115, "Invalid Keyring file path" );
            }
        }

        /*
        * Save current keyring to file
        */
        public void SaveKeyring( String sFullPath, String sPubFileName, String sSecFileName )
        {
            TextBuffer sbPath = new TextBuffer();

            sbPath.Append( "Starting to save current keyring to \"" );
            sbPath.Append( sFullPath );
            sbPath.Append( "\"" );
            Debug( sbPath.GetString() );

            try
            {
                // Mirrors the load rule. In split mode public rings go to the public file and
                // secret rings to the secret file; otherwise one file receives every public and
                // every secret ring.
                if ( PgpCryptoHelper.IsBlankOrFilePath( sFullPath, sPubFileName, sSecFileName ) )
                {
                    TextBuffer sbTmp = new TextBuffer();

                    // store to separate public and secret files
                    PgpCryptoHelper.ResolveFilePath( sFullPath, sPubFileName, sbTmp );
                    UpdateKeyring( sbTmp.GetString(), KeyringManager.KEY_PUB );

                    PgpCryptoHelper.ResolveFilePath( sFullPath, sSecFileName, sbTmp );
                    UpdateKeyring( sbTmp.GetString(), KeyringManager.KEY_SEC );
                }
                else
                {
                    // store to normal keyring file
                    UpdateKeyring( sFullPath, KeyringManager.KEY_PUB | KeyringManager.KEY_SEC );
                }

                Debug( "Finished saving current keyring" );
            }
            catch ( IOException ioe )
            {
                // Only IOException is wrapped, as error 116; exceptions of other types from
                // UpdateKeyring pass through unchanged.
                throw new PgpException( 116, "Save keyring error: " + PgpException.GetDesc( ioe ) );
            }
        }

        /*
        * Import keys from specified file
        */
        public void ImportKeyFile( String sFullPath, String sPubFileName, String sSecFileName, TextBuffer sbKeyId, bool bMultiKey )
        {
            TextBuffer sbInfo = new TextBuffer();

            sbInfo.Append( "Starting to import key \"" );
            sbInfo.Append( sbKeyId.GetString() );
            sbInfo.Append( "\" from file \"" );
            sbInfo.Append( sFullPath );
            sbInfo.Append( "\", secret key file name \"" );
            sbInfo.Append( sSecFileName );
            sbInfo.Append( "\", public key file name \"" );
            sbInfo.Append( sPubFileName );
            sbInfo.Append( "\"" );
            Debug( sbInfo.GetString() );

            // An empty or "*" id with bMultiKey imports every key found in the source. Any other
            // id, or bMultiKey false, imports the single key selected by sbKeyId.
            if ( bMultiKey && ( ( sbKeyId.GetLength() == 0 ) || sbKeyId.Equal( "*" ) ) )
            {
                // A separate keyring is used because LoadKeyFiles clears the keyring it loads
                // into, which would otherwise wipe this one.
                KeyringManager tKeyring = new KeyringManager();

                // Throws 115 before anything is read when neither the public nor the secret source
                // is usable.
                tKeyring.CheckKeyringFiles( sFullPath, sPubFileName, sSecFileName );

                // import all keys from multi-key file
                tKeyring.LoadKeyFiles( sFullPath, sPubFileName, sSecFileName );

                ObjectList keys = tKeyring.GetKeys();
                for ( int i = 0; i < keys.Size(); i++ )
                {
                    PgpKeyManager tKey = (PgpKeyManager)keys.Get( i );

                    // use the id of the 1st PGP key we got for next search
                    if ( ( sbKeyId.GetLength() == 0 ) || sbKeyId.Equal( "*" ) )
                    {
                        // sbKeyId is also an output. After the first key it holds that key's
                        // fingerprint, so this test fails for every later key and the caller ends
                        // up with the first imported key's fingerprint.
                        sbKeyId.Reset();
                        tKey.WriteFingerprint( sbKeyId );
                    }
                    // Each key is merged into an entry with the same primary user id or appended
                    // as new. A revocation with no matching entry throws 114 and stops the loop,
                    // leaving keys imported before it in place.
                    Add( tKey, sbKeyId );
                }
            }
            else
            {
                PgpKeyManager tkey = new PgpKeyManager();
                // PgpKeyManager selects the key named by sbKeyId itself; if that throws, nothing
                // has been added.
                tkey.LoadFromFiles( sFullPath, sPubFileName, sSecFileName, sbKeyId.GetString() );

                Add( tkey, sbKeyId );
            }
            Debug( "Finished key importing" );
        }

        public void ImportKeyData( byte [] keyData, int iDataLength, TextBuffer sbKeyId, bool bMultiKey )
        {
            TextBuffer sbInfo = new TextBuffer();

            sbInfo.Append( "Starting to import key \"" );
            sbInfo.Append( sbKeyId.GetString() );
            sbInfo.Append( "\" from data (length = " );
            sbInfo.Append( iDataLength );
            sbInfo.Append( ")" );

            Debug( sbInfo.GetString() );

            // Uses the same selection rule as ImportKeyFile but has no file check; in multi-key
            // mode, empty data simply imports nothing.
            if ( bMultiKey && ( sbKeyId.GetLength() == 0  || sbKeyId.Equal( "*" ) ) )
            {
                // import all keys from multi-key data
                KeyringManager tKeyring = new KeyringManager();

                tKeyring.LoadKeyBytes( keyData, iDataLength );

                ObjectList keys = tKeyring.GetKeys();
                for ( int i = 0; i < keys.Size(); i++ )
                {
                    PgpKeyManager tKey = (PgpKeyManager)keys.Get( i );

                    // use the id of the 1st PGP key we got for next search
                    if ( ( sbKeyId.GetLength() == 0 ) || sbKeyId.Equal( "*" ) )
                    {
                        // As in ImportKeyFile, only the first key replaces sbKeyId with its
                        // fingerprint.
                        sbKeyId.Reset();
                        tKey.WriteFingerprint( sbKeyId );
                    }
                    Add( tKey, sbKeyId );
                }
            }
            else
            {
                PgpKeyManager tkey = new PgpKeyManager();
                tkey.LoadFromBytes( keyData, iDataLength, sbKeyId.GetString() );

                Add( tkey, sbKeyId );
            }
            Debug( "Finished key importing" );
        }

        /*
        * Delete key from keyring
        */
        public void DeleteKey( String sKeyId )
        {
            TextBuffer sbMsg = new TextBuffer();

            sbMsg.Append( "Starting to delete key \"" );
            sbMsg.Append( sKeyId );
            sbMsg.Append( "\"" );
            Debug( sbMsg.GetString() );

            // FindKey treats null or empty as "*", so an empty id deletes the first key in the
            // list.
            PgpKeyManager tKey = FindKey( sKeyId );
            if ( tKey == null )
            {
                throw new PgpException( 114, PgpCryptoHelper.GetErrorDescription( 114 ) );
            }
            // The listener is told the key state while the entry is still in the list, before it
            // is removed.
            KeyState( tKey, true, true );
            m_keys.Remove( tKey );

            Debug( "The key is deleted" );
        }

        /*
        * Create a new key and add it to the keyring
        */
        public PgpKeyManager CreateKey( String sUserId, String sPwd, int iKeyLen, int iSubKeyLen, int iUsage, String sHashAlgo,
                       String sSymAlgo, String sPublicKeyAlgo, String sEccAlgo, String sSubKeyAlgo, String sSubKeyCurve,
                       int iPubkeyEccHashAlgo, uint uValidTime, bool bIsMasterKey, bool bBackwardCompatible )
        {
            // Set only when the caller passes "RSA-LEGACY"; the key is then generated as RSA with
            // the legacy option passed to CreateKeyPair.
            bool bUseLegacyRsa = false;

            TextBuffer sbInfo = new TextBuffer();

            sbInfo.Append( "UserId: " );
            sbInfo.Append( sUserId );
            sbInfo.Append( ", KeyLength: " );
            sbInfo.Append( iKeyLen );
            sbInfo.Append( ", SubKeyLength: " );
            sbInfo.Append( iSubKeyLen );
            sbInfo.Append( ", KeyFlags: " );
            sbInfo.Append( iUsage );
            sbInfo.Append( ", Signature algorithm: " );
            sbInfo.Append( sHashAlgo );
            sbInfo.Append( ", Symmetric algorithm: " );
            sbInfo.Append( sSymAlgo );
            sbInfo.Append( ", Public Key algorithm: " );
            sbInfo.Append( sPublicKeyAlgo );
            sbInfo.Append( iKeyLen );
            sbInfo.Append( ", ECC algorithm: " );
            sbInfo.Append( sEccAlgo );
            sbInfo.Append( ", SubKey algorithm: " );
            sbInfo.Append( sSubKeyAlgo );
            sbInfo.Append( ", SubKey curve: " );
            sbInfo.Append( sSubKeyCurve );
            sbInfo.Append( ", Validity Time: " );
            sbInfo.Append( ( long )uValidTime );
            sbInfo.Append( " sec" );
            // The settings are printed before any validation, so a rejected request is still
            // logged. The checks then run in a fixed order and stop at the first failure: user id
            // (121), password (122), signing flag (124), hash (126), symmetric cipher (125),
            // public-key algorithm (109).
            Print( sbInfo.GetString() );

            // check userId
            if ( !PgpCryptoHelper.MatchesUserIdPattern( sUserId ) )
            {
                throw new PgpException( 121, PgpCryptoHelper.GetErrorDescription( 121 ) );
            }

            // check password
            if ( !bBackwardCompatible && PgpCryptoHelper.IsNullOrEmptyText( sPwd ) )
            {
                // An empty password is accepted only when bBackwardCompatible is true.
                throw new PgpException( 122, PgpCryptoHelper.GetErrorDescription( 122 ) );
            }

            // key flags
            if ( ( iUsage & 2 ) == 0 )
            {
                // Bit 0x02 of iUsage must be set: iUsage 0x03 passes, while 0x01 or 0x0C is
                // rejected.
                throw new PgpException( 124, "Key must support signing. " +
                    "KeyUsage flag must include 0x02." );
            }

            // check hash algorithm
            if ( !PgpCryptoHelper.ContainsByte( PgpConstants.PreferredHashAlgorithms, 7,
                PgpCryptoHelper.ParseHashAlgorithmId( sHashAlgo ) ) )
            {
                // The parsed hash id must be found by ContainsByte in PreferredHashAlgorithms,
                // with 7 passed as the count. The symmetric cipher and public-key checks follow
                // the same pattern with 8 and 5, and sbInfo is reused for each message.
                sbInfo.Set( "Unsupported hash: " );
                sbInfo.Append( sHashAlgo );
                sbInfo.Append( "." );
                throw new PgpException( 126, sbInfo.GetString() );
            }

            // check symmetric algorithm
            if ( !PgpCryptoHelper.ContainsByte( PgpConstants.PreferredSymmetricCiphers, 8,
                PgpCryptoHelper.ParseSymmetricAlgorithm( sSymAlgo ) ) )
            {
                sbInfo.Set( "Unsupported symmetric algorithm: " );
                sbInfo.Append( sSymAlgo );
                sbInfo.Append( "." );
                throw new PgpException( 125, sbInfo.GetString() );
            }

            // The name is upper-cased inside sbInfo, so "rsa-legacy" also matches. sPublicKeyAlgo
            // is then rewritten to "RSA" so the check and parsing below see an ordinary RSA name.
            sbInfo.Set( sPublicKeyAlgo );
            sbInfo.ToUpperCase();
            if ( sbInfo.Equal( "RSA-LEGACY" ) )
            {
                sPublicKeyAlgo = "RSA";
                bUseLegacyRsa = true;
            }

            // check public key algorithm
            if ( !PgpCryptoHelper.ContainsByte( PgpConstants.PublicKeyAlgorithms, 5, 
                    PgpCryptoHelper.ParsePublicKeyAlgorithm( sPublicKeyAlgo ) ) )
            {
                sbInfo.Set( "Unsupported public key algorithm: " );
                sbInfo.Append( sPublicKeyAlgo );
                sbInfo.Append( "." );
                throw new PgpException( 109, sbInfo.GetString() );
            }

            byte bPubkeyId = PgpCryptoHelper.ParsePublicKeyAlgorithm( sPublicKeyAlgo );
            // The subkey algorithm id is derived from the primary id, sSubKeyAlgo and
            // iPubkeyEccHashAlgo; the switch below uses it to decide whether a curve must be
            // resolved.
            byte bSubkeyId = PgpCryptoHelper.ResolveSubkeyAlgorithm( bPubkeyId, sSubKeyAlgo, iPubkeyEccHashAlgo );

            // Defaults for keys without ECC: a KDF value of 0 and a curve id of -1 reach
            // CreateKeyPair unchanged when no branch below applies.
            int iPubkeyEccKdfAlgo = 0;
            int iSubkeyCurveOid = -1;
            // Only ECDSA and EdDSA primary keys have their curve validated, and the value
            // ValidateCurveForAlgorithm returns becomes the KDF argument.
            if ( bPubkeyId == PUBLIC_KEY_ALGORITHM_ECDSA || bPubkeyId == PUBLIC_KEY_ALGORITHM_EDDSA )
            {
                iPubkeyEccKdfAlgo = PgpCryptoHelper.ValidateCurveForAlgorithm( bPubkeyId, sEccAlgo );
            }

            // ECDH, EdDSA and ECDSA subkeys get a curve id resolved from the primary algorithm,
            // the ECC name, the subkey algorithm and the subkey curve; other subkey algorithms
            // keep -1.
            switch ( bSubkeyId )
            {
                case PUBLIC_KEY_ALGORITHM_ECDH:
                case PUBLIC_KEY_ALGORITHM_EDDSA:
                case PUBLIC_KEY_ALGORITHM_ECDSA:
                    iSubkeyCurveOid = PgpCryptoHelper.ResolveCurveId( bPubkeyId, sEccAlgo, sSubKeyAlgo, sSubKeyCurve );
                    break;
                default:
                    break;
            }

            try
            {
                // The hash and symmetric names are parsed again here and give the same values the
                // checks above accepted.
                PgpKeyManager key = PgpKeyManager.CreateKeyPair( sUserId, sPwd, iUsage, PgpCryptoHelper.ParseHashAlgorithmId( sHashAlgo ),
                    PgpCryptoHelper.ParseSymmetricAlgorithm( sSymAlgo ),
                    bPubkeyId, iPubkeyEccKdfAlgo, bSubkeyId, iSubkeyCurveOid, iKeyLen, iSubKeyLen, uValidTime,
                    bUseLegacyRsa, bIsMasterKey );
                Debug( "The key is created" );

                // The new key is reported and appended without a duplicate check. The same object
                // is returned, so later changes to it also change the keyring entry.
                KeyState( key, true, true );
                m_keys.Add( key );

                return key;
            }
            catch ( CryptoException2 oce )
            {
                // Only CryptoException2 is wrapped, as error 124 with the caught exception passed
                // along; other failures pass through.
                throw new PgpException( oce, 124, "Cannot create key." );
            }
        }

        /**
        * clear all elements in keyring
        */
        public void ClearKeys()
        {
            m_keys.Clear();
        }

        /*
        * Save keys of the given type to file
        */
        private void UpdateKeyring( String path, int iKeyType )
        {
            TextBuffer sbData = new TextBuffer();
            TextBuffer sbInfo = new TextBuffer();

            sbInfo.Append( "Starting to save all " );
            // The log text tests 1 and 2 literally, which equal KEY_PUB and KEY_SEC; any other
            // value, such as 3, is described as both.
            sbInfo.Append( ( iKeyType == 1 ) ? "public" : ( iKeyType == 2 ) ? "secret" : "public and secret" );
            sbInfo.Append( " keys to \"" );
            sbInfo.Append( path );
            sbInfo.Append( "\"" );
            Debug( sbInfo.GetString() );

            // The whole keyring is serialized into memory first, so no file is opened if
            // collecting the rings throws.
            GetKeyRingData( iKeyType, sbData );

            // write to file
            FileOutputStream fos = null;
            // The stream is closed in finally whether or not Write succeeds. An IOException from
            // Close is ignored, so an error from opening or writing is the one that reaches
            // SaveKeyring.
            try
            {
                fos = new FileOutputStream( path );
                fos.Write( sbData.GetBytes() );
            }
            finally
            {
                if ( fos != null )
                {
                    try
                    {
                        fos.Close();
                    }
                    catch ( IOException ) { }
                }
            }
        }

        /*
        * Collect the key rings of the given type into buffer
        */
        private void GetKeyRingData( int iKeyType, TextBuffer buffer )
        {
            ObjectList subKeys = new ObjectList();
            TextBuffer sbInfo = new TextBuffer();

            // Rings are added in list order; with both flags set, each key's public ring comes
            // just before its secret ring. A key lacking the requested half is still reported to
            // the listener but adds no ring.
            for ( int i = 0; i < m_keys.Size(); i++ )
            {
                PgpKeyManager key = (PgpKeyManager)m_keys.Get( i );

                // print key info
                sbInfo.Set( "Saving key: " );
                key.WriteFingerprint( sbInfo );
                Debug( sbInfo.GetString() );

                if ( ( KEY_PUB & iKeyType ) != 0 )
                {
                    KeyState( key, true, false );
                    if ( key.HasPublicKey() )
                    {
                        subKeys.Add( key.GetPublicKeyRing() );
                    }
                }

                if ( ( KEY_SEC & iKeyType ) != 0 )
                {
                    KeyState( key, false, true );
                    if ( key.HasSecretKey() )
                    {
                        subKeys.Add( key.GetSecretKeyRing() );
                    }
                }
            }

            // write to output buffer
            TransferableKey.ExportKeys( subKeys, buffer );
        }

        /*
        * Decode key data and add the keys
        */
        private void Add( TextBuffer sbData )
        {
            // Null or empty data adds nothing, which lets loaders pass an absent half without
            // checking it first.
            if ( sbData == null || sbData.GetLength() <= 0 )
            {
                return;
            }

            // Armor is detected from the first byte alone: when IsOneOctetLength accepts it, the
            // data is decoded as ASCII armor, otherwise it is parsed as binary packets.
            if ( PgpCryptoHelper.IsOneOctetLength( sbData.GetBytes()[0] ) )
            {
                Print( "Key file is ASCII armored, starting to decode" );

                // it is in armored format
                ArmoredStream tDecoder = new ArmoredStream();
                TextBuffer sbTmp = new TextBuffer();

                // Each armored block is decoded and its payload appended to sbTmp, so several
                // blocks become one binary stream. The loop ends only once DecodeLines has
                // consumed all of sbData.
                while ( sbData.GetLength() > 0 )
                {
                    tDecoder.DecodeLines( sbData, true );

                    sbTmp.Append( tDecoder.GetPayloadBytes(), tDecoder.GetPayloadLength() );
                }
                // sbData is overwritten with the binary result, which changes the caller's buffer.
                sbData.Set( sbTmp );
            }

            // parse PGP key packet
            ObjectList container = new ObjectList();
            Print( "Starting to decode PGP keys" );
            ValueStack iFN = new ValueStack();
            // Each value ParseKeyRing pushes onto iFN is forwarded to the listener under code 117;
            // with no listener they are dropped.
            TransferableKey.ParseKeyRing( sbData.GetBytes(), sbData.GetLength(), container, m_is_strict, iFN);
            if (m_logger != null && iFN.Count() > 0)
            {
                for (int i = 0; i < iFN.Count(); i++)
                {
                    m_logger.WriteTokenCode(117, iFN.ItemAsText(i));
                }
            }

            // insert or update elements
            Print( "Starting to combine public and secret keys" );
            // The parsed packets are merged into m_keys by fingerprint in the overload below.
            Add( container );
        }

        /*
        * Add PGP keys to list
        */
        private void Add( ObjectList container )
        {
            if ( container == null || container.Size() <= 0 )
            {
                return;
            }

            TextBuffer sbInfo = new TextBuffer();
            for ( int i = 0; i < container.Size(); i++ )
            {
                TransferableKey pkt = (TransferableKey)container.Get( i );
                PgpKeyManager tKey = null;

                // A revocation packet always gets a fresh entry holding it as its public ring,
                // even when a key with the same fingerprint is already loaded.
                if ( pkt.IsRevoked() )
                {
                    Print( "Found a revocation certification" );

                    tKey = new PgpKeyManager();
                    m_keys.Add( tKey );

                    tKey.SetPublicKeyRing( pkt );
                }
                else
                {
                    sbInfo.Reset();
                    pkt.WriteFingerprint( sbInfo );
                    // Other packets are looked up by their fingerprint text through FindKey's
                    // user-id and key-id tests. The first matching entry receives the ring, and a
                    // new entry is created only when nothing matches.
                    tKey = FindKey( sbInfo.GetString() );
                    if ( tKey == null )
                    {
                        // create a new entry
                        tKey = new PgpKeyManager();
                        m_keys.Add( tKey );
                    }

                    // fill key elements
                    if ( pkt.IsSecret() )
                    {
                        // Secret and public packets fill separate slots of one entry, so a key's
                        // two halves can arrive in either order or from different sources.
                        tKey.SetSecretKeyRing( pkt );
                        KeyState( tKey, false, true );
                    }
                    else
                    {
                        tKey.SetPublicKeyRing( pkt );
                        KeyState( tKey, true, false );
                    }
                }
            }
        }

        /*
        * Add key to key list
        * 1. Remove the revocation from the found key if the key is a revocation
        * 2. Merge the public and secret rings into the found key
        * 3. Add the key if no same key is found
        */
        private void Add( PgpKeyManager key, TextBuffer sbKeyId )
        {
            // Entries are matched by the primary user id text WritePrimary produces, not by
            // fingerprint. If that text is empty, FindKey treats it as "*" and returns the first
            // key.
            TextBuffer sbUserId = new TextBuffer();
            key.WritePrimary( sbUserId );

            // find the key
            PgpKeyManager tFound = FindKey( sbUserId.GetString() );
            if ( tFound != null )
            {
                // A revocation that matches an existing entry is applied through RemoveRevocation
                // and is not added as an entry of its own.
                if ( key.IsRevocationKey() )
                {
                    tFound.RemoveRevocation( key );
                }
                else
                {
                    // iFlags records which rings were copied, so MergeKeyRings is told just those;
                    // for example, a key holding only a public ring gives KEY_PUB (1).
                    int iFlags = 0;

                    // public key
                    if ( key.HasPublicKey() )
                    {
                        iFlags |= KeyringManager.KEY_PUB;
                        tFound.SetPublicKeyRing( key.GetPublicKeyRing() );
                    }

                    // secret key
                    if ( key.HasSecretKey() )
                    {
                        iFlags |= KeyringManager.KEY_SEC;
                        tFound.SetSecretKeyRing( key.GetSecretKeyRing() );
                    }

                    tFound.MergeKeyRings( iFlags );
                }
            }
            else
            {
                if ( key.IsRevocationKey() )
                {
                    // A revocation needs a key already in the keyring; with no match it throws 114
                    // and nothing is added.
                    throw new PgpException( 114, "Cannot find the key to revoke." );
                }
                else
                {
                    m_keys.Add( key );
                }
            }
        }

        private void Debug( String s )
        {
            if ( m_logger != null )
            {
                m_logger.ProcessKeyUserId( s );
            }
        }

        private void Print( String s )
        {
            if ( m_logger != null )
            {
                m_logger.ProcessKeyFingerprint( s );
            }
        }

        private void Warn( String s )
        {
            if ( m_logger != null )
            {
                m_logger.ProcessKeyServer( s );
            }
        }

        private void KeyState( PgpKeyManager key, bool bIsPub, bool bIsSec )
        {
            if ( m_logger != null )
            {
                m_logger.ApplyKeyFlags( key, bIsPub, bIsSec );
            }
        }

        /*
        * Find the key by user id or key id, "*" or empty means the 1st key
        */
        internal PgpKeyManager FindKey( String sKeyUid )
        {
            TextBuffer sbInfo = new TextBuffer();
            sbInfo.Append( "Trying find key \"" );
            sbInfo.Append( sKeyUid );
            sbInfo.Append( "\"" );
            Debug( sbInfo.GetString() );

            // An empty keyring returns null before the "*" rule applies, so even "*" finds
            // nothing.
            if ( m_keys == null || m_keys.Size() <= 0 )
            {
                return null;
            }

            // treat the "*" key as 1st one by default
            if ( PgpCryptoHelper.IsNullOrEmptyText( sKeyUid ) )
            {
                // Null or empty ids are treated as "*" and select the first key in load order.
                sKeyUid = "*";
            }

            TextBuffer sbId = new TextBuffer();
            sbId.Set( sKeyUid );

            if ( sbId.Equal( "*" ) )
            {
                // return the 1st key
                return (PgpKeyManager)m_keys.Get( 0 );
            }

            // selected key
            for ( int i = 0; i < m_keys.Size(); i++ )
            {
                PgpKeyManager key = (PgpKeyManager)m_keys.Get( i );
                // The scan stops at the first key whose user ids or key ids match, so with
                // duplicates the earliest-loaded entry wins.
                if ( key.HasUserId( sKeyUid ) || key.HasKeyId( sKeyUid ) )
                {
                    Print( "Key is found" );
                    return key;
                }
            }

            Print( "Cannot find specified key" );
            return null;
        }

        public override String ToString()
        {
            m_sb.Reset();
            for (int i = 0; i < m_keys.Size(); i++)
            {
                PgpKeyManager tKey = (PgpKeyManager)m_keys.Get(i);
                m_sb.Append(tKey.ToString());
            }

            return m_sb.GetString();
        }
    }
}
