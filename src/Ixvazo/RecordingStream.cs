/*
 * Wraps another ByteStream2 and copies each byte it hands out through ReadByte or ReadRange to a
 * LogWriter under a channel name. An optional header is written once at construction, and with no
 * LogWriter reads pass through unrecorded.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class RecordingStream
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class RecordingStream : ByteStream2
{

	//---CONSTRUCTORS---------------------

	public RecordingStream(ByteStream2 input, LogWriter writer, string name) : this(input, writer, name, null, true)
	{
	}
	
	/// <summary>
	/// A null name becomes an empty channel. The three-argument constructor passes no header and
	/// true for closeInput.
	/// </summary>
	public RecordingStream(ByteStream2 input, LogWriter writer, string name, string header, bool closeInput) : base()
	{
		source = input;
		log = writer;
		
		if (name == null)
			name = "";
		channel = name;
		dontClose = closeInput;
		
		if (log != null && header != null && header.Length > 0)
		{
			log.WriteText(channel, header);
		}
	}
	
	
	//---CLASS INSTANCE METHODS-----------
	
	public override int GetRemaining()
	{
		return source.op();
	}
	
	public override int ReadByte()
	{
		int b = source.ReadByte();
		if (b != -1)
		{
			oneByte[0] = (byte)(b & 255); // mask to simulate unsigned
			if (log != null)
			{
				log.WriteRange(channel, oneByte, 0, 1);
			}
		}
		
		return b;
	}
	
	public override int ReadRange(byte[] buffer, int i, int j)
	{
		// j is replaced by the count actually read, so only the filled part of the buffer is
		// logged.
		j = source.Read(buffer, i, j);
		if (j > 0 && log != null)
		{
			log.WriteRange(channel, buffer, i, j);
		}
		
		return j;
	}
	
	public override void Close()
	{
		// ou is called on the source when closeInput was true or when the source is another
		// RecordingStream; an IOException from it is ignored.
		if (dontClose || source is RecordingStream)
		{
			try
			{
				source.ou();
			}
			catch (System.IO.IOException e0)
			{
			}
		}
	}
	
	
	//---PRIVATE CLASS DATA---------------

	private string channel = "";
	private byte[] oneByte = new byte[1];
	private bool dontClose = true;
	private ByteStream2 source;
	private LogWriter log;
} //End class RecordingStream
}
