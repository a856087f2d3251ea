/*
 * Holds one folder's coder graph and decoding state, filled by ArchiveReader and used by
 * ArchiveSession to extract. Coders, BindPairs and PackedStreams describe how coder inputs and
 * outputs connect, and the lookup methods search that graph linearly.
 */
namespace Ixvazo
{
    internal sealed class Folder
    {
        /// <summary>
        /// Number of pending file entries this folder feeds, set from the substreams counts.
        /// </summary>
        internal int NumUnpackStreams;
        /// <summary>
        /// Filled by DecryptFolderCoders in the same order as Coders.
        /// </summary>
        internal CoderMethodList Methods = new CoderMethodList();
        internal StreamList Streams = new StreamList();
        internal CodecList Codecs = new CodecList();
        /// <summary>
        /// File entry indexes assigned by ReadArchiveDatabase; ArchiveSession checks them to decide
        /// whether to decode the folder.
        /// </summary>
        internal IntList FileIndices = new IntList();
        internal bool HasCrc;
        internal int Crc;
        internal UInt64List UnpackSizes = new UInt64List();
        internal CoderList Coders = new CoderList();
        internal BindPairList BindPairs = new BindPairList();
        internal IntList PackedStreams = new IntList();
        /// <summary>
        /// Sums NumOutStreams over all coders; ReadUnpackInfo reads this many unpack sizes for the
        /// folder.
        /// </summary>
        internal int GetTotalInStreamCount()
        {
            int count = 0;
            for (int index = 0; index < this.Coders.GetCount(); index++)
            {
                count += this.Coders.Get(index).NumOutStreams;
            }
            return count;
        }
        internal int FindBindPairByInIndex(int inIndex)
        {
            for (int index = 0; index < this.BindPairs.GetCount(); index++)
            {
                if (this.BindPairs.Get(index).InIndex == inIndex)
                {
                    return index;
                }
            }
            return -1;
        }
        /// <summary>
        /// Scans unpack sizes from the end and returns the first one whose index no bind pair uses
        /// as OutIndex. Sizes 500 and 200 with a pair on output 1 give 500; with a pair on output 0
        /// they give 200. Empty sizes give 0.
        /// </summary>
        internal long GetFinalUnpackSize()
        {
            if (this.UnpackSizes.IsEmpty())
            {
                return 0L;
            }
            for (int index = this.UnpackSizes.GetCount() - 1; index >= 0; index--)
            {
                if (this.FindBindPairByOutIndex(index) < 0)
                {
                    return this.UnpackSizes.Get(index);
                }
            }
            return 0L;
        }
        internal int FindBindPairByOutIndex(int outIndex)
        {
            for (int index = 0; index < this.BindPairs.GetCount(); index++)
            {
                if (this.BindPairs.Get(index).OutIndex == outIndex)
                {
                    return index;
                }
            }
            return -1;
        }
        /// <summary>
        /// True when any coder carries the one method id compared below; null or empty Coders give
        /// false.
        /// </summary>
        internal bool IsAesEncrypted()
        {
            if (this.Coders != null && this.Coders.GetCount() > 0)
            {
                int count = this.Coders.GetCount();
                for (int index = 0; index < count; index++)
                {
                    if (this.Coders.Get(index).MethodId == 116459265L)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
