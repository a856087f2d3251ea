/*
 * Runs a second streaming pass that copies the encrypted document to the owning handler and places
 * queued EncryptedKey XML after the elements it was assigned to. InsertKeys receives parallel key
 * and path stacks, joins the paths into the match list and drives the stream. DispatchDefault
 * writes each event first and, after a matching closing event, writes the key for that path. All
 * output and the final FinishWrite go to the handler rather than this writer.
 */
using System;

namespace Ixvazo
{
	internal sealed class EncryptedKeyInserter : NamespaceWriter
	{
		private DefaultEncryptionHandler handler;
		private ValueStack encryptedKeys;
		private ValueStack keyPaths;
		private TextBuffer outputLog = new TextBuffer();
		public EncryptedKeyInserter() : base(null, new object())
		{
		}
		public void InsertKeys(DefaultEncryptionHandler parent, ValueStack keys, ValueStack paths)
		{
			this.handler = parent;
			this.encryptedKeys = keys;
			this.keyPaths = paths;
			TextBuffer pathList = new TextBuffer();
			for (int i = 0; i < this.keyPaths.Count(); i++)
			{
				if (pathList.Length() > 0)
				{
					pathList.Append(",");
				}
				pathList.Append(this.keyPaths.ItemAsText(i));
			}
			this.ApplyConfig(pathList.GetText());
			this.SetMode(2);
			this.outputLog.Clear();
			this.ParseLong(this.FormatOne("Starting to insert EncryptedKeys. XPaths: {0}.", pathList.GetText()));
			base.ProcessWithFlag(0, 0);
			this.WriteFromSources();
			base.ProcessWithFlag(100, 0);
			this.ParseLong("EncryptedData generated.");
			this.LogEncryptedXml();
		}
		private void LogEncryptedXml()
		{
			this.NotifyError("Encrypted XML with encrypted keys:");
			this.NotifyError(this.outputLog.GetText());
			this.outputLog.Clear();
		}
		protected internal override void DispatchDefault(int kind, string content, string name, string prefix, string namespaceUri)
		{
			this.SeekAndProcess(StringHelper.GetBytes(content).Length, 0);
			base.DispatchDefault(kind, content, name, prefix, namespaceUri);
			// When "/" is among the paths, only that key is inserted, after a closing event for
			// which GetOutputText returns 1, and the other paths are not handled. IndexOf returns
			// the first position, so with duplicate paths the first key wins.
			if (this.keyPaths.IndexOf("/") != -1)
			{
				if (kind == 2 && base.GetOutputText() == 1)
				{
					string rootKeyXml = this.encryptedKeys.ItemAsText(this.keyPaths.IndexOf("/"));
					this.ParseLong(this.FormatOne("Inserting EncryptedKey at XPath \"/\", content: {0}.", rootKeyXml));
					this.WriteDefault(0, rootKeyXml);
					return;
				}
			}
			else if (kind == 2 && base.IsPlatformSecurityEnabled().GetMatched())
			{
				// The key chosen is the one at the same stack position as the current matched
				// XPath.
				string keyXml = this.encryptedKeys.ItemAsText(this.keyPaths.IndexOf(base.GetSyncLock()));
				this.ParseLong(this.FormatTwo("Inserting EncryptedKey at XPath \"{0}\", content: {1}.", base.GetSyncLock(), keyXml));
				this.WriteDefault(0, keyXml);
			}
		}
		protected internal override void FinishWrite()
		{
			base.FinishWrite();
			this.handler.FinishWrite();
		}
		protected internal override void WriteDefault(int kind, string text)
		{
			if (((XmlCryptoUtilities)this).GetContext() != null && ((XmlCryptoUtilities)this).GetContext().GetLogLevel() == 3)
			{
				this.outputLog.Append(text);
			}
			this.handler.WriteDefault(kind, text);
		}
	}
}
