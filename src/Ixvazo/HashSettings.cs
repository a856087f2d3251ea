using System;
namespace Ixvazo
{
	/// <summary>
	/// Holds hash settings. The algorithm index is limited to 0 through AlgorithmCount - 1.
	/// </summary>
	internal sealed class HashSettings : ICloneable
	{
		private const int AlgorithmFirst = 0;
		private const int AlgorithmSecond = 1;
		private const int AlgorithmThird = 2;
		/// <summary>
		/// This must stay equal to the number of algorithm constants above, because
		/// SetAlgorithmIndex and GetSelectedHash both assume exactly three choices.
		/// </summary>
		internal const int AlgorithmCount = 3;
		private int version;
		private bool enabled;
		private int algorithmIndex;
		private long sizeBytes;
		private int priority;
		private TextBuffer name = new TextBuffer();
		private TextBuffer value = new TextBuffer();
		private TextBuffer salt = new TextBuffer();
		private TextBuffer label = new TextBuffer();
		private TextBuffer key = new TextBuffer();
		private TextBuffer tag = new TextBuffer();
		private TextBuffer notes = new TextBuffer();
		private TextBuffer path = new TextBuffer();
		private TextBuffer source = new TextBuffer();
		private TextBuffer digest = new TextBuffer();
		private TextBuffer prefix = new TextBuffer();
		private TextBuffer suffix = new TextBuffer();
		private TextBuffer checksumText = new TextBuffer();
		private TextBuffer hash = new TextBuffer();
		private TextBuffer primary = new TextBuffer();
		private TextBuffer secondary = new TextBuffer();
		private TextBuffer tertiary = new TextBuffer();
		/// <summary>
		/// The constructor runs Reset, so every number starts at zero and enabled starts false.
		/// </summary>
		public HashSettings()
		{
			this.Reset();
		}
		public void Reset()
		{
			this.version = 0;
			this.enabled = false;
			this.algorithmIndex = 0;
			this.sizeBytes = 0L;
			this.priority = 0;
			this.name.B();
			this.value.B();
			this.salt.B();
			this.label.B();
			this.key.B();
			this.tag.B();
			this.notes.B();
			this.path.B();
			this.source.B();
			this.digest.B();
			this.prefix.B();
			this.suffix.B();
			this.checksumText.B();
			this.hash.B();
			this.primary.B();
			this.secondary.B();
			this.tertiary.B();
		}
		public int GetVersion()
		{
			return this.version;
		}
		public void SetVersion(int b)
		{
			this.version = b;
		}
		public string GetName()
		{
			return this.name.H();
		}
		public void SetName(string b)
		{
			this.name.m(b);
		}
		public string GetValue()
		{
			return this.value.H();
		}
		public void SetValue(string b)
		{
			this.value.m(b);
		}
		public string GetSalt()
		{
			return this.salt.H();
		}
		public void SetSalt(string b)
		{
			this.salt.m(b);
		}
		public string GetLabel()
		{
			return this.label.H();
		}
		public void SetLabel(string b)
		{
			this.label.m(b);
		}
		public bool IsEnabled()
		{
			return this.enabled;
		}
		public void SetEnabled(bool b)
		{
			this.enabled = b;
		}
		public string GetKey()
		{
			return this.key.H();
		}
		public void SetKey(string b)
		{
			this.key.m(b);
		}
		public string GetTag()
		{
			return this.tag.H();
		}
		public void SetTag(string b)
		{
			this.tag.m(b);
		}
		public string GetNotes()
		{
			return this.notes.H();
		}
		public void SetNotes(string b)
		{
			this.notes.m(b);
		}
		/// <summary>
		/// Index 0 returns primary, 1 returns salt and 2 returns secondary. The empty string is
		/// returned only if the field holds a value outside 0 to 2, and SetAlgorithmIndex never
		/// stores one.
		/// </summary>
		public string GetSelectedHash()
		{
			switch (this.algorithmIndex)
			{
			case 0:
				return this.primary.H();
			case 1:
				return this.salt.H();
			case 2:
				return this.secondary.H();
			default:
				return "";
			}
		}
		public int GetAlgorithmIndex()
		{
			return this.algorithmIndex;
		}
		public void SetAlgorithmIndex(int b)
		{
			// Any value outside 0 to 2 throws error 202 and leaves the current index unchanged.
			// For example, 3 is rejected because it equals AlgorithmCount.
			if (b < 0 || b >= 3)
			{
				throw new PgpException(202, "Invalid HashAlgorithm value.");
			}
			this.algorithmIndex = b;
		}
		public string GetPath()
		{
			return this.path.H();
		}
		public void SetPath(string b)
		{
			this.path.m(b);
		}
		public string GetSource()
		{
			return this.source.H();
		}
		public void SetSource(string b)
		{
			this.source.m(b);
		}
		public string GetDigest()
		{
			return this.digest.H();
		}
		public void SetDigest(string b)
		{
			this.digest.m(b);
		}
		public string GetPrefix()
		{
			return this.prefix.H();
		}
		public void SetPrefix(string b)
		{
			this.prefix.m(b);
		}
		public string GetSuffix()
		{
			return this.suffix.H();
		}
		public void SetSuffix(string b)
		{
			this.suffix.m(b);
		}
		public string GetChecksumText()
		{
			return this.checksumText.H();
		}
		public void SetChecksumText(string b)
		{
			this.checksumText.m(b);
		}
		public string GetHash()
		{
			return this.hash.H();
		}
		public void SetHash(string b)
		{
			this.hash.m(b);
		}
		public string GetPrimary()
		{
			return this.primary.H();
		}
		public void SetPrimary(string b)
		{
			this.primary.m(b);
		}
		public string GetSecondary()
		{
			return this.secondary.H();
		}
		public void SetSecondary(string b)
		{
			this.secondary.m(b);
		}
		public long GetSizeBytes()
		{
			return this.sizeBytes;
		}
		public void SetSizeBytes(long b)
		{
			this.sizeBytes = b;
		}
		public int GetPriority()
		{
			return this.priority;
		}
		public void SetPriority(int b)
		{
			this.priority = b;
		}
		public string GetTertiary()
		{
			return this.tertiary.H();
		}
		public void SetTertiary(string b)
		{
			this.tertiary.m(b);
		}
		/// <summary>
		/// This is a shallow copy, so the clone shares its TextBuffer objects with the original.
		/// Use CopyFrom on a separate instance to get independent texts.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
		/// <summary>
		/// Fields are copied one at a time through the setters. If the source index is ever
		/// rejected, the fields copied before it have already changed. A null source throws on the
		/// first line, before anything is changed.
		/// </summary>
		public void CopyFrom(HashSettings b)
		{
			this.SetVersion(b.GetVersion());
			this.SetName(b.GetName());
			this.SetValue(b.GetValue());
			this.SetSalt(b.GetSalt());
			this.SetLabel(b.GetLabel());
			this.SetEnabled(b.IsEnabled());
			this.SetKey(b.GetKey());
			this.SetTag(b.GetTag());
			this.SetNotes(b.GetNotes());
			// This goes through the validating setter, so an index outside 0 to 2 throws here,
			// partway through the copy.
			this.SetAlgorithmIndex(b.GetAlgorithmIndex());
			this.SetPath(b.GetPath());
			this.SetSource(b.GetSource());
			this.SetDigest(b.GetDigest());
			this.SetPrefix(b.GetPrefix());
			this.SetSuffix(b.GetSuffix());
			this.SetChecksumText(b.GetChecksumText());
			this.SetHash(b.GetHash());
			this.SetPrimary(b.GetPrimary());
			this.SetSecondary(b.GetSecondary());
			this.SetSizeBytes(b.GetSizeBytes());
			this.SetPriority(b.GetPriority());
			this.SetTertiary(b.GetTertiary());
		}
	}
}
