using System;

namespace Ixvazo
{
    /// <summary>
    /// A file or directory item.
    /// </summary>
    internal sealed class KeyFileInfo : ICloneable
    {
		/// <summary>
		/// Instantiate this class.
		/// </summary>
		public KeyFileInfo()
		{
			// Initialize
            Clear();
		}
		
		/// <summary>
		/// Clear the file item.
		/// </summary>
		public void Clear()
		{
			length = 0;
			itemType = 0;
			contentMd5.Clear();
			contentType.Clear();
			eTag.Clear();
			lastModified.Clear();
			name.Clear();
			fullPath.Clear();
			shareName.Clear();
		}
		
		/// <summary>
		/// Get the content MD5.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetContentMd5()
		{
			return contentMd5.GetText();
		}
		
		/// <summary>
		/// Set the content MD5.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetContentMd5(System.String theValue)
		{
			contentMd5.SetText(theValue);
		}
		
		/// <summary>
		/// Get the content type.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetContentType()
		{
			return contentType.GetText();
		}
		
		/// <summary>
		/// Set the content type.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetContentType(System.String theValue)
		{
			contentType.SetText(theValue);
		}
		
		/// <summary>
		/// Get the etag.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetETag()
		{
			return eTag.GetText();
		}
		
		/// <summary>
		/// Set the etag.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetETag(System.String theValue)
		{
			eTag.SetText(theValue);
		}
		
		/// <summary>
		/// Get the last modified date.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetLastModified()
		{
			return lastModified.GetText();
		}
		
		/// <summary>
		/// Set the last modified date.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetLastModified(System.String theValue)
		{
			lastModified.SetText(theValue);
		}
		
		/// <summary>
		/// Get the item name.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetName()
		{
			return name.GetText();
		}
		
		/// <summary>
		/// Set the item name.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetName(System.String theValue)
		{
			name.SetText(theValue);
		}
		
		/// <summary>
		/// Get the full path.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetFullPath()
		{
			return fullPath.GetText();
		}
		
		/// <summary>
		/// Set the full path.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetFullPath(System.String theValue)
		{
			fullPath.SetText(theValue);
		}
		
		/// <summary>
		/// Get the share name.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetShareName()
		{
			return shareName.GetText();
		}
		
		/// <summary>
		/// Set the share name.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetShareName(System.String theValue)
		{
			shareName.SetText(theValue);
		}
		
		/// <summary>
		/// Get the file length.
		/// </summary>
		/// <returns>The int64 value.</returns>
		public System.Int64 GetLength()
		{
			return length;
		}
		
		/// <summary>
		/// Set the file length.
		/// </summary>
		/// <param name="theValue">The int64 value.</param>
		public void SetLength(System.Int64 theValue)
		{
			length = theValue;
		}
		
		/// <summary>
		/// Get the item type.
		/// </summary>
		/// <returns>The int32 value.</returns>
		public System.Int32 GetItemType()
		{
			return itemType;
		}
		
		/// <summary>
		/// Set the item type.
		/// </summary>
		/// <param name="theValue">The int32 value.</param>
		public void SetItemType(System.Int32 theValue)
		{
			itemType = theValue;
		}
		
		/// <summary>
		/// Copy this instance.
		/// </summary>
		/// <returns>The object.</returns>
		public object Clone()
		{
			// The copy is shallow: the clone shares its TextBuffer fields with the original, so
			// changing one changes the other. Use CopyFrom for independent values.
			return MemberwiseClone();
		}
		
		/// <summary>
		/// Overwrite this instance with the contents of another.
		/// </summary>
		/// <param name="theOther">The KeyFileInfo.</param>
		public void CopyFrom(KeyFileInfo theOther)
		{
			// CopyFrom copies each value through the setters, so unlike Clone the two items do not
			// share buffers.
			this.SetContentMd5(theOther.GetContentMd5());
			SetContentType(theOther.GetContentType());
			SetETag(theOther.GetETag());
			this.SetLastModified(theOther.GetLastModified());
			SetName(theOther.GetName());
			SetFullPath(theOther.GetFullPath());
			SetShareName(theOther.GetShareName());
			SetLength(theOther.GetLength());
			this.SetItemType(theOther.GetItemType());
		}
		
		///////////////////////////////////////////////////////////////////////
		//  Binary content length for a file; 0 for a directory
		private long length;
		//  Item type, as file (0) or directory (1)
		private int itemType;
		//  Content MD5, or an empty string if not set
		private TextBuffer contentMd5 = new TextBuffer();
		//  Content type
		private TextBuffer contentType = new TextBuffer();
		//  E-Tag, which tracks file or directory changes
		private TextBuffer eTag = new TextBuffer();
		//  Last modified timestamp
		private TextBuffer lastModified = new TextBuffer();
		//  Item name
		private TextBuffer name = new TextBuffer();
		//  Full path
		private TextBuffer fullPath = new TextBuffer();
		//  Share name
		private TextBuffer shareName = new TextBuffer();
	}
}
