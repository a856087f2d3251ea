/*
 * Specializes the generic S3 client base by supplying the entry types it creates for buckets,
 * objects and parts, and the three lists that hold those entries. When the owner implements
 * IBlockProcessor, bit reports and per-part metadata from the base are forwarded to it; otherwise
 * those callbacks do nothing. Six config property names are refused here, and every other name
 * goes to the base.
 */
namespace Ixvazo
{
internal sealed class S3Config : S3ClientBase<ExchangeIdentity, TransferOptions, MessageEnvelope>
{
	private ObjectList bucketItems = new ObjectList();

	private ObjectList objectItems = new ObjectList();

	private ObjectList partItems = new ObjectList();

	private IBlockProcessor blockProcessor;

	public S3Config(object owner, object context)
		: base(owner, context, 1)
	{
		// The owner is kept only as an IBlockProcessor; a null owner or one of another type leaves
		// blockProcessor null, which both callbacks below check before forwarding.
		if (owner is IBlockProcessor)
		{
			blockProcessor = (IBlockProcessor)owner;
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
		// These names throw with code 202 whether they are being read or written, so for example
		// "StorageClass" never reaches the base.
		if (property.IsNamed("EnableTransferAcceleration") || property.IsNamed("UseTransferAcceleration") || property.IsNamed("StorageClass") || property.IsNamed("ProductToken") || property.IsNamed("UserToken") || property.IsNamed("UseServerSideEncryption"))
		{
			throw new PgpException(202, "Unknown config property name \"" + property.GetName() + "\".");
		}
		return base.ApplyConfigProperty(property);
	}

	public override void ReportBits(int first, int count, bool[] bits)
	{
		if (blockProcessor != null)
		{
			blockProcessor.ReportBits(first, count, bits);
		}
	}

	public override void OnPartAdded(int partNumber, string eTag, string lastModified, long size, string uploadId, string key, string extra)
	{
		if (blockProcessor != null)
		{
			blockProcessor.ReportMetadata(partNumber, eTag, lastModified, size, uploadId, key, extra);
		}
	}
}
}
