/*
 * Describes one MIME body part carrying EDI data. The payload can be a byte array, an input stream
 * or a file path, alongside an output stream, a content type, a description and a file name.
 * Setting the content type also extracts its charset parameter. The path and name setters derive
 * the file name, which defaults to rfc1767.edi.
 */
using System;

namespace Ixvazo
{
	
	internal class MimeDocument2 : AtomBase
	{
		private string charset;
		
		private ByteStream2 inputSource;
		
		private ByteStream2 outputTarget;

		private byte[] content = PlatformInfo.EmptyBytes;
		
		private string contentType = "application/edi-x12";
		
		private string encodingName = "";
		
		private string fileName = "rfc1767.edi";
		
		private string description = "";
		
		public MimeDocument2()
		{
		}
		
		public MimeDocument2(byte[] data, string type)
		{
			SetContent(data);
			SetContentType(type);
		}
		
		public MimeDocument2(ByteStream2 stream, string type)
		{
			SetInputSource(stream);
			SetContentType(type);
		}
		
		public MimeDocument2(byte[] data, string type, string name) : this(data, type)
		{
			SetFileNameFromParameter(name);
		}
		
		public MimeDocument2(ByteStream2 stream, string type, string name) : this(stream, type)
		{
			SetFileNameFromParameter(name);
		}
		
		public MimeDocument2(string path, string type)
		{
			SetEncoding(path);
			SetContentType(type);
		}
		
		public MimeDocument2(string path, string type, string name):this(path, type)
		{
			SetFileNameFromParameter(name);
		}
		
		public byte[] GetContent()
		{
			return content;
		}

		public void SetContent(byte[] data)
		{
			// Null is stored as PlatformInfo.EmptyBytes.
			content = data == null ? PlatformInfo.EmptyBytes : data;
		}
		
		public void SetContentRange(byte[] data, int start, int length)
		{
            content = StringHelper.CopyRange(data, start, length);
        }
		
		public string GetContentType()
		{
			return contentType;
		}
		
		/// <summary>
		/// Keeps the full string and scans its parameters. A later charset parameter overrides an
		/// earlier one, and a type without one leaves charset unchanged.
		/// </summary>
		public void SetContentType(string type)
		{
			contentType = type;
			ObjectList parameters = MimeParameter.ParseParameters(type);
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				MimeParameter parameter = (MimeParameter) parameters.GetItem(i);
				if (parameter.MatchesName("charset"))
				{
					charset = parameter.GetValue();
				}
			}
		}
		
		public string GetEncodingName()
		{
			return encodingName;
		}
		
		/// <summary>
		/// Stores the path and takes the file name from its last part; a path ending in orders.edi
		/// sets fileName to orders.edi.
		/// </summary>
		public void SetEncoding(string path)
		{
			encodingName = path;
			SetFileNameFromParameter(new FilePath(path).GetFileName());
		}
		
		public void SetEncodingNameOnly(string path)
		{
			encodingName = path;
        }

		public string GetDescription()
		{
			return description;
		}
		
		public void SetDescription(string text)
		{
			description = text;
		}
		
		public ByteStream2 GetInputSource()
		{
			return inputSource;
		}
		
		public void SetInputSource(ByteStream2 stream)
		{
			inputSource = stream;
		}
		
		public ByteStream2 GetOutputTarget()
		{
			return outputTarget;
		}
		
		public void SetOutputTarget(ByteStream2 stream)
		{
			outputTarget = stream;
		}
		
		public string GetFileName()
		{
			return fileName;
		}
		
		/// <summary>
		/// Strips double quotes from both ends, so "data.edi" in quotes becomes data.edi. A null or
		/// empty name keeps the current file name.
		/// </summary>
		public void SetFileNameFromParameter(string name)
		{
			if (name != null && !name.Equals(""))
			{
				int start = 0;
				int end = name.Length;
				while (start < name.Length && name[start] == '"')
				{
					start++;
				}

				while (end > start && name[end - 1] == '"')
				{
					end--;
				}

				fileName = StringHelper.Substring(name, start, end);
			}
		}
		
		public void SetCharset(string value)
		{
			charset = value;
		}
		
		public override string GetCharset()
		{
			return charset;
		}
	}
}
