/*
 * Wraps one JsonWriter behind ISimpleWriter. The constructor builds and configures it; paired
 * accessors and a JsonNode item list read and change its state; and the remaining methods each
 * forward a single writer call. Every try block, the constructor's included, rethrows PgpException
 * as CryptoException. Events go the other way through the virtual Notify methods, which pass each
 * one to an optional ILifecycle observer. After Dispose releases the writer, only SetObserver,
 * Dispose and the Notify methods still work.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class TokenReader : ISimpleWriter, IDisposable
	{
		/// <summary>
		/// Token type codes returned by GetTokenType. GetTokenTypeName maps each one to its
		/// upper-case name.
		/// </summary>
		public const int ObjectType = 0;
		public const int ArrayType = 1;
		public const int StringType = 2;
		public const int NumberType = 3;
		public const int BoolType = 4;
		public const int NullType = 5;
		/// <summary>
		/// Created in the constructor and set to null by Dispose. Every member that reads it
		/// dereferences it directly, so none of them may be called after disposal.
		/// </summary>
		private JsonWriter writer;
		/// <summary>
		/// Optional. When it is null, the Notify methods drop their events.
		/// </summary>
		private ILifecycle observer;
		/// <summary>
		/// The shorter constructors chain to the three-argument one, with null for the observer and
		/// owner they lack.
		/// </summary>
		public TokenReader() : this(null)
		{
		}
		public TokenReader(ILifecycle observer) : this(observer, null)
		{
		}
		public TokenReader(ILifecycle observer, object owner)
		{
			this.observer = observer;
			try
			{
				// With no owner, the wrapper itself is passed as owner. A PgpException anywhere in
				// this block is rethrown as CryptoException, so no half-built wrapper is returned.
				writer = new JsonWriter(this, owner == null ? this : owner);
				// The wrapper starts with master-thread use and the ready flag on, the DOM flag
				// off, and empty strings given to the eight string-taking setup calls.
				writer.SetUseMasterThread(true);
				writer.SetInputText("");
				writer.ParseLong("");
				writer.ResetOutputText("");
				writer.ParseInt("");
				writer.SetDomFlag(false);
				writer.SetReadyFlag(true);
				writer.ThrowIfUnsupported("");
				writer.SetExpectedRoot("");
				writer.SetFilterPath("");
				writer.PassThrough("");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clearing the field after disposing makes a repeated Dispose call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}
		public void SetObserver(ILifecycle observer)
		{
			this.observer = observer;
		}
		public bool GetAllowTrailing()
		{
			return writer.GetSyncLock();
		}
		/// <summary>
		/// Like every setter here, this rewraps only PgpException as CryptoException; other
		/// exceptions propagate unchanged.
		/// </summary>
		public void SetAllowTrailing(bool value)
		{
			try
			{
				writer.SetUseMasterThread(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetCurrentValue()
		{
			return writer.GetInputText();
		}
		/// <summary>
		/// GetCurrentValue and SetCurrentValue both use the writer's input text, which the
		/// constructor set to an empty string.
		/// </summary>
		public void SetCurrentValue(string value)
		{
			try
			{
				writer.SetInputText(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKey()
		{
			return writer.GetLastError();
		}
		public void SetKey(string key)
		{
			try
			{
				writer.ParseLong(key);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetRawToken()
		{
			return writer.GetOutputText();
		}
		/// <summary>
		/// GetRawToken reads the writer's output text, and this setter resets it to the given
		/// token.
		/// </summary>
		public void SetRawToken(string token)
		{
			try
			{
				writer.ResetOutputText(token);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetDelimiter()
		{
			return writer.IsLegacyPlatformSecurity();
		}
		public void SetEscapeChar(string value)
		{
			try
			{
				writer.ParseInt(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool GetSkipWhitespace()
		{
			return writer.GetDomFlag();
		}
		public void SetSkipWhitespace(bool value)
		{
			try
			{
				writer.SetDomFlag(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool GetStrict()
		{
			return writer.GetActiveThread();
		}
		public void SetStrict(bool value)
		{
			try
			{
				writer.SetReadyFlag(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// These methods edit the collection returned by GetDelay directly and have no try block,
		/// so errors from that collection propagate as raised.
		/// </summary>
		public void RemoveItem(int index)
		{
			writer.GetDelay().RemoveAt(index);
		}
		public void ClearItems()
		{
			writer.GetDelay().Clear();
		}
		/// <summary>
		/// Each call appends a fresh JsonNode. GetItemName and GetItemValue cast entries back to
		/// that type.
		/// </summary>
		public void AddItem()
		{
			writer.GetDelay().Add(new JsonNode());
		}
		public int GetItemCount()
		{
			return writer.GetDelay().Count;
		}
		public string GetItemName(int index)
		{
			return ((JsonNode)writer.GetDelay()[index]).GetName();
		}
		public string GetItemValue(int index)
		{
			return ((JsonNode)writer.GetDelay()[index]).GetKey();
		}
		public string GetSource()
		{
			return writer.GetAbsoluteTimeout();
		}
		public void SetSource(string source)
		{
			try
			{
				writer.ThrowIfUnsupported(source);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetTokenType()
		{
			return writer.OpenRecordFile();
		}
		/// <summary>
		/// For example, a token type of 3 yields NUMBER. A value outside 0 to 5, such as 7, throws
		/// a PgpException inside the try, and the catch below turns it into a CryptoException.
		/// </summary>
		public string GetTokenTypeName()
		{
			try
			{
				// This call sits inside the try, so a PgpException from the writer is wrapped the
				// same way as an invalid value.
				int tokenType = GetTokenType();
				switch (tokenType)
				{
				case ObjectType:
					return "OBJECT";
				case ArrayType:
					return "ARRAY";
				case StringType:
					return "STRING";
				case NumberType:
					return "NUMBER";
				case BoolType:
					return "BOOL";
				case NullType:
					return "NULL";
				default:
					throw new PgpException("The Enum value '" + tokenType + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetRawText()
		{
			return writer.GetExpectedRoot();
		}
		public void SetRawText(string text)
		{
			try
			{
				writer.SetExpectedRoot(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetEscaped()
		{
			return writer.GetEndElementFlag();
		}
		public string GetUnescaped()
		{
			return writer.GetFilterPath();
		}
		public void SetEscaped(string text)
		{
			try
			{
				writer.SetFilterPath(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetLiteral()
		{
			return writer.GetBufferedText();
		}
		public string GetPrefix()
		{
			return writer.GetErrorMessage();
		}
		public void SetLiteral(string text)
		{
			try
			{
				writer.PassThrough(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The array, offset and count are forwarded unchanged. No range check happens here, so
		/// bounds checking is left to the writer.
		/// </summary>
		public void AppendChars(char[] chars, int offset, int count)
		{
			try
			{
				writer.WriteChars(chars, offset, count);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ResolveName(string name)
		{
			try
			{
				return writer.ApplyConfig(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Each method from here to IsMatch forwards a single writer call with the same
		/// PgpException wrapping. The writer call decides what happens, not the wrapper's name.
		/// </summary>
		public void SkipToken()
		{
			try
			{
				writer.WriteEndArray();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SkipValue()
		{
			try
			{
				writer.WriteEndObject();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SkipComment()
		{
			try
			{
				writer.FlushStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// FindIndex, ReadTokenAt and CountTokens query the writer's scope: the value at an index,
		/// the name at an index, and the depth.
		/// </summary>
		public int FindIndex(int index)
		{
			try
			{
				return writer.GetScopeValue(index);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string ReadTokenAt(int index)
		{
			try
			{
				return writer.GetScopeName(index);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int CountTokens()
		{
			try
			{
				return writer.GetScopeDepth();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool HasToken(string token)
		{
			try
			{
				return writer.HasPendingElement(token);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ReplaceSpan(string name, string value, int start, int end)
		{
			try
			{
				writer.WriteRecord(name, value, start, end);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void InsertSpan(string text, int start, int end)
		{
			try
			{
				writer.WriteRangeValue(text, start, end);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void PushScope(string name)
		{
			try
			{
				writer.RaiseNotImplemented(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void PopScope()
		{
			try
			{
				writer.ProcessInput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void PushName(string name)
		{
			try
			{
				writer.WritePropertyName(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void MergeToken(string name, string value, int format)
		{
			try
			{
				writer.WritePropertyWithValue(name, value, format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void PrependText(string text)
		{
			try
			{
				writer.WriteStringValue(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ExpectToken(string token, int format)
		{
			try
			{
				writer.WriteToken(token, format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ReadHeader()
		{
			try
			{
				writer.ResetParser();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ReadFooter()
		{
			try
			{
				writer.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SkipSpace()
		{
			try
			{
				writer.FinishWriting();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// ReadFromStream sets the writer's input stream and WriteToStream sets its output stream.
		/// An InvalidCastException from the ByteStream2 cast is not caught and passes through
		/// unwrapped.
		/// </summary>
		public void ReadFromStream(Stream stream)
		{
			try
			{
				writer.SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SkipTo(string text)
		{
			try
			{
				writer.SetNamespaceDeclaration(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteToStream(Stream stream)
		{
			try
			{
				writer.SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void BindParameter(string name, int format)
		{
			try
			{
				writer.WriteNamedToken(name, format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Reset()
		{
			try
			{
				writer.WriteStartArray();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void Rewind()
		{
			try
			{
				writer.WriteStartObject();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool IsMatch(string name)
		{
			try
			{
				return writer.IsKnownName(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The Notify methods are virtual so a subclass can intercept events. Each reads the
		/// observer at call time and passes its arguments through unchanged.
		/// </summary>
		public virtual void NotifyString(string value)
		{
			if (observer != null)
			{
				observer.OnString(value);
			}
		}
		public virtual void NotifyNull()
		{
			if (observer != null)
			{
				observer.OnNull();
			}
		}
		public virtual void NotifyPropertyName(string name)
		{
			if (observer != null)
			{
				observer.OnPropertyName(name);
			}
		}
		public virtual void NotifyIndexedValue(int index, string value)
		{
			if (observer != null)
			{
				observer.OnIndexedValue(index, value);
			}
		}
		public virtual void NotifyNumber(string value)
		{
			if (observer != null)
			{
				observer.OnNumber(value);
			}
		}
		public virtual void NotifyBoolean(string value)
		{
			if (observer != null)
			{
				observer.OnBoolean(value);
			}
		}
		public virtual void NotifyEndObject()
		{
			if (observer != null)
			{
				observer.OnEndObject();
			}
		}
		public virtual void NotifyRaw(string value)
		{
			if (observer != null)
			{
				observer.OnRaw(value);
			}
		}
	}
}
