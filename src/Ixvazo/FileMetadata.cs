/*
 * Maps a header line of field names onto value lines from a listing. Construction parses the
 * header into trimmed field names split on spaces and semicolons. ParseValues splits a value line
 * the same way and assigns each token by position to the file name, time or size, which the
 * getters then return.
 */
#pragma warning disable 1591

namespace Ixvazo {
    //
    // Analyze FTP LIST results.
    //
    internal sealed class FileMetadata {
        /// <summary>
        /// Field names in header order; the position of a name here selects which value token feeds
        /// it.
        /// </summary>
        private string[] _fieldNames = null;
        private string _source = null;
        private bool _isMarked = false;
        private long _fileSize = 0;
        private string _fileTime = "";
        private string _fileName = "";
        internal FileMetadata(string v) {
            Parse(v);
        }
        public string GetSource() {
            return _source;
        }
        public void Parse(string v) {
            ObjectList av = new ObjectList();
            PathQuery ao = new PathQuery(v, " ;");
            while (ao.HasMoreTokens()) {
                string s2 = ao.NextToken();
                s2 = s2.Trim();
                av.Add(s2);
            }
            _fieldNames = (string[])av.ToArray(typeof(string));
            _source = v;
        }
        public bool IsMarked() {
            return _isMarked;
        }
        public long GetFileSize() {
            return _fileSize;
        }
        public string GetFileTime() {
            return _fileTime;
        }
        public string GetFileName() {
            return _fileName;
        }
        public void ParseValues(string v) {
            PathQuery ao = new PathQuery(v, " ;");
            // Stops at whichever runs out first; extra value tokens are ignored and unmatched
            // names leave their values unchanged. Example: header "filesize;filename" and values
            // "1024 a.txt" give size 1024 and name "a.txt".
            for (int i0 = 0; i0 < _fieldNames.Length && ao.HasMoreTokens(); i0++) {
                string s1 = ao.NextToken();
                string tag = _fieldNames[i0];
                if (StringHelper.EqualsIgnoreCase(tag, "filename")) {
                    _fileName = s1;
                } else if (StringHelper.EqualsIgnoreCase(tag, "filetime")) {
                    // Several "filetime" columns join with single spaces, so tokens "A" and "B"
                    // give "A B"; the field is not cleared here, so repeated calls keep appending.
                    if (0 < _fileTime.Length) _fileTime += " ";
                    _fileTime += s1;
                } else if (StringHelper.EqualsIgnoreCase(tag, "filesize")) {
                    // long.Parse throws FormatException on a non-numeric token, ending the parse
                    // with fields filled only up to that point.
                    _fileSize = long.Parse(s1);
                }
            }
        }
    }
}
