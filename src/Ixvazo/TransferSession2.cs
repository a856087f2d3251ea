/*
 * Client session built on S3ClientBase, supplying the concrete entry types and the lists holding
 * bucket, object and part entries. It adds a rename that sends a Destination header, plus optional
 * Overwrite and prefix headers, and the OverwriteOnRename config property controlling the
 * Overwrite header. Progress and part metadata callbacks go to the owner when it implements
 * IBlockReader and are dropped otherwise. Reset restores the rename default and empties the two
 * cached records in place.
 */
namespace Ixvazo
{
	using Stream = System.IO.Stream;

	internal sealed class TransferSession2 : S3ClientBase<DefaultExchangeIdentity, DefaultTransferOptions, DefaultMessageEnvelope>
	{
		private const string DestinationHeader = "Destination";
		private const string ComplianceMode = "compliance";
		private bool overwriteOnRename;
		private IBlockReader blockReader;
		private ObjectList bucketItems = new ObjectList();
		private ObjectList objectItems = new ObjectList();
		private ObjectList partItems = new ObjectList();
		private ElementDefinition2 pageCache = new ElementDefinition2();
		private QualifierSet rangeCache = new QualifierSet();

		public TransferSession2(object owner, object context) : base(owner, context, 3)
		{
			if (owner is IBlockReader)
			{
				blockReader = (IBlockReader)owner;
			}
			// Runs after the owner check; Reset restores the same defaults after the base reset.
			InitializeDefaults();
		}

		private void InitializeDefaults()
		{
			overwriteOnRename = true;
			pageCache.ResetDefinition();
			rangeCache.ResetQualifiers();
		}

		protected internal override DefaultExchangeIdentity NewBucketEntry()
		{
			return new DefaultExchangeIdentity();
		}

		protected internal override DefaultTransferOptions NewObjectEntry()
		{
			return new DefaultTransferOptions();
		}

		protected internal override DefaultMessageEnvelope NewPartEntry()
		{
			return new DefaultMessageEnvelope();
		}

		protected internal override ObjectList GetBucketItems()
		{
			return this.bucketItems;
		}

		protected internal override ObjectList GetObjectItems()
		{
			return this.objectItems;
		}

		protected internal override ObjectList GetPartItems()
		{
			return this.partItems;
		}

		public ElementDefinition2 IsWindowsPlatform()
		{
			return pageCache;
		}

		public void SetPageCache(ElementDefinition2 value)
		{
			pageCache = value;
		}

		public QualifierSet GetState()
		{
			return rangeCache;
		}

		public void SetRangeCache(QualifierSet value)
		{
			rangeCache = value;
		}

		public override void Reset()
		{
			base.Reset();
			InitializeDefaults();
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("OverwriteOnRename"))
			{
				if (property.IsValueless())
				{
					// A property with no value reads the setting back as bool.ToString gives it:
					// "True" or "False".
					return overwriteOnRename.ToString() ?? "";
				}
				overwriteOnRename = property.GetBooleanValue();
			}
			else
			{
				// These names are refused here with error 202 before the base class sees them; any
				// other name goes to the base.
				if (property.IsNamed("EnableTransferAcceleration") || property.IsNamed("UseTransferAcceleration") || property.IsNamed("StorageClass") || property.IsNamed("ProductToken") || property.IsNamed("UserToken") || property.IsNamed("UseServerSideEncryption"))
				{
					throw new PgpException(202, "Unknown config property name \"" + property.GetName() + "\".");
				}
				return base.ApplyConfigProperty(property);
			}
			// After OverwriteOnRename is set the result is empty text.
			return "";
		}


		public void CompareOrdinal(string source, string destination)
		{
			TextBuffer url = new TextBuffer();
			// The source is composed as the bucket part with an empty object key and sent with the
			// same request code RenameObject uses.
			this.ComposeUrl(source, "", url);
			AddRequestHeader("Destination", destination);
			this.SendRequest(url.GetText(), 8, "");
		}

		public void WriteOverwrite(string source, string destination)
		{
			// Passes true for prefix, so this call also sends the prefix header; WriteAppend sends
			// none.
			this.RenameObject(source, destination, true);
		}

		public void WriteAppend(string source, string destination)
		{
			this.RenameObject(source, destination, false);
		}

		/// <summary>
		/// Renames an object of the current bucket. Overwrite is sent only while OverwriteOnRename
		/// is true; with prefix, every object under the source name is renamed.
		/// </summary>
		private void RenameObject(string source, string destination, bool prefix)
		{
			// A bucket must already be chosen; the URL names the current bucket and the source
			// key.
			RequireBucket();
			TextBuffer url = new TextBuffer();
			this.ComposeUrl(BucketName.GetText(), source, url);
			AddRequestHeader(DestinationHeader, destination);
			if (overwriteOnRename)
			{
				AddRequestHeader("Overwrite", "true");
			}
			if (prefix)
			{
				AddRequestHeader("X-Wasabi-Prefix", "true");
			}
			this.SendRequest(url.GetText(), 8, "");
		}

		public override void ReportBits(int first, int second, bool[] bits)
		{
			if (blockReader != null)
			{
				blockReader.ReportBits(first, second, bits);
			}
		}

		public override void OnPartAdded(int partNumber, string key, string eTag, long size, string lastModified, string storageClass, string owner)
		{
			if (blockReader != null)
			{
				blockReader.ReportMetadata(partNumber, key, eTag, size, lastModified, storageClass, owner);
			}
		}
	}
}
