/*
 * Bundles a header and two text buffers so they are created together and cleared by one Reset
 * call.
 */
namespace Ixvazo
{
	internal sealed class JweScratchState
	{
		public JwsHeader Header;
		public TextBuffer PrimaryBuffer;
		public TextBuffer SecondaryBuffer;

		public JweScratchState()
		{
			this.Header = new JwsHeader();
			this.PrimaryBuffer = new TextBuffer();
			this.SecondaryBuffer = new TextBuffer();
		}

		public void Reset()
		{
			this.Header.Reset();
			this.PrimaryBuffer.Clear();
			this.SecondaryBuffer.Clear();
		}
	}
}
