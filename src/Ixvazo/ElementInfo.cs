/*
 * Keeps one element definition as an id string, a text and minimum and maximum counts, all fixed
 * at construction and read through getters. SefFile.AddElementInfo files each instance under
 * GetId(), so the id is its lookup key.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// Holds a data element definition: id, text and count limits.
    /// </summary>
    internal sealed class ElementInfo : AtomBase
    {
        private int minCount;
        private int maxCount;
        private string id = "0";
        private string text = "";

        public ElementInfo() : base()
        {
            id = "0";
            minCount = 0;
            maxCount = 0;
        }

        /// <summary>
        /// Values are stored as passed; nothing checks that minCount is at most maxCount.
        /// </summary>
        public ElementInfo(string id, string text, int minCount, int maxCount) : base()
        {
            this.id = id;
            this.text = text;
            this.minCount = minCount;
            this.maxCount = maxCount;
        }

        public string GetId()
        {
            return id;
        }

        public string GetText()
        {
            return text;
        }

        public int GetMinCount()
        {
            return minCount;
        }

        public int GetMaxCount()
        {
            return maxCount;
        }
    }
}
