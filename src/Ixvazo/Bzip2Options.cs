/*
 * Drives bzip2 decoding as an Inflater step function. The first step that has buffered input wraps
 * the shared bit reader and the registered stream in a BitInputStream, builds a BZip2InputStream
 * and reads its header. Later steps copy decoded bytes into the output window until it is full or
 * the stream ends, and the end moves the codec to state 7.
 */
using System;

namespace Ixvazo
{

	internal sealed class Bzip2Options : Inflater
	{
		protected internal override bool DecodeStep()
		{
			try
			{
				switch (this.blockState)
				{
				
				case 0:
					// Nothing is set up until at least one byte is available.
					if (this.bitReader.BytesRemaining() < 1)
					{
						return false;
					}
					this.bitInput = new BitInputStream(this.bitReader, this.inflateStream);
					this.bzip2Stream = new BZip2InputStream(this.bitInput);
					this.bzip2Stream.StartWithHeader();
					this.blockState = 1;
					break;
			
				case 1:
					break;
				
				case 14:
					this.blockState = 7;
					return true;
				
				case 7:
					return false;
				
				default:
					throw new PgpException(199, "End of case statement!");
				
				}
				// Fills only the window's free space. Returning false with space used up lets the
				// caller drain the window first.
				while (this.window.FreeSpace() > 0)
				{
					int value = this.bzip2Stream.ReadByte();
					if (value == -1)
					{
						this.blockState = 7;
						return true;
					}
					this.window.WriteByte(value);
				}
				return false;
			}
			catch (PgpException ex)
			{
				// Code 130 is the out-of-input signal, so the step just reports no progress and
				// can be retried after more input.
				if (ex.GetErrorCode() == 130)
				{
					return false;
				}
				throw ex;
			}
			catch (Exception)
			{
				// Only non-PgpException failures reach here, and they are reported as code 104.
				throw new PgpException(104, "Error decoding compressed data.");
			}
		}
		
		public override void ThrowEndedEarly()
		{
			// The next step moves state 14 to 7 and returns true.
			this.blockState = StateFinish;
		}
		
		public void SetWindow(Bzip2InflateStream stream)
		{
			this.inflateStream = stream;
		}
		
		public Bzip2Options(): base()
		{
		}
		
		private BZip2InputStream bzip2Stream;
		
		private Bzip2InflateStream inflateStream;
		
		private BitInputStream bitInput;
		
		protected internal const int StateRunning = 1;
		
		protected internal const int StateFinish = 14;
	}
}
