/*
 * Adapts S3ClientBase to ExchangeIdentity, TransferOptions and MessageEnvelope entries. The base
 * obtains fresh entries from the New*Entry factories and reaches this instance's three lists
 * through the Get*Items overrides. Config handling rejects five property names and hands every
 * other name to the base. Bit and part-metadata callbacks are passed on to the parent only when it
 * implements IBlockStream.
 */
namespace Ixvazo
{
	internal class BufferedConfigForwarder:S3ClientBase<ExchangeIdentity, TransferOptions, MessageEnvelope>
	{
		/// <summary>
		/// Non-null only when the constructor's parent implements IBlockStream; while null, both
		/// reporting overrides do nothing.
		/// </summary>
		private IBlockStream stream;

		/// <summary>
		/// Static, so every instance of this class shares one array.
		/// </summary>
		internal static byte[] SharedBuffer;

		/// <summary>
		/// Each list is made once per instance, and its getter returns that same object, so changes
		/// made through it persist.
		/// </summary>
		private ObjectList bucketItems = new ObjectList();
		private ObjectList objectItems = new ObjectList();

		private ObjectList partItems = new ObjectList();
		public BufferedConfigForwarder(object parent, object config):base(parent, config, 9)
		{
			if (parent is IBlockStream)
			{
				this.stream = (IBlockStream) parent;
			}
		} // <init>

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
			return this.bucketItems;
		}

		protected internal override ObjectList GetObjectItems()
		{
			return this.objectItems;
		}

		protected internal override ObjectList GetPartItems()
		{
			return partItems;
		}


		protected internal override string ApplyConfigProperty(ConfigProperty config)
		{
			// These five names throw an "Unknown config property name" error; any other name,
			// whether read or set, goes to the base.
			if (config.IsNamed("EnableTransferAcceleration") || config.IsNamed("UseTransferAcceleration") || config.IsNamed("ProductToken") || config.IsNamed("UserToken") || config.IsNamed("UseServerSideEncryption"))
			{
				throw new PgpException(202, "Unknown config property name \"" + config.GetName() + "\".");
			}
			else
				return base.ApplyConfigProperty(config);
		} // SetConfig


		public override void ReportBits(int first, int second, bool[] bits)
		{
			if (this.stream != null)
			{
				this.stream.ReportBits(first, second, bits);
			}
		}

		/// <summary>
		/// Forwarded to the stream as ReportMetadata with the arguments in the same order.
		/// </summary>
		public override void OnPartAdded(int index, string key, string name, long size, string firstDetail, string secondDetail, string thirdDetail)
		{
			if (this.stream != null)
			{
				this.stream.ReportMetadata(index, key, name, size, firstDetail, secondDetail, thirdDetail);
			}
		}
	}
}
