/*
 * Base class for packets and subpackets. It keeps an encoded body in m_body and a three-state flag
 * telling whether the body is current, stale, or still waiting to be decoded. Subclasses supply
 * ReadBody and WriteBody: GetBody re-encodes a dirty object, EnsureParsed decodes a body given by
 * SetBody, and both then mark it clean. ReadBody code walks m_body with the shared position cursor
 * through the Read helpers, which call EnsureAvailable and throw 105 when the body is too short.
 * The static Write helpers append to a caller's buffer, and further static helpers encode and
 * decode length headers and build text descriptions.
 */
using System;

namespace Ixvazo
{
    class Packet : AtomBase
    {
        /**
        * Packet Type Tags.
        *
        */
        protected internal const int TagNone  = 0;
        protected internal const int PartialLengthLimit = 254;
        /// <summary>
        /// Masks a byte to 0..255 before it is used as an int, so 0xF1 reads as 241 rather than
        /// -15.
        /// </summary>
        protected internal const int ByteMask  = 255;

        /*
        * Packet states
        */
        private const int STATE_CLEAN  = 0X00;
        /// <summary>
        /// Dirty means the fields changed and GetBody must rebuild m_body. Needs-decode means
        /// m_body holds bytes from SetBody that the fields have not been read from yet. Only one
        /// state holds at a time, stored in m_flag.
        /// </summary>
        private const int STATE_DIRTY  = 0X01;
        private const int STATE_NEEDS_DECODE  = 0X02;

        /*
        * The current reading position in packet.
        */
        protected internal int position;

        // a flag records if it is a new format packet or not
        private bool m_new_format;

        private int m_tag;	// packet's tag id
        private int m_flag;	// clean/dirty/needs-decode state

        // sub-packet flags
        private bool m_is_subpacket;
        private bool m_critical;

        protected internal TextBuffer  textBuffer    = new TextBuffer();	// output buffer for descriptions
        private TextBuffer  m_body        = new TextBuffer();	// packet body buffer

        // constructor
        public Packet()
        {
            // The new packet format is the default until SetNewFormat changes it.
            m_new_format = true;
            m_tag = TagNone;
            m_body.Reset();
            m_flag = STATE_CLEAN;
            position = 0;
            m_is_subpacket = false;
            m_critical = false;
        }

        /*
        * Set tag
        */
        public void SetTag( int iTag )
        {
            m_tag = iTag;
            // Changing the tag makes the body stale, so it is rebuilt on the next GetBody,
            // unless a supplied body is still waiting to be decoded.
            if ( !this.IsNeedingDecode() )
            {
                m_flag = STATE_DIRTY;
            }
        }

        /*
        * Set sub-packet tag
        */
        public void SetSubpacketTag( int iTag, bool bCritical )
        {
            // The subpacket flags are set before SetTag marks the body stale.
            m_critical = bCritical;
            m_is_subpacket = true;
            SetTag( iTag );
        }

        /*
        * Get the encoded packet body, encode it first if needed
        */
        public byte [] GetBody()
        {
            // The body is rebuilt from the fields only when dirty; a clean or not-yet-decoded
            // object returns its stored bytes unchanged.
            if ( this.IsDirty() )
            {
                m_body.Reset();
                this.WriteBody( m_body );
                MarkClean();
            }

            return m_body.GetBytes();
        }

        /*
        * get length for encoded packet body
        */
        public int GetBodyLength()
        {
            // GetBody runs first so the length is that of the current encoding.
            this.GetBody();
            return m_body.GetLength();
        }

        /*
        * Set the encoded packet body, it will be decoded on demand
        */
        public void SetBody( byte [] buf, int iLength )
        {
            // The bytes are stored as given; fields are read from them only when a subclass getter
            // calls EnsureParsed.
            m_body.Set( buf, iLength );
            this.MarkNeedsDecode();
        }

        /*
        * Query new format flag
        */
        public bool IsNewFormat()
        {
            return m_new_format;
        }

        /*
        * set new format flag
        */
        public void SetNewFormat( bool bNewFormat )
        {
            m_new_format = bNewFormat;
        }

        /*
        * get tag id
        */
        public int GetTag()
        {
            return m_tag;
        }

        /*
        * get sub-packet flag
        */
        public bool IsSubpacket()
        {
            return m_is_subpacket;
        }

        // critical flag of sub-packet
        public bool IsCritical()
        {
            return m_critical;
        }

        public virtual bool IsStreaming()
        {
            return false;
        }

        /*
        * reset the object, clean flag will be set.
        */
        public void ResetBuffer()
        {
            // Leaves an empty body marked clean, so GetBody returns nothing until a setter marks
            // the object dirty again.
            m_body.Reset();
            MarkClean();
            ResetPosition();
        }

        protected internal virtual void ReadBody()
        {
        }

        protected internal virtual void WriteBody( TextBuffer buffer )
        {
        }

        /*
        * decode the body if needed
        */
        protected internal void EnsureParsed()
        {
            // The cursor is reset so ReadBody starts at the first octet, and the object is marked
            // clean so later getters do not decode again.
            if ( this.IsNeedingDecode() )
            {
                ResetPosition();
                ReadBody();
                MarkClean();
            }
        }

        /*
        * mark this object is just modified
        */
        protected internal void MarkNeedsEncode()
        {
            // The old body is discarded at once, and GetBody produces the new one on demand.
            m_body.Reset();
            m_flag = STATE_DIRTY;
        }

        /*
        * mark this object as parsable
        */
        protected internal void MarkNeedsDecode()
        {
            m_flag = STATE_NEEDS_DECODE;
        }

        /*
        * mark this object as completed
        */
        protected internal void MarkClean()
        {
            m_flag = STATE_CLEAN;
        }

        /*
        * query the status of dirty
        */
        protected internal bool IsDirty()
        {
            return m_flag == STATE_DIRTY;
        }

        /*
        * query whether the body needs decoding
        */
        protected internal bool IsNeedingDecode()
        {
            return m_flag == STATE_NEEDS_DECODE;
        }

        /*
        * get position
        */
        protected internal int GetPosition()
        {
            return position;
        }

        /*
        * reset the reading position
        */
        protected internal void ResetPosition()
        {
            position = 0;
        }

        /**
        * Query available bytes in buffer
        */
        protected internal bool HasMoreData()
        {
            return position < m_body.GetLength();
        }

        /**
        * Get an integer from buffer
        * @param iByteLen length of integer
        * @return the integer value
        */
        protected internal int ReadOctets( int iByteLen )
        {
            // Only widths of 1 to 4 octets fit an int; any other width throws 105.
            if ( iByteLen < 1 || iByteLen > 4 )
            {
                throw new PgpException( 105, PgpCryptoHelper.GetErrorDescription( 105 ) );
            }

            EnsureAvailable( iByteLen );

            // A single octet is masked to 0..255, and wider values are assembled by
            // ReadPackedInteger. The cursor then moves past the octets read.
            int value = ( iByteLen==1 ) ? ( m_body.GetBytes()[position] & ByteMask ) :
                PgpCryptoHelper.ReadPackedInteger( m_body.GetBytes(), position, iByteLen );
            position += iByteLen;

            return value;
        }

        protected internal static void WriteOctets( TextBuffer buffer, int iValue, int iLen )
        {
            if ( iLen<1 || iLen>4 )
            {
                throw new PgpException( 106, PgpCryptoHelper.GetErrorDescription( 106 ) );
            }

            if ( iLen == 1 )
            {
                // Only the low 8 bits are kept, so 0x1FF is written as 0xFF.
                buffer.Append( ( byte )( iValue&ByteMask ) );
            }
            else
            {
                PgpCryptoHelper.AppendLongBigEndian(buffer, ( long )iValue, iLen);
            }
        }

        /**
        * Get time elapsed since epoch
        * @return long the time in millisec
        */
        protected internal long ReadTimestamp()
        {
            EnsureAvailable( 4 );
            long value = PgpCryptoHelper.ReadPackedInteger( m_body.GetBytes(), position, 4 );
            position += 4;

            // Stored seconds become milliseconds: 60 becomes 60000.
            return value * 1000;
        }

        protected internal static void WriteTimestamp( TextBuffer buffer, long lValue )
        {
            // Milliseconds are truncated to whole seconds, so 1999 ms is written as 1 and reads
            // back as 1000.
            WriteOctets( buffer, ( int )( lValue / 1000 ), 4 );
        }

        /**
        * Get length-prefixed data
        * @param ouid the destination of the data
        */
        protected internal void ReadLengthPrefixed( TextBuffer ouid )
        {
            EnsureAvailable( 1 );
            // The length is one octet, so at most 255 bytes follow it.
            int uid_len = ReadOctets( 1 );

            EnsureAvailable( uid_len );
            ouid.Append( m_body.BytesFrom( position ), uid_len );
            position += uid_len;
        }

        protected internal static void WriteLengthPrefixed( TextBuffer buffer, byte[] bData )
        {
            if ( bData == null || bData.Length==0 )
            {
                throw new PgpException(106, PgpCryptoHelper.GetErrorDescription(106));
            }

            int uid_len = bData.Length;
            // The length is written as one octet; null or empty data has already thrown 106.
            WriteOctets( buffer, uid_len, 1 );
            buffer.Append( bData, uid_len );
        }

        protected internal void ReadMpi( TextBuffer z )
        {
            this.ReadMpiValue( z, true );
        }

        protected internal void ReadMpiValue( TextBuffer z, bool bStripZeros )
        {
            EnsureAvailable( 2 );

            // The two-octet bit count is rounded up to whole bytes: 2048 bits give 256 bytes, and
            // 9 bits give 2.
            int uByteLen = ( ReadOctets(2) + 7 )/8;
            EnsureAvailable( uByteLen );
            TextBuffer mpi = new TextBuffer();

            mpi.Set( m_body.BytesFrom( position ), uByteLen );
            // With bStripZeros set, leading zero bytes are dropped from the copy, but the cursor
            // still advances by the full declared length.
            while ( bStripZeros && ( mpi.GetLength() > 0 && mpi.GetBytes()[0] == 0 ) )
            {
                mpi.ConsumeBytes( 1 );
            }
            z.Append( mpi.GetBytes(), mpi.GetLength() );
            position += uByteLen;
        }

        protected internal static void WriteBitLength( TextBuffer buffer, byte[] bData, int iByteLen )
        {
            if ( bData==null )
            {
                throw new PgpException(106, PgpCryptoHelper.GetErrorDescription(106));
            }

            // Counts bits from the highest set bit. Starting at iByteLen*8, one is subtracted for
            // each clear bit tested, from index 7 down in each octet, until a set bit is found.
            // For {0x01, 0xFF} this gives 16 - 7 = 9, and all-zero data gives 0.
            int bit_count = iByteLen*8;
            for ( int index = 0, done=-1; done<0 && index<iByteLen; index++ )
            {
                done = 7;
                while ( done>=0 )
                {
                    if ( PgpCryptoHelper.IsBitSet( bData[index], done ) )
                    {
                        break;
                    }
                    done --;
                    bit_count --;
                }
            }
            WriteOctets( buffer, bit_count, 2 );
        }

        protected internal static void WriteMpi( TextBuffer buffer, byte[] bData, int iByteLen )
        {
            if ( bData==null )
            {
                throw new PgpException(106, PgpCryptoHelper.GetErrorDescription(106));
            }

            int bit_count = iByteLen*8;
            int index = 0;
            for ( int done=-1; done<0 && index<iByteLen; index++ )
            {
                done = 7;
                while ( done>=0 )
                {
                    if ( PgpCryptoHelper.IsBitSet( bData[index], done ) )
                    {
                        break;
                    }
                    done --;
                    bit_count --;
                }
            }

            WriteOctets( buffer, bit_count, 2 );

            // skip leading zero octets
            index --;
            // The for loop increments index once more after the set bit is found, so index is
            // stepped back to that octet. For {0x00, 0x80}, index ends at 2 and becomes 1, so only
            // 0x80 is appended after a bit count of 8.
            buffer.Append( StringHelper.SubArray( bData, index, iByteLen-index ) );
        }

        protected internal void CopyOctets( TextBuffer buffer, int iByteLen )
        {
            // A negative length means everything from the cursor to the end of the body.
            if ( iByteLen < 0 )
            {
                iByteLen = m_body.GetLength() - position;
            }

            EnsureAvailable( iByteLen );
            buffer.Append( m_body.BytesFrom( position ),iByteLen );
            position += iByteLen;
        }

        protected internal void AppendOctets( TextBuffer buffer, int iByteLen )
        {
            if ( iByteLen < 0 )
            {
                iByteLen = m_body.GetLength() - position;
            }

            EnsureAvailable( iByteLen );
            // Uses the same range rule as CopyOctets, but the bytes go through AppendEncodedBytes
            // instead of a plain copy.
            PgpCryptoHelper.AppendEncodedBytes( buffer, m_body.GetBytes(), position, iByteLen );
            position += iByteLen;
        }

        protected internal static void WriteString( TextBuffer buffer, String sVal )
        {
            PgpCryptoHelper.AppendStringBytes( buffer, sVal );
        }

        protected internal void ReadKeyId( TextBuffer buffer )
        {
            // Key ids are always read as 8 octets.
            this.CopyOctets( buffer, 8 );
        }

        protected internal static void WriteKeyId( TextBuffer buffer, byte [] bKeyId, int iKeyIdLen )
        {
            if ( bKeyId==null || iKeyIdLen!=8 )
            {
                throw new PgpException( 106, PgpCryptoHelper.GetErrorDescription( 106 ) );
            }

            buffer.Append( bKeyId, iKeyIdLen );
        }

        protected internal void ReadField( S2kSpecifier buffer )
        {
            EnsureAvailable(2);
            // At least two octets must remain; the cursor then advances by the count Parse
            // returns.
            position += buffer.Parse(m_body.GetBytes(), position);
        }

        protected internal static void WriteField( TextBuffer buffer, S2kSpecifier nts )
        {
            if ( nts==null)
            {
                throw new PgpException( 106, PgpCryptoHelper.GetErrorDescription( 106 ) );
            }

            nts.Write(buffer);
        }

        protected internal void EnsureAvailable( int iByteLength )
        {
            if ( position+iByteLength > m_body.GetLength() )
            {
                throw new PgpException( 105, PgpCryptoHelper.GetErrorDescription( 105 ) );
            }
        }

        public static void WritePackets(TextBuffer buffer, ObjectList ss, bool bHumanReadable)
        {
            for (int i = 0; ss != null && i < ss.Size(); i++)
            {
                Packet tSub = (Packet)ss.Get(i);
                // bHumanReadable selects each packet's ToString, which subclasses override;
                // otherwise the short Describe line is used.
                buffer.Append((bHumanReadable) ? tSub.ToString() : tSub.Describe());
                buffer.Append("\r\n");
            }
        }

        public static bool IsPartialLengthHeader(byte b)
        {
            int opt = (b & ByteMask);
            // True for first length octets 224 through 254; 255 marks the five-octet form instead.
            return (opt > 223 && opt < ByteMask);
        }

        /*
        * return -1 if exception
        */
        public static int GetPacketLength( byte [] bPacket, bool bNewFormat, bool bHeaderOnly )
        {
            // In new format, bPacket[0] is the first length octet. With bHeaderOnly the result is
            // how many further length octets follow it; otherwise it is the decoded length.
            int iFirst = bPacket[0] & ByteMask;
            if ( bNewFormat )
            {
                if ( IsPartialLengthHeader( bPacket[0] ) )
                {
                    if ( !bHeaderOnly )
                    {
                        // The partial length is a power of two taken from the low 5 bits: 0xF1
                        // (241) gives 1 << 17 = 131072.
                        return (1 << (iFirst & 0x1f));
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if ( iFirst>=192 && iFirst <= 223)
                {
                    // two octet
                    if ( !bHeaderOnly )
                    {
                        // Two-octet form: a first octet of 0xC5 and a second of 0x10 give ((197 -
                        // 192) << 8) + 16 + 192 = 1488.
                        return ( ( iFirst - 192 )<<8 ) + ( bPacket[1] & ByteMask ) + 192;
                    }
                    else
                    {
                        return ( 1 );
                    }
                }
                else if ( iFirst == ByteMask )
                {
                    // five octet
                    if ( !bHeaderOnly )
                    {
                        // Five-octet form: the four octets after the 255 marker hold the length.
                        return ( PgpCryptoHelper.ReadPackedInteger( bPacket, 1, 4 ) );
                    }
                    else
                    {
                        return ( 4 );
                    }
                }
                else
                {
                    // one octet
                    if ( !bHeaderOnly )
                    {
                        // Values below 192 are the length themselves.
                        return ( iFirst );
                    }
                    else
                    {
                        return ( 0 );
                    }
                }
            }
            else
            {
                // old format packet
                int iTmpLen = ( iFirst & ByteMask ) & 0x03;
                // In old format, the low two bits of bPacket[0] select 1, 2 or 4 length octets for
                // the values 0, 1 and 2, read from bPacket[1] on.
                if ( iTmpLen < 3 )
                {
                    iTmpLen += (iTmpLen == 2 ? 2 : 1);
                    if ( !bHeaderOnly )
                    {
                        return ( PgpCryptoHelper.ReadPackedInteger( bPacket, 1, iTmpLen ) );
                    }
                    else
                    {
                        return ( iTmpLen );
                    }
                }
                else
                {
                    // The value 3 selects no length octets in this scheme and is reported as -1.
                    return ( -1 );
                }
            }
        }

        public static void WriteHeaderLength( TextBuffer buffer, int iPLen, bool bNewFormat )
        {
            // For new-format lengths of 131072 or more, only the partial header 0xF1 is written,
            // announcing a 131072-byte chunk; any remaining bytes need further length headers.
            if ( bNewFormat && iPLen>=131072 )
            {
                buffer.Append( ( byte )0xf1 );
                return;
            }

            // 8383 is the largest two-octet length; larger values use 0xFF followed by four
            // octets.
            if ( iPLen > 8383 )
            {
                // use five octets length form
                buffer.Append((byte)ByteMask);
                PgpCryptoHelper.AppendLongBigEndian(buffer, ( long )iPLen, 4);
                return;
            }
            else if ( iPLen >= 192 )
            {
                // use two octets length form
                int iTemp = iPLen - 192;
                // This is the inverse of the decoding above: 1488 gives 1296, written as 197
                // (0xC5) and 16 (0x10).
                buffer.Append( ( byte )( ( iTemp>>8 ) + 192 ) );
                buffer.Append( ( byte )( iTemp&ByteMask ) );
                return;
            }
            else
            {
                // one octet length form
                buffer.Append( ( byte )( iPLen & ByteMask ) );
                return;
            }
        }

        protected internal static void WriteNamedList( String sTitle, ObjectList ss, TextBuffer buffer )
        {
            if ( ss != null && ss.Size() > 0 )
            {
                buffer.Append("\r\n\t");
                buffer.Append( sTitle );
                buffer.Append(": ");

                for ( int i = 0; i < ss.Size(); i ++ )
                {
                    Packet tSub = (Packet)ss.Get(i);
                    buffer.Append("\r\n\t\t");
                    buffer.Append(tSub.ToString());
                }
            }
        }

        public String Describe()
        {
            TextBuffer sbTmp = new TextBuffer();
            // GetBody encodes first, so the reported length matches the current field values.
            sbTmp.Set( this.GetBody(), GetBodyLength() );

            // textBuffer is shared with subclass ToString methods, which call this through
            // base.ToString and append after the line written here.
            this.textBuffer.Reset();
            this.textBuffer.Set((this.m_is_subpacket)?"subpacket type:\t":"packet tag:\t");
            this.textBuffer.Append(m_tag);
            this.textBuffer.Append(",\t");
            if (this.m_is_subpacket)
            {
                this.textBuffer.Append("critical:\t");
                this.textBuffer.Append(this.m_critical?"True":"False");
                this.textBuffer.Append(",\t");
            }

            this.textBuffer.Append((this.m_is_subpacket)?PgpCryptoHelper.DescribeSubpacketType(m_tag):PgpCryptoHelper.DescribePacketTag(m_tag));
            this.textBuffer.Append(",\tlen: ");
            this.textBuffer.Append(sbTmp.GetLength());

            return this.textBuffer.GetString();
        }

        public override String ToString()
        {
            return Describe();
        }
    }
}
