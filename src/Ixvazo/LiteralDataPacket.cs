/*
 * Models a literal data packet that can either hold its data in memory or stream it through
 * PacketStream. Getters call EnsureParsed so a body given with SetBody is decoded lazily by
 * ReadBody, and setters call MarkNeedsEncode so WriteBody rebuilds the body when Packet.GetBody
 * next needs it. Several members hide inherited ones with new and serve packet fields:
 * GetBodyLength gives the timestamp in milliseconds, IsSubpacket the data bytes, and ReadChunk
 * stores data. FillBuffer and FlushBuffer move data between PacketStream's 128 KiB buffer and the
 * attached input or output stream.
 */
using System;

namespace Ixvazo
{
    /*
    * Literal Data Packet
    * format octet, file name length octet, file name,
    * 4 octet time stamp, file data
    */
    sealed class LiteralDataPacket : PacketStream
    {
        private const int TAG_LITERAL_DATA = 11;
        private const int FORMAT_BINARY = 98;
        private const int FORMAT_TEXT = 116;
        private const int FORMAT_UTF8 = 117;

        private int	    m_format;
        private long	m_timestamp;
        private TextBuffer	    m_sbFilename	= new TextBuffer();
        private TextBuffer	    m_sbRawData	    = new TextBuffer();

        public LiteralDataPacket()
        {
            // These defaults give a binary packet stamped with the current time and an empty name
            // and data, so WriteBody works before any setter is called.
            SetTag( TAG_LITERAL_DATA );
            m_format = FORMAT_BINARY;
            m_timestamp = PgpCryptoHelper.GetCurrentTimestamp();
        }

        public int GetFormat()
        {
            EnsureParsed();
            return m_format;
        }

        public void SetFormat( int iFormat )
        {
            if ( m_format != iFormat )
            {
                m_format = iFormat;
                MarkNeedsEncode();
            }
        }

        public String GetFileName()
        {
            EnsureParsed();
            return m_sbFilename.GetString();
        }

        public void SetFileName( String sFilename )
        {
            // An empty name always resets the buffer and marks the packet dirty; a non-empty one
            // does so only when it differs from the stored name.
            if ( PgpCryptoHelper.IsNullOrEmptyText( sFilename ) || !m_sbFilename.Equal( sFilename ) )
            {
                m_sbFilename.Set( sFilename );
                MarkNeedsEncode();
            }
        }

        /*
        * modification time
        */
        public new long GetBodyLength()
        {
            // Returns the modification time in milliseconds, as ReadTimestamp produced it or as
            // SetModificationTime stored it.
            EnsureParsed();
            return m_timestamp;
        }

        public void SetModificationTime( long lTime )
        {
            if ( m_timestamp != lTime )
            {
                m_timestamp = lTime;
                MarkNeedsEncode();
            }
        }

        /*
        * literal data
        */
        public new byte [] IsSubpacket()
        {
            EnsureParsed();
            return m_sbRawData.GetBytes();
        }

        public int GetDataLength()
        {
            EnsureParsed();
            return m_sbRawData.GetLength();
        }

        /*
        * set literal data
        */
        public new void ReadChunk( byte [] buf, int iLength )
        {
            // This hides PacketStream.ReadChunk with a data setter, which is why FillBuffer calls
            // base.ReadChunk to read from the stream.
            m_sbRawData.Set( buf, iLength );
            MarkNeedsEncode();
        }

        /*
        * query packet type
        */
        public override int GetPacketTag()
        {
            return 2;
        }

        public int GetHeaderLength(byte[] header)
        {
            // Adds 4 to the file-name length octet at header[1]; for example, a name length of 8
            // gives 12.
            return ((header[1] & 0xff) + 4);
        }

        protected internal override void WriteBody( TextBuffer buffer )
        {
            // set Format
            Packet.WriteOctets(buffer, m_format, 1);

            /* set Filename
            * the length is the length of its utf-8 data,
            * name length can be 0
            */
            if (m_sbFilename.GetLength() <= 0)
            {
                Packet.WriteOctets(buffer, 0, 1);
            }
            else
            {
                //name is present
                Packet.WriteOctets(buffer, StringHelper.GetUtf8Bytes(m_sbFilename.GetString()).Length, 1);
                // The length octet before the name counts UTF-8 bytes, not characters: "é.txt" has
                // 5 characters but is written with length 6.
                Packet.WriteString(buffer, m_sbFilename.GetString());
            }

            //set timestamp
            Packet.WriteTimestamp(buffer, m_timestamp);
            // set data
            buffer.Append(m_sbRawData.GetBytes(), m_sbRawData.GetLength());

        }

        protected internal override void ReadBody()
        {
            //set Format
            m_format = ReadOctets(1);

            //set Filename
            m_sbFilename.Reset();
            // Reads the length octet, then appends that many name bytes.
            AppendOctets( m_sbFilename, ReadOctets( 1 ) );

            //set timestamp
            m_timestamp = ReadTimestamp();

            // set data, use the rest data because literal data is at the end of the packet
            m_sbRawData.Reset();
            // -1 tells CopyOctets to take every remaining byte, since no length field precedes the
            // data.
            CopyOctets( m_sbRawData, -1 );
        }

        protected internal override void FillBuffer()
        {
            bufferPosition = 0;
            bufferCount = 0;
            int bytesRead = 0;

            // read some data
            bytesRead = base.ReadChunk( buffer, 1024 * 128 );

            // A zero or negative result from ReadChunk leaves bufferCount at 0, which
            // PacketStream.ReadByte and Read treat as end of data.
            if ( bytesRead > 0 )
            {
                bufferCount = bytesRead;
            }
        }

        protected internal override void FlushBuffer()
        {
            // On the first call, WritePayload writes the packet header ahead of this data.
            WritePayload( buffer, bufferCount );
            bufferCount = 0;
        }

        public override String ToString()
        {
            // Called for its side effect: it resets textBuffer and writes the generic description
            // line that the lines below append to.
            base.ToString();

            textBuffer.Append("\r\n\tFormat: ");
            textBuffer.Append(PgpCryptoHelper.DescribeLiteralFormat(GetFormat()));

            textBuffer.Append("\r\n\tFilename: ");
            textBuffer.Append(GetFileName());

            textBuffer.Append("\r\n\tModification Date: ");
            PgpCryptoHelper.AppendFormattedDateTime(GetBodyLength(), "dd-MMM-yyyy HH:mm:ss", textBuffer);

            textBuffer.Append("\r\n\tData: ");
            // Here IsNewFormat and GetTag are PacketStream's members, true when an input or output
            // stream is attached. Streamed data is not printed; with an input stream attached, the
            // remaining body length is shown instead.
            if (IsNewFormat() || GetTag())
            {
                textBuffer.Append("[Dynamic Data]");
                if (IsNewFormat())
                {
                    textBuffer.Append(", len = ");
                    textBuffer.Append(GetBody());
                }
            }
            else
            {
                // Text formats print the bytes as text, and every other format prints them as hex.
                if (GetFormat()==FORMAT_TEXT || GetFormat()==FORMAT_UTF8)
                {
                    PgpCryptoHelper.AppendEncodedBytes(textBuffer, IsSubpacket(), 0, GetDataLength());
                }
                else
                {
                    PgpCryptoHelper.AppendHexEncoded(IsSubpacket(), GetDataLength(), textBuffer);
                }
            }
            return textBuffer.GetString();
        }
    }
}
