/*
 * Holds one cloud metadata header as two text buffers: the header name with its provider prefix
 * removed, and the value. Clone copies both texts into fresh buffers.
 */
using System;

namespace Ixvazo
{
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
			return metaValue.GetText();
		}

		/// <summary>
		/// Strips one provider prefix, testing the x-amz-meta- form first: "x-amz-meta-color" loses
		/// 11 characters and keeps "color", x-goog-meta- loses 12, and any other name is kept
		/// whole.
		/// </summary>
		public void ParseMetaHeader(string name)
		{
			metaValue.SetText(name);
			if (metaValue.StartsWith("x-amz-meta-"))
			{
				metaValue.RemoveStart(11);
				return;
			}
			if (metaValue.StartsWith("x-goog-meta-"))
			{
				metaValue.RemoveStart(12);
			}
		}

		public string GetContentType()
		{
			return contentType.GetText();
		}

		public void SetContentType(string value)
		{
			contentType.SetText(value);
		}

		public object Clone()
		{
			CloudMetaHeader copy = (CloudMetaHeader)this.MemberwiseClone();
			copy.metaValue = new TextBuffer(metaValue.GetText());
			copy.contentType = new TextBuffer(contentType.GetText());
			return copy;
		}
	}
}
