/*
 * Holds one set of hash settings: five numeric or flag fields and seventeen text fields, each text
 * field in its own TextBuffer with a get and set pair. The constructor and Reset set every field
 * back to zero, false or cleared text. GetSelectedHash uses the algorithm index to pick one of
 * three text fields to return, and SetAlgorithmIndex is the only setter that checks its input.
 * Clone makes a shallow copy that shares the text buffers, while CopyFrom copies each field
 * through the accessors.
 */
using System;
namespace Ixvazo
{
	internal sealed class HashSettings : ICloneable
	{
		private const int AlgorithmFirst = 0;
		private const int AlgorithmSecond = 1;
		private const int AlgorithmThird = 2;
		internal const int AlgorithmCount = 3;
		private int version;
		private bool enabled;
		private int algorithmIndex;
		private long sizeBytes;
		private int priority;
		/// <summary>
		/// Each buffer is created here, before the constructor body runs, so the Clear calls in
		/// Reset always have an object to act on.
		/// </summary>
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
		public HashSettings()
		{
			this.Reset();
		}
		/// <summary>
		/// Calls Clear on the existing buffers instead of creating new ones, so a clone made
		/// earlier by Clone still refers to these same buffer objects.
		/// </summary>
		public void Reset()
		{
			this.version = 0;
			this.enabled = false;
			this.algorithmIndex = 0;
			this.sizeBytes = 0L;
			this.priority = 0;
			this.name.Clear();
			this.value.Clear();
			this.salt.Clear();
			this.label.Clear();
			this.key.Clear();
			this.tag.Clear();
			this.notes.Clear();
			this.path.Clear();
			this.source.Clear();
			this.digest.Clear();
			this.prefix.Clear();
			this.suffix.Clear();
			this.checksumText.Clear();
			this.hash.Clear();
			this.primary.Clear();
			this.secondary.Clear();
			this.tertiary.Clear();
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
			return this.name.GetText();
		}
		public void SetName(string b)
		{
			this.name.SetText(b);
		}
		public string GetValue()
		{
			return this.value.GetText();
		}
		public void SetValue(string b)
		{
			this.value.SetText(b);
		}
		public string GetSalt()
		{
			return this.salt.GetText();
		}
		public void SetSalt(string b)
		{
			this.salt.SetText(b);
		}
		public string GetLabel()
		{
			return this.label.GetText();
		}
		public void SetLabel(string b)
		{
			this.label.SetText(b);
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
			return this.key.GetText();
		}
		public void SetKey(string b)
		{
			this.key.SetText(b);
		}
		public string GetTag()
		{
			return this.tag.GetText();
		}
		public void SetTag(string b)
		{
			this.tag.SetText(b);
		}
		public string GetNotes()
		{
			return this.notes.GetText();
		}
		public void SetNotes(string b)
		{
			this.notes.SetText(b);
		}
		public string GetSelectedHash()
		{
			// Index 0 returns the primary text, 1 the salt text and 2 the secondary text; for
			// example, after SetAlgorithmIndex(2) this returns the same text as GetSecondary().
			// The default branch returns an empty string and is reached only for an index outside
			// 0 to 2, which neither Reset nor the setter stores.
			switch (this.algorithmIndex)
			{
			case 0:
				return this.primary.GetText();
			case 1:
				return this.salt.GetText();
			case 2:
				return this.secondary.GetText();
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
			// Accepts only 0, 1 or 2, which matches AlgorithmCount; a value such as 3 or -1 throws
			// PgpException with code 202 and leaves the stored index unchanged.
			if (b < 0 || b >= 3)
			{
				throw new PgpException(202, "Invalid HashAlgorithm value.");
			}
			this.algorithmIndex = b;
		}
		public string GetPath()
		{
			return this.path.GetText();
		}
		public void SetPath(string b)
		{
			this.path.SetText(b);
		}
		public string GetSource()
		{
			return this.source.GetText();
		}
		public void SetSource(string b)
		{
			this.source.SetText(b);
		}
		public string GetDigest()
		{
			return this.digest.GetText();
		}
		public void SetDigest(string b)
		{
			this.digest.SetText(b);
		}
		public string GetPrefix()
		{
			return this.prefix.GetText();
		}
		public void SetPrefix(string b)
		{
			this.prefix.SetText(b);
		}
		public string GetSuffix()
		{
			return this.suffix.GetText();
		}
		public void SetSuffix(string b)
		{
			this.suffix.SetText(b);
		}
		public string GetChecksumText()
		{
			return this.checksumText.GetText();
		}
		public void SetChecksumText(string b)
		{
			this.checksumText.SetText(b);
		}
		public string GetHash()
		{
			return this.hash.GetText();
		}
		public void SetHash(string b)
		{
			this.hash.SetText(b);
		}
		public string GetPrimary()
		{
			return this.primary.GetText();
		}
		public void SetPrimary(string b)
		{
			this.primary.SetText(b);
		}
		public string GetSecondary()
		{
			return this.secondary.GetText();
		}
		public void SetSecondary(string b)
		{
			this.secondary.SetText(b);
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
			return this.tertiary.GetText();
		}
		public void SetTertiary(string b)
		{
			this.tertiary.SetText(b);
		}
		public object Clone()
		{
			// MemberwiseClone copies the numeric and bool fields, but the TextBuffer references
			// are shared, so the clone and this instance refer to the same buffers. For separate
			// text, use CopyFrom on a new instance.
			return this.MemberwiseClone();
		}
		public void CopyFrom(HashSettings b)
		{
			// Copies all twenty-two fields through the source's getters and this object's setters.
			// A null source throws at this first call, before any field changes. The algorithm
			// index goes through the range check again, which passes for any source whose index
			// was set only by Reset or SetAlgorithmIndex.
			this.SetVersion(b.GetVersion());
			this.SetName(b.GetName());
			this.SetValue(b.GetValue());
			this.SetSalt(b.GetSalt());
			this.SetLabel(b.GetLabel());
			this.SetEnabled(b.IsEnabled());
			this.SetKey(b.GetKey());
			this.SetTag(b.GetTag());
			this.SetNotes(b.GetNotes());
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
