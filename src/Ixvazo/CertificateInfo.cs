using System;
namespace Ixvazo
{
    /// <summary>
    /// A share item.
    /// </summary>
    internal sealed class CertificateInfo : ICloneable
    {
		/// <summary>
		/// Instantiate this structure.
		/// </summary>
		public CertificateInfo()
		{
			// Initialize
            Clear();
		}
		
		/// <summary>
		/// Clear the share item.
		/// </summary>
		public void Clear()
		{
			quota = 0;
			usage = 0;
			eTag.Clear();
			lastModified.Clear();
			name.Clear();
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
		/// Get the share name.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetName()
		{
			return name.GetText();
		}
		
		/// <summary>
		/// Set the share name.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetName(System.String theValue)
		{
			name.SetText(theValue);
		}
		
		/// <summary>
		/// Get the share quota.
		/// </summary>
		/// <returns>The int32 value.</returns>
		public System.Int32 GetQuota()
		{
			return quota;
		}
		
		/// <summary>
		/// Set the share quota.
		/// </summary>
		/// <param name="theValue">The int32 value.</param>
		public void SetQuota(System.Int32 theValue)
		{
			quota = theValue;
		}
		
		/// <summary>
		/// Get the share usage.
		/// </summary>
		/// <returns>The int32 value.</returns>
		public System.Int32 GetUsage()
		{
			return usage;
		}
		
		/// <summary>
		/// Set the share usage.
		/// </summary>
		/// <param name="theValue">The int32 value.</param>
		public void SetUsage(System.Int32 theValue)
		{
			usage = theValue;
		}
		
		/// <summary>
		/// Copy this instance.
		/// </summary>
		/// <returns>The object.</returns>
		public System.Object Clone()
		{
			// A new instance gets its own eTag, lastModified and name buffers;
			// CopyFrom copies the values into them.
			CertificateInfo theCopy = new CertificateInfo();
			theCopy.CopyFrom(this);
			return theCopy;
		}
		
		/// <summary>
		/// Overwrite this instance with the contents of another one.
		/// </summary>
		/// <param name="theOther">The CertificateInfo.</param>
		public void CopyFrom(CertificateInfo theOther)
		{
			SetETag(theOther.GetETag());
			SetLastModified(theOther.GetLastModified());
			SetName(theOther.GetName());
			SetQuota(theOther.GetQuota());
			SetUsage(theOther.GetUsage());
		}
		
		///////////////////////////////////////////////////////////////////////
		//  Share quota in GB
		private int quota;
		//  Share usage
		private int usage;
		//  Entity tag
		private TextBuffer eTag = new TextBuffer();
		//  Last modified time
		private TextBuffer lastModified = new TextBuffer();
		//  Share name
		private TextBuffer name = new TextBuffer();
	}
}
