namespace Ixvazo
{
    /*
    * Packet that is read from or written to a stream
    */
    abstract class PacketStream : Packet, IReadCounter, IChunkWriter
    {
        private int		    m_odataLen;
        private bool	    m_isPartial;
        private IReadCounter		    m_instream;
        private bool	    m_headerPending;
        private IChunkWriter	    m_outstream;

        protected internal int      bufferPosition;	// data consumed
        protected internal int      bufferCount;		// buffered data

        public abstract int GetPacketTag();
        protected internal abstract void FillBuffer();
        protected internal abstract void FlushBuffer();

        protected internal byte [] buffer          = new byte[1024 * 128];

        /// <summary>
        /// For new format packets, output is held here until a full 128 KiB chunk can be sent as a
        /// partial-length body; Close writes the remainder.
        /// </summary>
        private TextBuffer		    m_sbTmp	        = new TextBuffer();  // pending partial body data

        public PacketStream()
        {
            m_odataLen = 0;
            m_isPartial = false;
            m_instream = null;
            m_headerPending = true;
            m_outstream = null;
            bufferPosition = 0;
            bufferCount = 0;
            m_sbTmp.Reset();
        }

        public override bool IsStreaming()
        {
            return true;
        }

        /*
        * Set remaining body length
        */
        public void SetRemainingLength( int iBodyLength )
        {
            // Any negative length becomes -1, meaning the length is unknown and reads aren't
            // limited.
            if ( iBodyLength < 0 )
            {
                iBodyLength = -1;
            }
            m_odataLen = iBodyLength;
        }

        /*
        * Set partial length flag
        */
        public void SetPartial(bool bIsPartial)
        {
            m_isPartial = bIsPartial;
        }

        /*
        * Set input stream
        */
        public void SetInputSource( IReadCounter inStream)
        {
            m_instream = inStream;
        }

        /*
        * Set output stream
        */
        public void SetOutputSink( IChunkWriter outStream )
        {
            m_outstream = outStream;
        }

        /*
        * Get remaining body length
        */
        protected internal new int GetBody()
        {
            return m_odataLen;
        }

        /*
        * Query partial length flag
        */
        protected internal new bool GetBodyLength()
        {
            return m_isPartial;
        }

        /*
        * Check if the packet has an input stream
        */
        protected internal new bool IsNewFormat()
        {
            return m_instream!=null;
        }

        /*
        * Check if the packet has an output stream
        */
        protected internal new bool GetTag()
        {
            return m_outstream!=null;
        }

        /*
        * Get input stream
        */
        protected internal new IReadCounter IsSubpacket()
        {
            return m_instream;
        }

        public int GetMarkLimit()
        {
            return 1;
        }

        /*
        * Read a byte, -1 means EOF
        */
        public int ReadByte()
        {
            int iRet = -1;

            if ( bufferPosition >= bufferCount )
            {
                this.FillBuffer();
                // bufferCount of 0 after a refill means end of input.
                if ( bufferCount == 0 )
                {
                    return iRet;
                }
            }
            iRet = buffer[bufferPosition++] & 0xff;
            return iRet;
        }

        /*
        * Read octets array
        *
        * @param buf buffer might hold the data
        * @return int the number of actually read octets, -1 if acquired EOF.
        */
        public int Read(byte[] buf, int iBufLen)
        {
            // The first byte is read separately so -1 is returned only when nothing at all could
            // be read.
            int iRet = this.ReadByte();
            if ( iRet == -1 )
            {
                return ( iRet );
            }
            buf[0] = ( byte )iRet;
            iRet = 1;
            iBufLen --;

            int iNumbr = 0;
            while ( iBufLen>0 )
            {
                if ( bufferPosition >= bufferCount )
                {
                    this.FillBuffer();
                    if ( bufferCount==0 )
                    {
                        return iRet;
                    }
                }
                iNumbr = iBufLen < (bufferCount - bufferPosition) ? iBufLen : (bufferCount - bufferPosition);
                PgpCryptoHelper.TransformBytes( buffer, bufferPosition, buf, iRet, iNumbr );
                iBufLen -= iNumbr;
                bufferPosition += iNumbr;
                iRet += iNumbr;
            }
            return iRet;
        }

        /*
        * Reset the reading position of the buffer
        */
        public new void IsCritical()
        {
            bufferPosition = 0;
        }

        /*
        * Write octets array to the buffer
        *
        * @param buf buffer holds the octets to be written
        * @param iBufLen the number of bytes to be written
        */
        public void Write(byte[] buf, int iBufLen)
        {
            int iOffset = 0;

            while ( iBufLen > 0 )
            {
                // A full buffer is flushed before copying more, so Write never overruns it.
                if ( bufferCount >= ( 1024 * 128 ) )
                {
                    this.Flush();
                }
                int iNumbr = PgpCryptoHelper.MinimumOf(iBufLen, ( 1024 * 128 ) - bufferCount);
                PgpCryptoHelper.TransformBytes( buf, iOffset, buffer, bufferCount, iNumbr );
                bufferCount += iNumbr;
                iOffset += iNumbr;
                iBufLen -= iNumbr;
            }
        }

        /*
        * Write a byte to the buffer
        */
        public void WriteByte(int iVal)
        {
            if ( bufferCount >= ( 1024 * 128 ) )
            {
                Flush();
            }
            buffer[bufferCount++] = ( byte )( iVal & 0xff );
        }

        /*
        * Flush this stream
        */
        public void Flush()
        {
            this.FlushBuffer();
            // Throws if no output sink was set.
            m_outstream.Flush();
        }

        /*
        * Close the stream, write out pending data
        */
        public void Close(bool bIfClose)
        {
            Flush();
            OnFinishing();

            if ( m_sbTmp.GetLength() > 0 )
            {
                TextBuffer sbHeader = new TextBuffer();
                // The last piece is sent with a definite length header, which ends a
                // partial-length sequence.
                Packet.WriteHeaderLength( sbHeader, m_sbTmp.GetLength(), false );
                m_outstream.Write( sbHeader.GetBytes(), sbHeader.GetLength() );
                m_outstream.Write( m_sbTmp.GetBytes(), m_sbTmp.GetLength() );
                m_sbTmp.Reset();
            }

            if (bIfClose)
            {
                m_outstream.Close(bIfClose);
            }
        }

        /**
        * Read body from input stream in partial or full length form
        *
        * @param buf the read data are saved in this buffer
        * @param iMaxNum MaxNum number to read
        * @return int read bytes, -1 if EOF
        */
        protected internal int ReadChunk(byte[] buf, int iMaxNum)
        {
            int iRet = -1;

            if (m_instream==null)
            {
                throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
            }

            // A partial chunk that is used up is replaced by the next chunk header before reading.
            while (GetBodyLength() && this.GetBody()==0)
            {
                this.FetchHeader();
            }

            if ( this.GetBody()>=0 )
            {
                iMaxNum = PgpCryptoHelper.MinimumOf(iMaxNum, this.GetBody());
            }
            // A remaining length of 0 with no further chunk reads as end of data.
            if ( iMaxNum<=0 )
            {
                return iRet;
            }

            // limited packet body
            iRet = m_instream.Read( buf, iMaxNum );
            if ( iRet<0 )
            {
                return iRet;
            }

            // update body length
            if ( this.GetBody()>=0 )
            {
                this.SetRemainingLength(this.GetBody()-iRet);
                // When a chunk is used up, the next header is read now so the following call knows
                // its length.
                if ( this.GetBody()==0 )
                {
                    FetchHeader();
                }
            }

            return iRet;
        }

        protected internal virtual void OnFinishing()
        {
        }

        /**
        * Write body to output stream.
        * The header is written first; new format packets are sent in
        * partial length chunks.
        *
        * @param buf the buffered data
        * @param iByteLength number of bytes to write
        */
        protected internal void WritePayload( byte [] buf, int iByteLength )
        {
            // The tag octet and any encoded header fields go out once, before the first data.
            if ( m_headerPending )
            {
                // calculate header
                TextBuffer sbHeader = new TextBuffer();
                MakeHeader( sbHeader );
                m_outstream.Write( sbHeader.GetBytes(), sbHeader.GetLength() );
                m_sbTmp.Reset();

                if ( base.IsNewFormat() )
                {
                    m_sbTmp.Append( base.GetBody(), base.GetBodyLength() );
                }
                else
                {
                    // Old format writes directly with the indeterminate-length tag set in
                    // MakeHeader, so no length header is needed.
                    m_outstream.Write( base.GetBody(), base.GetBodyLength() );
                }

                m_headerPending = false;
            }

            if ( base.IsNewFormat() )
            {
                m_sbTmp.Append( buf, iByteLength );

                // Strictly greater, so at least one byte is always kept back for the final
                // definite-length piece written by Close.
                while ( m_sbTmp.GetLength() > (1024*128) )
                {
                    TextBuffer sbTmp = new TextBuffer();
                    Packet.WriteHeaderLength( sbTmp, (1024*128), true );
                    m_outstream.Write( sbTmp.GetBytes(), sbTmp.GetLength() );
                    m_outstream.Write( m_sbTmp.GetBytes(), (1024 * 128) );

                    m_sbTmp.ConsumeBytes( 1024 * 128);
                }
                return;
            }

            m_outstream.Write( buf, iByteLength );
        }

        /*
        * Read the length header of the next partial body from input stream
        */
        private void FetchHeader()
        {
            // Chunk headers are read only for new format partial bodies with an input source.
            if ( !base.IsNewFormat() || !GetBodyLength() || !IsNewFormat() )
            {
                return;
            }

            byte [] buf = new byte[5];
            int iTemp = 0;
            iTemp = m_instream.ReadByte();
            if ( iTemp < 0 )
            {
                throw new PgpException( 105, PgpCryptoHelper.GetErrorDescription( 105 ) );
            }
            buf[0] = ( byte )iTemp;

            // The first call gives how many length octets follow; the second decodes the length
            // from them.
            int jTemp = Packet.GetPacketLength( buf, base.IsNewFormat(), true );
            for ( int k=0; k<jTemp; k++ )
            {
                iTemp = m_instream.ReadByte();
                if ( iTemp < 0 )
                {
                    throw new PgpException( 105, PgpCryptoHelper.GetErrorDescription( 105 ) );
                }
                buf[k+1] = ( byte )iTemp;
            }

            int iLen = Packet.GetPacketLength( buf, base.IsNewFormat(), false );
            this.SetRemainingLength( iLen );
            SetPartial( Packet.IsPartialLengthHeader( buf[0] ) );
        }

        /*
        * Calc the packet tag octet and plug it into buffer passed in
        */
        private void MakeHeader( TextBuffer buffer )
        {
            int iTag = 0x80;
            if ( base.IsNewFormat() )
            {
                // new packet format
                iTag |= 0x40;
                // New format keeps 6 tag bits; old format keeps 4 bits shifted left 2.
                iTag |= base.GetTag() & ( 0x3f );
                buffer.Append( ( byte )( iTag & 0xff ) );
                return;
            }

            // old packet format
            iTag |= ( base.GetTag()&( 0x0f ) )<<2;
            // Length type 3 marks an indeterminate old-format length that runs to end of input.
            iTag |= 0x3;
            buffer.Append( ( byte )( iTag & 0xff ) );
        }
    }
}
