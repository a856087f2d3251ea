/*
 * Holds one view's name, display name, type, URL, default value and row limit, each text value in
 * its own TextBuffer.
 */
namespace Ixvazo
{
    internal sealed class ViewParams
    {
        private int rowLimit;
        private TextBuffer name = new TextBuffer();
        private TextBuffer displayName = new TextBuffer();
        private TextBuffer type = new TextBuffer();
        private TextBuffer url = new TextBuffer();
        private TextBuffer defaultValue = new TextBuffer();
        public ViewParams()
        {
            rowLimit = 0;
        }
        public string GetName()
        {
            return name.GetText();
        }
        public string GetDisplayName()
        {
            return displayName.GetText();
        }
        /// <summary>
        /// Hides object.GetType and returns the view type text instead.
        /// </summary>
        public new string GetType()
        {
            return type.GetText();
        }
        public string GetUrl()
        {
            return url.GetText();
        }
        public string GetDefault()
        {
            return defaultValue.GetText();
        }
        public int GetRowLimit()
        {
            return rowLimit;
        }
        public void SetName(string value)
        {
            name.SetText(value);
        }
        public void SetDisplayName(string value)
        {
            displayName.SetText(value);
        }
        public void SetType(string value)
        {
            type.SetText(value);
        }
        public void SetUrl(string value)
        {
            url.SetText(value);
        }
        public void SetDefault(string value)
        {
            defaultValue.SetText(value);
        }
        public void SetRowLimit(int value)
        {
            rowLimit = value;
        }
        public object CloneParams()
        {
            // MemberwiseClone makes a shallow copy: the clone shares the original's TextBuffer
            // objects, and only rowLimit is an independent copy.
            return this.MemberwiseClone();
        }
    }
}
