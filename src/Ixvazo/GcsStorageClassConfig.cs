/*
 * Configures an S3ClientBase for ConfigEntry, ConfigRecord and MessageEnvelope entries.
 * ApplyConfigProperty treats a valueless property as a read that returns the current value, and a
 * property with a value as a write that returns an empty string. A fixed set of names is refused,
 * and unmatched names fall through to the base. The storage class is kept as text in StorageClass
 * and exchanged with callers as an integer code through GetStorageClass and SetStorageClass.
 * Part-added notifications are discarded.
 */
namespace Ixvazo
{
	/// <summary>
	/// S3-compatible client that maps the Google Cloud Storage storage classes and
	/// rejects configuration settings the service does not support.
	/// </summary>
	internal class GcsStorageClassConfig:S3ClientBase<ConfigEntry, ConfigRecord, MessageEnvelope>
	{
		/// <summary>
		/// Code 1 has no matching name: it is stored as empty text, and empty or unknown text reads
		/// back as 1.
		/// </summary>
		private const int StorageClassStandard = 1;
		private const int StorageClassMultiRegional = 2;
		private const int StorageClassRegional = 3;
		private const int StorageClassNearline = 4;
		private const int StorageClassColdline = 5;
		private const string MultiRegionalName = "MULTI_REGIONAL";
		private const string RegionalName = "REGIONAL";
		private const string NearlineName = "NEARLINE";
		private const string ColdlineName = "COLDLINE";

		private ObjectList bucketItems = new ObjectList();
		private ObjectList objectItems = new ObjectList();
		private ObjectList partItems = new ObjectList();
		
		/// <summary>
		/// Unlike the forwarders, this constructor keeps no reference to the parent.
		/// </summary>
		public GcsStorageClassConfig(object parent, object config):base(parent, config, 2)
		{
		} // <init>
		
		protected internal override ConfigEntry NewBucketEntry()
		{
			return new ConfigEntry();
		}
		
		protected internal override ConfigRecord NewObjectEntry()
		{
			return new ConfigRecord();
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
			return this.objectItems;
		}
		
		protected internal override ObjectList GetPartItems()
		{
			return partItems;
		}
		
		protected internal override string ApplyConfigProperty(ConfigProperty config)
		{
			if (config.IsNamed("AccessKey"))
			{
				// Valueless means a read that returns at once; a set falls through to the trailing
				// empty-string return.
				if (config.IsValueless())
					return GetSyncLock();
				else
					ApplyConfig(config.GetRawValue());
			}
			else if (config.IsNamed("SecretKey"))
			{
				if (config.IsValueless())
					return GetSecretAccessKey();
				else
					SetSecretAccessKey(config.GetRawValue());
			}
			else if (config.IsNamed("StorageClass"))
			{
				// Reads back as a number string, for example stored NEARLINE gives "4"; a set
				// expects an integer code.
				if (config.IsValueless())
					return GetStorageClass().ToString();
				else
					SetStorageClass(config.GetIntValue());
			}
			else if (config.IsNamed("CopyPartRange") || config.IsNamed("EnableTransferAcceleration") || config.IsNamed("IncludePartMD5") || config.IsNamed("MaxParts") || config.IsNamed("PartNumberMarker") || config.IsNamed("ProductToken") || config.IsNamed("ResponseCacheControl") || config.IsNamed("ResponseContentDisposition") || config.IsNamed("ResponseContentEncoding") || config.IsNamed("ResponseContentLanguage") || config.IsNamed("ResponseContentType") || config.IsNamed("ResponseExpires") || config.IsNamed("SessionToken") || config.IsNamed("SimpleUploadLimit") || config.IsNamed("UserToken") || config.IsNamed("UseServerSideEncryption") || config.IsNamed("UseTransferAcceleration"))
			{
			// These names reach neither the base nor the cases above.
			throw new PgpException(202, "Unknown config property name \"" + config.GetName() + "\".");
			}
			else
				return base.ApplyConfigProperty(config);
			
			// Return an empty string on successful SetConfig()
			return "";
		} // SetConfig
		
		/// <summary>
		/// Checks the four names in order; anything else, including empty text, yields 1.
		/// </summary>
		private int GetStorageClass()
		{
			if (StorageClass.Equal(MultiRegionalName))
				return StorageClassMultiRegional;
			if (StorageClass.Equal(RegionalName))
				return StorageClassRegional;
			if (StorageClass.Equal(NearlineName))
				return StorageClassNearline;
			if (StorageClass.Equal(ColdlineName))
				return StorageClassColdline;
			return StorageClassStandard;
		} // GetStorageClass
		
		/// <summary>
		/// Codes 2 through 5 store a name. Any other code, such as 1, 0 or 9, clears the text, so
		/// SetStorageClass(9) then reads back as 1.
		/// </summary>
		private void SetStorageClass(int storageClass)
		{
			switch (storageClass)
			{
				
				case StorageClassMultiRegional: 
					StorageClass.SetText(MultiRegionalName);
					break;
				
				case StorageClassRegional: 
					StorageClass.SetText(RegionalName);
					break;
				
				case StorageClassNearline: 
					StorageClass.SetText(NearlineName);
					break;
				
				case StorageClassColdline:
					StorageClass.SetText(ColdlineName);
					break;
				
				default: 
					StorageClass.Clear();
					break;
				
			}
		} // SetStorageClass
		
		/// <summary>
		/// Empty override: part details are not reported anywhere.
		/// </summary>
		public override void OnPartAdded(int index, string key, string name, long size, string firstDetail, string secondDetail, string thirdDetail)
		{
		}
	}

	/// <summary>
	/// Adds no members; both constructors pass their arguments straight to ExchangeIdentity.
	/// </summary>
	internal sealed class ConfigEntry:ExchangeIdentity
	{
		public ConfigEntry():base()
		{
		} // <init>

		public ConfigEntry(string firstPart, string secondPart, string thirdPart, string fourthPart):base(firstPart, secondPart, thirdPart, fourthPart)
		{
		} // <init>
	}

	internal sealed class ConfigRecord:TransferOptions
	{
		public ConfigRecord():base()
		{
		} // <init>

		/// <summary>
		/// Fills the other fields with empty strings and a size of 0.
		/// </summary>
		public ConfigRecord(string key):this(key, "", 0L, "", "", "", "")
		{
		} // <init>

		/// <summary>
		/// Passes its seven values through and supplies an empty eighth string to TransferOptions.
		/// </summary>
		public ConfigRecord(string key, string secondLabel, long sizeLimit, string thirdLabel, string fourthLabel, string fifthLabel, string sixthLabel):base(key, secondLabel, sizeLimit, thirdLabel, fourthLabel, fifthLabel, sixthLabel, "")
		{
		} // <init>
	}
}
