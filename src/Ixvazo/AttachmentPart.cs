/*
 * Wraps a MimePart2 as an attachment that can be built from a file path or from bytes; those
 * constructors set base64 encoding and an "attachment" disposition. Beside the base part it keeps
 * a content id, a separately stored string read back by GetContentType, and a directory. When the
 * directory is set, GetFileName copies the part's file into it. The remaining members forward to
 * base data, source, sink and save calls.
 */
namespace Ixvazo
{
  /// <summary>
	/// Attachment subclass exposes a few extra member variables required by this class.
	/// </summary>
	internal sealed class AttachmentPart : MimePart2
  {
    string _contentId = "";
    string _contentType = "";
		/// <summary>
		/// Target folder for GetFileName, set through ParseTransferEncoding; while it is empty no
		/// copy is made.
		/// </summary>
		string _directory = "";
    public AttachmentPart(bool is_message, MimeDocument parent) : base (is_message, parent)
    {
    }
    //
    // Constructors
    //
    public AttachmentPart():this(PlatformInfo.EmptyBytes,"","","","")
    {
    }
    public AttachmentPart(string _path):this(PlatformInfo.EmptyBytes,_path,"","","")
    {
    }
    public AttachmentPart(string _path, string _filename):this(PlatformInfo.EmptyBytes,_path,_filename,"","")
    {
    }
    public AttachmentPart(string _path, string _filename, string _cid):this(PlatformInfo.EmptyBytes,_path,_filename,_cid,"")
    {
    }
    public AttachmentPart(string _path, string _filename, string _cid, string _sType):this(PlatformInfo.EmptyBytes,_path,_filename,_cid,_sType)
    {
    }
    public AttachmentPart(byte[] _data):this(_data,"","","","")
    {
    }
    public AttachmentPart(byte[] _data, string _filename):this(_data,"",_filename,"","")
    {
    }
    public AttachmentPart(byte[] _data, string _filename, string _cid):this(_data,"",_filename,_cid,"")
    {
    }
    public AttachmentPart(byte[] _data, string _filename, string _cid, string _sType):this(_data,"",_filename,_cid,_sType)
    {
    }
    public AttachmentPart(byte[] _data, string _path, string _filename, string _cid, string _sType)
    {
			// Argument routing: _path goes to the file name, _sType to ParseContentType, _cid to
			// the content id, and _filename to the field that GetContentType reads back.
			SetData2(_data);
			SetFileName(_path);
			SetFileName2(_sType);
			SetContentId2(_cid);
			SetContentType(_filename);
      SetEncodingIndex(MimePart2.EncodingBase64);
			ParseDisposition("attachment");
					
			// Reapplied after ParseDisposition, so whatever that call did to the name, _path is
			// what the base file name and SetFieldName end up holding.
			SetFileName(_path);
    }
    public void SetData2(byte[] _data)
    {
      SetData(_data);
    }
    public void WriteData(byte[] buf, int offset, int len)
    {
			SetDataRange(buf,offset,len);
    }
    public byte[] GetContentTypeParams()
    {
      return GetData();
    }
    public void SetContentId2(string _desc)
    {
      _contentId = _desc;
    }
    public string GetHeaderString()
    {
      return _contentId;
    }
    /// <summary>
    /// Keeps the base file name and the field name set from the same path.
    /// </summary>
    public override void SetFileName(string _path)
    {
      base.SetFileName(_path);
      SetFieldName(_path);
    }
    /// <summary>
    /// Reads the base name directly and skips the copy step in GetFileName.
    /// </summary>
    public string GetFilePath()
    {
      return base.GetFileName();
    }
    /// <summary>
    /// When the part is not encoded, its text content is read as a source file path and becomes the
    /// file name if none is set. With _directory set, that file is copied with overwrite into
    /// _directory under the name FilePath.GetName gives for the current file name, and the file
    /// name becomes the copy's full path. Every call repeats the copy. Example: content
    /// "/tmp/a.pdf", no name and _directory "out" copy the file into out under the name taken from
    /// "/tmp/a.pdf".
    /// </summary>
    public override string GetFileName()
    {
      if (!IsEncoded) 
			{
				string _filename = this.GetTextContent();

				if (base.FileName.Length == 0)
					base.FileName = _filename;
				if (_directory.Length > 0) 
				{
					FilePath f = new FilePath(_filename);
					FilePath f2 = new FilePath(System.IO.Path.Combine(_directory,new FilePath(base.FileName).GetName()));
					System.IO.File.Copy(f.GetFullPath(), f2.GetFullPath(), true);
					base.FileName = f2.GetFullPath();
				}
			}

      return base.GetFileName();                
    }
    public void SetContentType(string _type)
    {
      _contentType = _type;
    }
    public string GetContentType()
    {
      return _contentType;
    }
    public void SetInputStream(ByteStream2 stmIn)
    {
      SetSink(stmIn);
    }
    public ByteStream2 GetStream()
    {
      return GetSource();
    }
    public void SetFileName2(string _filename)
    {
			ParseContentType(_filename);
    }
    public string GetFileName2()
    {
			return base.GetMediaType();
    }
    public void ParseTransferEncoding(string _path)
    {
      _directory = _path;
    }
    public string GetDirectory()
    {
      return _directory;
    }
    public void SetOutputStream(ByteStream2 stmOut)
    {
      SaveTo(stmOut);
    }
    public ByteStream2 GetMediaType()
    {
      return GetSaveSink();
    }
  }
}
