namespace Ixvazo
{
    /// <summary>
    /// Holds the properties of one list view as text buffers plus a row limit; every text field
    /// starts as an empty buffer.
    /// </summary>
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
            return name.ToText();
        }
        public string GetDisplayName()
        {
            return displayName.ToText();
        }
        public new string GetType()
        {
            return type.ToText();
        }
        public string GetUrl()
        {
            return url.ToText();
        }
        public string GetDefault()
        {
            return defaultValue.ToText();
        }
        public int GetRowLimit()
        {
            return rowLimit;
        }
        public void SetName(string value)
        {
            name.SetContent(value);
        }
        public void SetDisplayName(string value)
        {
            displayName.SetContent(value);
        }
        public void SetType(string value)
        {
            type.SetContent(value);
        }
        public void SetUrl(string value)
        {
            url.SetContent(value);
        }
        public void SetDefault(string value)
        {
            defaultValue.SetContent(value);
        }
        public void SetRowLimit(int value)
        {
            rowLimit = value;
        }
        /// <summary>
        /// The copy is shallow, so the clone shares the same TextBuffer objects and a setter called
        /// on either instance changes both.
        /// </summary>
        public object CloneParams()
        {
            return this.MemberwiseClone();
        }
    }
}
