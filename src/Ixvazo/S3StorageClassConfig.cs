/*
 * Adapts the generic bucket, object and part client by supplying fresh entry objects and three
 * item lists owned by this instance. It maps the textual StorageClass setting to and from integer
 * codes 1 to 7 through the "StorageClass" config property. Bit and part-metadata reports go to the
 * owner only when the owner implements IBufferSink2; otherwise they are dropped.
 */
namespace Ixvazo
{
	internal sealed class S3StorageClassConfig : S3ClientBase<ExchangeIdentity, TransferOptions, MessageEnvelope>
	{
		private const int StorageClassStandard = 1;

		private const int StorageClassReducedRedundancy = 2;

		private const int StorageClassStandardIa = 3;

		private const int StorageClassOneZoneIa = 4;

		private const int StorageClassIntelligentTiering = 5;

		private const int StorageClassGlacier = 6;

		private const int StorageClassDeepArchive = 7;

		private const string ReducedRedundancyName = "REDUCED_REDUNDANCY";

		private const string StandardIaName = "STANDARD_IA";

		private const string OneZoneIaName = "ONEZONE_IA";

		private const string IntelligentTieringName = "INTELLIGENT_TIERING";

		private const string GlacierName = "GLACIER";

		private const string DeepArchiveName = "DEEP_ARCHIVE";

		private IBufferSink2 bufferSink;

		/// <summary>
		/// Each list is created once per instance and handed out by the matching Get...Items
		/// override, so callers share the same list rather than a copy.
		/// </summary>
		private ObjectList bucketItems = new ObjectList();

		private ObjectList objectItems = new ObjectList();

		private ObjectList partItems = new ObjectList();

		public S3StorageClassConfig(object owner, object context)
			: base(owner, context, 0)
		{
			// The sink is captured once at construction. An owner that is not an IBufferSink2
			// leaves it null, so ReportBits and OnPartAdded then do nothing.
			if (owner is IBufferSink2)
			{
				bufferSink = (IBufferSink2)owner;
			}
		}

		protected internal override ExchangeIdentity NewBucketEntry()
		{
            return new ExchangeIdentity();
		}

		protected internal override TransferOptions NewObjectEntry()
		{
			return new TransferOptions();
		}

		protected internal override MessageEnvelope NewPartEntry()
		{
			return new MessageEnvelope();
		}

		protected internal override ObjectList GetBucketItems()
		{
			return bucketItems;
		}

		protected internal override ObjectList GetObjectItems()
		{
			return objectItems;
		}

		protected internal override ObjectList GetPartItems()
		{
			return partItems;
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("StorageClass"))
			{
				// A valueless property is a read and returns the current code as text, for example
				// "6" when StorageClass is GLACIER. A property with a value writes the code
				// instead.
				if (property.IsValueless())
				{
					return GetStorageClassCode() + "";
				}
				SetStorageClassCode(property.GetIntValue());
			}
			else
			{
				// Any other property name is handled by the base class.
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		/// <summary>
		/// Compares against the six named classes in turn; any other text maps to 1.
		/// </summary>
		private int GetStorageClassCode()
		{
			if (StorageClass.Equal("REDUCED_REDUNDANCY"))
			{
				return 2;
			}
			if (StorageClass.Equal("STANDARD_IA"))
			{
				return 3;
			}
			if (StorageClass.Equal("ONEZONE_IA"))
			{
				return 4;
			}
			if (StorageClass.Equal("INTELLIGENT_TIERING"))
			{
				return 5;
			}
			if (StorageClass.Equal("GLACIER"))
			{
				return 6;
			}
			if (StorageClass.Equal("DEEP_ARCHIVE"))
			{
				return 7;
			}
			return 1;
		}

		private void SetStorageClassCode(int code)
		{
			switch (code)
			{
			case 2:
				StorageClass.SetText("REDUCED_REDUNDANCY");
				break;
			case 3:
				StorageClass.SetText("STANDARD_IA");
				break;
			case 4:
				StorageClass.SetText("ONEZONE_IA");
				break;
			case 5:
				StorageClass.SetText("INTELLIGENT_TIERING");
				break;
			case 6:
				StorageClass.SetText("GLACIER");
				break;
			case 7:
				StorageClass.SetText("DEEP_ARCHIVE");
				break;
			// Code 1 and any out-of-range code clear StorageClass instead of writing a name.
			// Setting 1 still reads back as 1, through the fallback in GetStorageClassCode.
			default:
				StorageClass.Clear();
				break;
			}
		}

		public override void ReportBits(int offset, int count, bool[] flags)
		{
			if (bufferSink != null)
			{
				bufferSink.ReportBits(offset, count, flags);
			}
		}

		/// <summary>
		/// Forwards the part details unchanged, in the same order, to the sink's ReportMetadata.
		/// </summary>
		public override void OnPartAdded(int partNumber, string key, string uploadId, long size, string eTag, string lastModified, string checksum)
		{
			if (bufferSink != null)
			{
				bufferSink.ReportMetadata(partNumber, key, uploadId, size, eTag, lastModified, checksum);
			}
		}
	}
}
