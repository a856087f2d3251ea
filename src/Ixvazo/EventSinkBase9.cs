/*
 * Implements every IFieldSender handler as an empty virtual method, so a subclass overrides only
 * the events it needs and ignores the rest. KeyContainer2 forwards each of its Raise and Notify
 * calls to the matching handler when such an object is its listener. None of these defaults reads
 * or changes its arguments.
 */
using System;

namespace Ixvazo
{
	internal abstract class EventSinkBase9 : IFieldSender
	{
		public virtual void OnEntryListed(string sdpUrlNodeId, string sdpUserName, string sdpPassword, string[] nodeList)
		{
		}
		public virtual void OnEntryDeleted(string nodeId)
		{
		}
		/// <summary>
		/// Arrays such as nodeVisibility arrive as references, so an override that writes into an
		/// element changes the array its caller still holds.
		/// </summary>
		public virtual void OnFlagsChanged(string nodeId, int nodeStatus, bool[] nodeVisibility)
		{
		}
		public virtual void OnSubjectCreated(string sdpUrlNodeId, string sdpUserName, string sdpPassword, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnKeyPairGenerated(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnCertificateImported(string sdpUrlNodeId, string sdpUserName, string sdpPassword, bool isSaveGetOverrideNodeId, string[] docsGuid, string[] srcDocsName, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnRecordUpdated(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnLabelCleared(string nodeId)
		{
		}
		public virtual void OnCounterAdvanced(string sdpUrlNodeId, string sdpUserName, int iVersion, int LevelRetrieval, string ClusterGUID)
		{
		}
		public virtual void OnValueSet(string nodeId, int nodeStatus, string nodeGUID)
		{
		}
		public virtual void OnRecordRemoved(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnSignatureCompleted(string sdpUrlNodeId, string sdpUserName, long docHandle, bool isSaveGetOverrideNodeId, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnDataExported(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnDataImported(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnItemAdded(string sdpUrlNodeId, string sdpUserName, string sdpPassword, bool isSaveGetOverrideNodeId, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnBundleSaved(string sdpUrlNodeId, string sdpUserName, long docHandle, bool isSaveGetOverrideNodeId, bool forceDownload, bool IncludeSignDeep, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
		}
		public virtual void OnAttributeSet(string nodeId, int nodeStatus, string nodeGUID, string nodeTimeStamp)
		{
		}
		public virtual void OnAttributeRemoved(string nodeId, int nodeStatus, string nodeGUID)
		{
		}
		/// <summary>
		/// KeyContainer2.NotifyBlob passes newDocFile and isExceptionOccured on without copying, so
		/// an override reads and writes the caller's own arrays.
		/// </summary>
		public virtual void OnBlobWritten(string sdpUrlNodeId, byte[] newDocFile, string targetdocspath, string targetdocsname, string owner, bool[] isExceptionOccured)
		{
		}
		public virtual void OnChainResolved(string sdpUrlNodeId, string sdpUserName, string sdpPassword, int[] versionsOrder, string[] retrievedDocs, string[] guidDocs, string[] DocNames)
		{
		}
		/// <summary>
		/// For three events the handler names differ from KeyContainer2's methods: NotifyBlob,
		/// NotifyStrings and NotifyPair reach OnBlobWritten, OnChainResolved and OnPairCleared.
		/// </summary>
		public virtual void OnPairCleared(string sdpURLNodeId, string sdpUserName)
		{
		}
		public virtual void OnTagAssigned(string nodeId, string nodeGUID, int maxnode)
		{
		}
		/// <summary>
		/// Offset is a long and Doc a raw byte array, both passed through unchanged by
		/// KeyContainer2.RaiseSealedPayload.
		/// </summary>
		public virtual void OnSealedPayload(string sdpURLNodeId, string sdpUserName, int Version, long Offset, byte[] Doc)
		{
		}
		public virtual void OnKeyFileWritten(string sdpUrlNodeId, string sdpUserName, int iVersion, string Disposition, string targetdocspath, string[] origDocsName, string[] targetDocsName, bool[] isExceptionOccured)
		{
		}

		/// <summary>
		/// Protected and empty: the class is abstract, so it is only ever constructed as the base
		/// of a subclass.
		/// </summary>
		protected EventSinkBase9 ()
		{
		}
	}
}
