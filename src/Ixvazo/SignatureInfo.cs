using System;

namespace Ixvazo
{
	/// <summary>
	/// A message payload: content bytes or a file path, content type, file name, content id, and
	/// optional input and output streams. Content is never null.
	/// </summary>
	internal class SignatureInfo
	{
		private static readonly byte[] Empty = new byte[0];
		private string charset;
		private ByteStream2 inputStream;
		private ByteStream2 outputStream;
		private byte[] content = Empty;
		private string contentType = "application/edi-x12";
		private string filePath = "";
		private string fileName = "rfc1767.edi";
		private string contentId = "";

		internal SignatureInfo()
		{
		}

		internal SignatureInfo(byte[] data, string type) : this()
		{
			SetData(data);
			SetContentType(type);
		}

		internal SignatureInfo(ByteStream2 data, string type) : this()
		{
			SetInputStream(data);
			SetContentType(type);
		}

		internal SignatureInfo(byte[] data, string type, string file) : this(data, type)
		{
			SetName(file);
		}

		internal SignatureInfo(ByteStream2 data, string type, string file) : this(data, type)
		{
			SetName(file);
		}

		internal SignatureInfo(string path, string type) : this()
		{
			SetFileName(path);
			SetContentType(type);
		}

		internal SignatureInfo(string path, string type, string file) : this(path, type)
		{
			SetName(file);
		}

		internal byte[] GetData()
		{
			return content;
		}
		internal byte[] a() { return GetData(); }

		internal void SetData(byte[] value)
		{
			content = value == null ? Empty : value;
		}
		internal void w(byte[] value) { SetData(value); }

		internal string GetContentType()
		{
			return contentType;
		}
		internal string X() { return GetContentType(); }

		/// <summary>
		/// Stores the content type and takes its charset parameter when there is one. Without
		/// one, the previous charset stays.
		/// </summary>
		internal void SetContentType(string value)
		{
			contentType = value;
			if (value == null)
			{
				return;
			}
			string[] parts = value.Split(';');
			for (int i = 1; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				int equals = part.IndexOf('=');
				if (equals > 0 && part.Substring(0, equals).Trim().Equals("charset", StringComparison.OrdinalIgnoreCase))
				{
					charset = part.Substring(equals + 1).Trim().Trim('"');
				}
			}
		}
		internal void X(string value) { SetContentType(value); }

		/// <summary>The path of the file that holds the content.</summary>
		internal string GetFilePath()
		{
			return filePath;
		}
		internal string S() { return GetFilePath(); }

		/// <summary>Sets the path only; the file name stays.</summary>
		internal void SetFilePath(string value)
		{
			filePath = value;
		}

		/// <summary>Sets the path and takes the file name from its last part.</summary>
		internal void SetFileName(string value)
		{
			filePath = value;
			SetName(value == null ? null : System.IO.Path.GetFileName(value));
		}
		internal void F(string value) { SetFileName(value); }

		internal string GetFileName()
		{
			return fileName;
		}
		internal string GetName() { return GetFileName(); }
		internal string I() { return GetName(); }

		/// <summary>
		/// Null or empty input keeps the current name. Surrounding double quotes are stripped.
		/// </summary>
		internal void SetName(string value)
		{
			if (value != null && !value.Equals(""))
			{
				fileName = value.Trim('"');
			}
		}
		internal void S(string value) { SetName(value); }

		internal string GetContentId()
		{
			return contentId;
		}

		internal void SetContentId(string value)
		{
			contentId = value;
		}

		internal ByteStream2 GetInputStream()
		{
			return inputStream;
		}
		internal ByteStream2 N() { return GetInputStream(); }

		internal void SetInputStream(ByteStream2 value)
		{
			inputStream = value;
		}
		internal void N(ByteStream2 value) { SetInputStream(value); }

		internal ByteStream2 GetOutputStream()
		{
			return outputStream;
		}
		internal ByteStream2 C() { return GetOutputStream(); }

		internal void SetOutputStream(ByteStream2 value)
		{
			outputStream = value;
		}
		internal void r(ByteStream2 value) { SetOutputStream(value); }

		internal string GetCharset()
		{
			return charset;
		}

		internal void SetCharset(string value)
		{
			charset = value;
		}
	}
}
