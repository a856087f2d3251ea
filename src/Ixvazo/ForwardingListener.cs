/*
 * Plugs into S3ClientBase by supplying fresh entry objects and three per-instance item lists. It
 * passes each listing callback on to the owner when the owner implements IRecordSession; without
 * such an owner, the callbacks do nothing. ApplyConfigProperty answers two property names itself
 * and leaves the rest to the base class.
 */
namespace Ixvazo
{
    internal sealed class ForwardingListener : S3ClientBase<ExchangeIdentity, TransferOptions, MessageEnvelope>
    {
        /// <summary>
        /// Null unless the owner is an IRecordSession; every callback checks it before forwarding.
        /// </summary>
        private IRecordSession session;
        /// <summary>
        /// Each list is created once, and its getter returns the same object every time.
        /// </summary>
        private ObjectList bucketItems = new ObjectList();
        private ObjectList objectItems = new ObjectList();
        private ObjectList partItems = new ObjectList();

        /// <summary>
        /// Starts as an Amazon S3 client (provider 0). Events go to the owner when it is an
        /// IRecordSession.
        /// </summary>
        public ForwardingListener(object owner, object context)
            : base(owner, context, 0)
        {
            if (owner is IRecordSession)
            {
                session = (IRecordSession)owner;
            }
        }

        /// <summary>
        /// Each factory returns a new, separate entry on every call.
        /// </summary>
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

        /// <summary>
        /// For GoogleProjectId and OAuthAuthorization, a valueless property reads the current
        /// value. A property with a value sets it and returns an empty string. Any other name goes
        /// to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("GoogleProjectId"))
            {
                if (property.IsValueless())
                    return GetProjectId();
                SetProjectId(property.GetRawValue());
            }
            else if (property.IsNamed("OAuthAuthorization"))
            {
                if (property.IsValueless())
                    return GetRecordFile();
                SetRecordFile(property.GetRawValue());
            }
            else
            {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        /// <summary>
        /// Callbacks map one to one onto session methods with the same arguments: bucket to
        /// OpenRecord, bits to ReadRecordFlags, metadata to ReadRecordPair, object to
        /// ReadRecordFull, part to ReadRecordDetail, and prefix to ReadRecordName.
        /// </summary>
        public override void NotifyBucketAdded(string name, string creationDate, string ownerId, string ownerName)
        {
            if (session != null)
                session.OpenRecord(name, creationDate, ownerId, ownerName);
        }

        public override void ReportBits(int index, int count, bool[] bits)
        {
            if (session != null)
                session.ReadRecordFlags(index, count, bits);
        }

        public override void NotifyMetadataChanged(string name, string value)
        {
            if (session != null)
                session.ReadRecordPair(name, value);
        }

        /// <summary>
        /// All eleven object fields, including the version and delete-marker flags, are passed
        /// through unchanged.
        /// </summary>
        public override void NotifyObjectInfo(string key, string lastModified, string eTag, long size, string storageClass, string ownerId, string ownerName, string versionId, string uploadId, bool isLatest, bool isDeleteMarker)
        {
            if (session != null)
                session.ReadRecordFull(key, lastModified, eTag, size, storageClass, ownerId, ownerName, versionId, uploadId, isLatest, isDeleteMarker);
        }

        public override void OnPartAdded(int partNumber, string lastModified, string eTag, long size, string storageClass, string ownerId, string ownerName)
        {
            if (session != null)
                session.ReadRecordDetail(partNumber, lastModified, eTag, size, storageClass, ownerId, ownerName);
        }

        public override void NotifyPrefixFound(string prefix, string delimiter)
        {
            if (session != null)
                session.ReadRecordName(prefix, delimiter);
        }
    }
}
