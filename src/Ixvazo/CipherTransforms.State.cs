namespace Ixvazo
{
	internal sealed partial class DesEcbTransform
	{
		private uint[] keySchedule;
	}

	internal sealed partial class DesModeTransform
	{
		private uint[] keySchedule;
	}

	internal sealed partial class IdeaEcbTransform
	{
		private ushort[] keySchedule;
	}

	internal sealed partial class IdeaModeTransform
	{
		private ushort[] keySchedule;
	}

	internal sealed partial class KeyedEcbTransform
	{
		private ushort[] keySchedule;
	}

	internal sealed partial class KeyedModeTransform
	{
		private ushort[] keySchedule;
	}

	internal sealed partial class LegacyEcbTransform
	{
		private KeystreamGenerator keystream;
	}

	internal sealed partial class LegacyModeTransform
	{
		private KeystreamGenerator keystream;
	}

	internal sealed partial class RijndaelEcbTransform
	{
		private uint[] keySchedule;
		private int blockSize;
		private int rounds;
	}

	internal sealed partial class RijndaelModeTransform
	{
		private uint[] keySchedule;
		private int blockSize;
		private int rounds;
	}

	internal sealed partial class Block64EcbTransform
	{
		private Salsa20Engine engine;
	}

	internal sealed partial class Block64ModeTransform
	{
		private Salsa20Engine engine;
	}

	internal sealed partial class VariableRoundEcbTransform
	{
		private uint[] keySchedule;
		private int rounds;
	}

	internal sealed partial class VariableRoundModeTransform
	{
		private uint[] keySchedule;
		private int rounds;
	}

	internal sealed partial class TripleDesEcbTransform
	{
		private uint[] key1;
		private uint[] key2;
		private uint[] key3;
	}

	internal sealed partial class TripleDesModeTransform
	{
		private uint[] key1;
		private uint[] key2;
		private uint[] key3;
	}

	internal sealed partial class Block16EcbTransform
	{
		private uint[] roundKeys;
		private uint[] sBoxes;
	}

	internal sealed partial class Block16ModeTransform
	{
		private uint[] roundKeys;
		private uint[] sBoxes;
	}

	internal sealed partial class XteaEcbTransform
	{
		private uint[] key;
		private int blockSize;
		private int rounds;
	}

	internal sealed partial class XteaModeTransform
	{
		private uint[] key;
		private int blockSize;
		private int rounds;
	}

	internal sealed partial class VariableBlockEcbTransform
	{
		private uint[] key;
	}

	internal sealed partial class VariableBlockModeTransform
	{
		private uint[] key;
	}

	internal sealed partial class ChannelStreams
	{
		internal sealed partial class SpoolWriteStream
		{
			private ChannelStreams channel;
		}

		internal sealed partial class ReadableChannelStream
		{
			private ChannelStreams channel;
		}
	}
}
