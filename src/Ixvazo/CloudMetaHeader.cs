using System;

namespace Ixvazo
{
	/// <summary>
	/// A metadata header whose stored name has any provider metadata prefix removed.
	/// </summary>
	internal sealed class CloudMetaHeader : ICloneable
	{

		private TextBuffer metaValue = new TextBuffer();
		private TextBuffer contentType = new TextBuffer();

		public CloudMetaHeader()
		{

		}

		public CloudMetaHeader(string name, string value)
		{
			ParseMetaHeader(name);
			SetContentType(value);
		}


		public string GetMetaValue()
		{
			return metaValue.ToText();
		}

		/// <summary>
		/// Only one prefix is removed. A name with neither prefix is stored unchanged.
		/// </summary>
		public void ParseMetaHeader(string name)
		{
			metaValue.SetContent(name);
			if (metaValue.HasPrefix("x-amz-meta-"))
			{
				// 11 is the length of "x-amz-meta-". The return keeps the second prefix check from
				// running on what is left.
				metaValue.RemoveFirst(11);
				return;
			}
			if (metaValue.HasPrefix("x-goog-meta-"))
			{
				// 12 is the length of "x-goog-meta-".
				metaValue.RemoveFirst(12);
			}
		}

		public string GetContentType()
		{
			return contentType.ToText();
		}

		public void SetContentType(string value)
		{
			contentType.SetContent(value);
		}

		public object Clone()
		{
			CloudMetaHeader copy = (CloudMetaHeader)this.MemberwiseClone();
			copy.metaValue = new TextBuffer(metaValue.ToText());
			copy.contentType = new TextBuffer(contentType.ToText());
			return copy;
		}
	}
}
