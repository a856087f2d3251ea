/*
 * Wires S3ClientBase to ExchangeIdentity, TransferOptions and MessageEnvelope entries, with its
 * own bucket, object and part lists handed to the base through the getters. Five config property
 * names are refused, and the rest go to the base. When the parent implements IBlockHandler, bit
 * reports and part metadata are relayed to it; otherwise those callbacks are ignored.
 */
namespace Ixvazo
{
	internal class ConfigForwarder:S3ClientBase<ExchangeIdentity, TransferOptions, MessageEnvelope>
	{
		/// <summary>
		/// Assigned only when the parent passed in is an IBlockHandler; a null handler turns both
		/// callbacks into no-ops.
		/// </summary>
		private IBlockHandler handler;
		/// <summary>
		/// Per-instance lists; the getters below always return these same objects to the base.
		/// </summary>
		private ObjectList bucketItems = new ObjectList();
		private ObjectList objectItems = new ObjectList();

		private ObjectList partItems = new ObjectList();
		public ConfigForwarder(object parent, object config):base(parent, config, 7)
		{
			if (parent is IBlockHandler)
			{
				handler = (IBlockHandler) parent;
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

		protected internal override string ApplyConfigProperty(ConfigProperty config)
		{
			// A match on any of these names throws instead of being passed to the base.
			if (config.IsNamed("EnableTransferAcceleration") || config.IsNamed("UseTransferAcceleration") || config.IsNamed("ProductToken") || config.IsNamed("UserToken") || config.IsNamed("UseServerSideEncryption"))
			{
				throw new PgpException(202, "Unknown config property name \"" + config.GetName() + "\".");
			}
			else
				return base.ApplyConfigProperty(config);
		} // SetConfig

		public override void ReportBits(int first, int second, bool[] bits)
		{
			if (handler != null)
			{
				handler.ReportBits(first, second, bits);
			}
		}

		/// <summary>
		/// Relayed as ReportMetadata, keeping the argument order unchanged.
		/// </summary>
		public override void OnPartAdded(int index, string key, string name, long size, string firstDetail, string secondDetail, string thirdDetail)
		{
			if (handler != null)
			{
				handler.ReportMetadata(index, key, name, size, firstDetail, secondDetail, thirdDetail);
			}
		}

	}
}
