namespace Ixvazo {
    using System.IO;
    using System;

    /// <summary>
    /// This class contains some internal helper functions.</summary>
    internal sealed class ListingBuilder {
        /// <summary>
        /// The number of miliseonds in one day.</summary>
        public const long DayMilliseconds = 86400000;

        /// <summary>
        /// The number of miliseonds in 30 days (one month).</summary>
        public const long ThirtyDayMilliseconds = DayMilliseconds * 30;

        /// <summary>
        /// The cache of the representation of the privileges, indexed by the
        /// 3-bit privilege value.</summary>
        private static string[] permissionStrings = { "---", "--x", "-w-", "-wx",
                                              "r--", "r-x", "rw-", "rwx",
                                              "---", "--x" };

        /// <summary>
        /// Converts the given privilege value to it's string representation,
        /// assume the privilege value is a 3-digit octal-like integer.</summary>
        /// <param name="privilege">
        /// The privilege value.</param>
        /// <returns>
        /// The privilege string.</returns>
        public static string FormatUnixPermissions(int privilege) {
            if (privilege < 0) {
                return null;
            }

            int n = privilege % 10;
            privilege /= 10;
            int m = privilege % 10;
            privilege /= 10;
            int l = privilege % 10;
            privilege /= 10;

            if (privilege != 0 || n < 0 || m < 0 || l < 0 ||
                n > 7 || m > 7 || l > 7) {
                return null;
            }

            return permissionStrings[l] + permissionStrings[m] + permissionStrings[n];
        }

        /// <summary>
        /// Calculates the maximum string width of the members of the given
        /// list.</summary>
        /// <param name="strings">
        /// The given list.</param>
        /// <returns>
        /// The pre-calculated string width.</returns>
        private static int GetMaxWidth(ObjectList strings) {
            int preCalcWidth = 0;
            for (int i = 0; i < strings.GetCount(); i++) {
                if ((strings.Get(i)).ToString().Length > preCalcWidth) {
                    preCalcWidth = (strings.Get(i)).ToString().Length;
                }
            }
            return preCalcWidth;
        }

        /// <summary>
        /// Fills an entry in a directory listing to the given lists.
        /// </summary>
        /// <param name="info">
        /// The entry info.</param>
        /// <param name="ti">
        /// The file entry info.</param>
        /// <param name="strPrivilege">
        /// The list to receive the privilege string.</param>
        /// <param name="strOwner">
        /// The list to receive the owner string.</param>
        /// <param name="strGroup">
        /// The list to receive the group string.</param>
        private static void AddEntryColumns(FilePath info,
                                      FileEntry ti,
                                      ObjectList strPrivilege,
                                      ObjectList strOwner,
                                      ObjectList strGroup) {

            string privilege;
            if (info.IsFile())
                privilege = ti.GetFilePermissions();
            else
                privilege = ti.GetDirectoryPermissions();

            string owner = ti.GetFullPath();
            string group = ti.GetName();
            strPrivilege.Add(privilege);
            strOwner.Add(owner);
            strGroup.Add(group);
        }

        /// <summary>
        /// Returns a file's full path, the root part is the specified
        /// directory, and the sub-part is cutted.</summary>
        /// <param name="directory">
        ///     The specified directory.</param>
        /// <param name="curDir">
        ///     The current directory string.</param>
        /// <param name="path">
        ///     The given path.</param>
        /// <returns>
        /// The full path, or empty if failed.</returns>
        public static string CombinePathAfterPrefix(string directory, string curDir, string path) {
            if (curDir.Length > 0 &&  path.StartsWith(curDir,
                                                       StringComparison.Ordinal)) {
                path = StringHelper.Substring(path, curDir.Length).Trim();
                if (path.StartsWith("/", StringComparison.Ordinal) ||
                        path.StartsWith("\\", StringComparison.Ordinal)) {
                    if (path.Length == 1) {
                        path = "";
                    }
                    else
                        path = StringHelper.Substring(path, 1);
                }
            }
            else {
                return "";
            }

            FilePath ff = new FilePath(directory);
            directory = ff.GetPath();

            return Path.Combine(directory, path);
        }

        /// <summary>
        /// Checks if the given path lies under the current directory and
        /// names an existing directory.</summary>
        /// <param name="dir">
        /// The root directory.</param>
        /// <param name="curDir">
        /// The current directory string.</param>
        /// <param name="path">
        /// The given path.</param>
        /// <returns>
        /// True if the directory specified by the given path exists.</returns>
        public static bool IsDirectoryUnderPrefix(string dir, string curDir, string path) {
            if (!path.StartsWith(curDir, StringComparison.Ordinal)) {
                return false;
            }

            if (StringHelper.IsEmpty(dir)) {
                return true;
            }

            return (new FilePath(CombinePathAfterPrefix(dir, curDir, path))).IsDirectory();
        }

        /// <summary>
        /// Combines the specified path and the current directory to a complete
        /// path.</summary>
        /// <param name="curDir">
        /// The current directory string.</param>
        /// <param name="relDir">
        /// The given path (include directory and filename).</param>
        /// <returns>
        /// The complete path.</returns>
        public static string NormalizePath(string curDir, string relDir) {
            string path = "";

            // if the parameter is an absolute path,
            // ignore the current directory
            if (relDir.StartsWith("/", StringComparison.Ordinal)) {
                return relDir;
            }

            // if the parameter is an relative path,
            // combines the current directory together

            if (curDir.EndsWith("/", StringComparison.Ordinal)) {
                path = curDir + relDir;
            }
            else {
                path = curDir + "/" + relDir;
            }

            // process the "/./" , "/../" strings

            var dirs = StringHelper.Split(path, "/", true, false);
            bool found = false;
            int i;
            for (i = 0; i < dirs.Length; i++) {
                if (dirs[i].Equals(".")) {
                    dirs[i] = null;
                    found = true;
                }
                else if (dirs[i].Equals("..")) {
                    for (int j = i - 1; j >= 0; j--) {
                        if (dirs[j] != null && !dirs[j].Equals("..")) {
                            dirs[j] = null;
                            dirs[i] = null;
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (!found) {
                return path;
            }

            // generate the final result
            var bb = new TextBuffer2();
            if (path.StartsWith("/", StringComparison.Ordinal)) {
                bb.AppendText("/");
            }
            for (i = 0; i < dirs.Length; i++) {
                if (dirs[i] != null) {
                    bb.AppendText(dirs[i]);
                    bb.AppendText("/");
                }
            }
            var resultPath = bb.ToText();
            if (!path.EndsWith("/", StringComparison.Ordinal)) {
                resultPath = StringHelper.Substring(resultPath, 0, resultPath.Length - 1);
            }
            return resultPath;
        }
        /// <summary>
        /// Parses a time value string, and sets the modified time
        /// of this file to the given time value.</summary>
        /// <param name="path">
        /// The path (include directory and filename).</param>
        /// <param name="timeval">
        ///     The time value string.</param>
        /// <param name="errmsg">
        ///     The string array to receive the error message.</param>
        /// <returns>
        ///     True if it is successful.</returns>
        public static bool SetModifiedTime(string path, string timeval,
                                 string[] errmsg) {
            var f = new FilePath(path);
            if (!f.IsFile()) {
                errmsg[0] = "The file \"" + path + "\" does not exist.";
                return false;
            }

            if ((timeval.Length != 14) && (timeval.Length != 18)) {
                errmsg[0] = "Invalid time value \"" + timeval +
                    "\"; it should be in the format of 'yyyyMMddHHmmss' " +
                    "or 'yyyyMMddHHmmss.fff'.";
                return false;
            }

            try {
                var date = SyndicationDate.ParseDateWithFormats(timeval, new string[] {
                        "yyyyMMddHHmmss", "yyyyMMddHHmmss.fff"}, false);
                f.SetLastModified(ToUnixMilliseconds(date));
            }
            catch (Exception e) {
                errmsg[0] = PgpException.GetMessage(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Generates a directory listing for the given command, path
        /// information, ASCII end of line string and desired date format.
        /// </summary>
        /// <param name="path">
        /// The local path.</param>
        /// <param name="curDir">
        /// The current directory path.</param>
        /// <param name="command">
        /// The command. Ascii values "LIST" / "MLSD" / "NLST" / "MLST".</param>
        /// <param name="eol">
        /// The ASCII end of line string.</param>
        /// <param name="result">
        /// Output parameter receives the directory listing.</param>
        /// <param name="ti">
        /// The file entry info to use.</param>
        /// <param name="usMobileThreshold">
        /// The number of days within which the listing shows the time of day
        /// instead of the year; 30 days if negative.</param>
        /// <param name="errcode">
        /// Output parameter receives the error code.</param>
        /// <param name="errmsg">
        /// Output parameter receives the error message, if failed.</param>
        public static void FormatListing(string path, string curDir, string command,
                                 string eol, string[] result,
                                        FileEntry ti, int usMobileThreshold,
                                 int[] errcode, string[] errmsg) {

            // separate filter info
            int ls = curDir.LastIndexOf("/", System.StringComparison.Ordinal);
            string filter = "";
            if (ls >= 0) {
                if (command.Equals("LIST") || command.Equals("MLSD")) {
                    string dirPath = StringHelper.Substring(curDir, 0, ls);
                    string curPath = StringHelper.Substring(path, 0, path.Length -
                                           (curDir.Length - dirPath.Length));
                    string sName = StringHelper.Substring(curDir, ls + 1);
                    if (sName.Contains("*") || sName.Contains("?") ||
                            (sName.IndexOf("[", System.StringComparison.Ordinal) >= 0 &&
                             sName.IndexOf("]", System.StringComparison.Ordinal) > sName.IndexOf("[", System.StringComparison.Ordinal))) {
                        if (!((new FilePath(path)).Exists()) && (new FilePath(curPath)).Exists()) {
                            path = curPath;
                            curDir = dirPath;
                            filter = sName;
                            if (path.Length == 0) {
                                path = "/";
                            }
                            if (curDir.Length == 0) {
                                curDir = "/";
                            }
                        }
                    }
                }
            }

            var dir = new FilePath(path);

            if (!dir.Exists()) {
                errcode[0] = 303;
                errmsg[0] = "The directory \"" + path + "\" does not exist.";
                return;
            }

            if (dir.IsFile() &&!command.Equals("MLST")) {
                errcode[0] = 303;
                errmsg[0] = "The \"" + path +
                    "\" is a file, not a directory.";
                return;
            }

            var buffer = new TextBuffer2();
            if (command.Equals("MLST")) {
                var tf1 = new SyndicationDate(dir.LastModified());
                string tf = tf1.FormatUtc("");
                buffer.AppendText("250-Listing " + curDir + eol);

                if (dir.IsDirectory()) {
                    buffer.AppendText(" type=dir" +
                                  ";modify=" + tf +
                                  "; " + curDir + eol);
                }
                else {
                    buffer.AppendText(" type=file" +
                                  ";size=" + dir.SizeInBytes +
                                  ";modify=" + tf +
                                  "; " + curDir + eol);
                }
                buffer.AppendText("250 End");

                result[0] = buffer.ToText();
                return;
            }

            FilePath[] files = dir.ListFilePaths();

            if (command.Equals("NLST")) {
                for (int i = 0; i < files.Length; i++) {
                    buffer.AppendText(files[i].GetName());
                    buffer.AppendText(eol);
                }

                result[0] = buffer.ToText();
                return;
            }

            if (command.Equals("MLSD")) {
                for (int i = 0; i < files.Length; i++) {
                    if (filter.Length > 0 &&  !WildcardMatcher.Matches(files[i].GetName(), filter)) {
                        continue;
                    }

                    buffer.AppendText("type=");
                    if (files[i].IsFile()) {
                        buffer.AppendText("file;");
                        buffer.AppendText("size=" + files[i].SizeInBytes + ";");
                    }
                    else {
                        buffer.AppendText("dir;");
                    }
                    buffer.AppendText("modify=");
                    var tf2 = new SyndicationDate(files[i].LastModified());
                    buffer.AppendText(tf2.FormatUtc(""));
                    buffer.AppendText("; " + files[i].GetName());
                    buffer.AppendText(eol);
                }

                result[0] = buffer.ToText();
                return;
            }

            if (command.Equals("LIST")) {
                long usTime = ((usMobileThreshold < 0) ? DayMilliseconds * 30 :
                                                usMobileThreshold * DayMilliseconds);
                var strPrivileges = new ObjectList();
                var strOwners = new ObjectList();
                var strGroups = new ObjectList();
                var filesize = new ObjectList();
                var lastModified = new ObjectList();
                var curputFilename = new ObjectList();
                var lines = new TextBuffer();
                int i = 0;
                for (; i < files.Length; i++) {
                    if (filter.Length > 0 &&  !WildcardMatcher.Matches(files[i].GetName(), filter)) {
                        continue;
                    }

                    AddEntryColumns(files[i], ti,
                                       strPrivileges, strOwners, strGroups);

                    filesize.Add(((files[i].IsFile() ? files[i].SizeInBytes : 0L).ToString()));
                    string format = "MMM dd  yyyy";
                    if (SystemUtils.GetUnixTimeMillis() - files[i].LastModified() < usTime) {
                        format = "MMM dd HH:mm";
                    }
                    var tf4 = new SyndicationDate(files[i].LastModified());
                    lastModified.Add( tf4.FormatUtc(format));
                    curputFilename.Add( files[i].GetName());
                }

                int widthOwner = GetMaxWidth(strOwners);
                int widthGroup = GetMaxWidth(strGroups);
                string pattern = "%s 1 %" + widthOwner +
                                   "s %" + widthGroup + "s %20s %s %s" +
                                    eol;
                for (i = 0; i < strPrivileges.GetCount(); i++) {
                    lines.AppendFormat(pattern, new object[] { strPrivileges.Get(i),
                            strOwners.Get(i), strGroups.Get(i), filesize.Get(i),
                            lastModified.Get(i), curputFilename.Get(i) });
                }

                result[0] = lines.GetText();
                return;
            }
        }

        /// <summary>
        /// Generates a directory listing from entries loaded from the remote
        /// server, using the given command, ASCII end of line string and
        /// desired date format.
        /// </summary>
        /// <param name="command">
        /// The command. Ascii values "LIST" / "MLSD" / "NLST" / "MLST".</param>
        /// <param name="curDir">
        ///     The current directory path.</param>
        /// <param name="eol">
        ///     The ASCII end of line string.</param>
        /// <param name="ti">
        ///     The file entry info.</param>
        /// <param name="info">
        ///     The information that loaded from the remote server, six
        ///     values per entry.</param>
        /// <param name="usMobileThreshold">
        ///     The number of days within which the listing shows the time of
        ///     day instead of the year; 30 days if negative.</param>
        /// <param name="log">
        ///     The instance to receive warning messages.</param>
        /// <returns>
        ///     The listing text.</returns>
        public static string FormatEntries(string command, string curDir,
                            string eol, FileEntry ti, ObjectList info,
                            int usMobileThreshold, IKeyEntry log) {

            int SIZE = 6;

            // separate filter info
            int ls = curDir.LastIndexOf("/", System.StringComparison.Ordinal);
            string filter = "";
            if (ls >= 0) {
                if (command.Equals("LIST") || command.Equals("MLSD")) {
                    string sName = StringHelper.Substring(curDir, ls + 1);
                    if (sName.Contains("*") || sName.Contains("?") ||
                            (sName.IndexOf("[", System.StringComparison.Ordinal) >= 0 &&
                             sName.IndexOf("]", System.StringComparison.Ordinal) > sName.IndexOf("[", System.StringComparison.Ordinal))) {
                        filter = sName;
                    }
                }
            }

            var buffer = new TextBuffer2();

            if (command.Equals("MLST")) {
                string path = curDir;
                if (ls >= 0) {
                    path = StringHelper.Substring(path, ls + 1);
                }

                for (int i = 0; i < info.GetCount(); i += SIZE) {
                    string name = (string)info.Get(i + 0);
                    string size = (string)info.Get(i + 1);
                    string tf = (string)info.Get(i + 2);
                    string strIsFile = (string)info.Get(i + 3);
                    bool isFile = "true".Equals(strIsFile.ToLower(System.Globalization.CultureInfo.InvariantCulture));
                    if (name.Equals(path)) {
                        buffer.AppendText("250-Listing " + curDir + eol);
                        if (!isFile) {
                            buffer.AppendText(" type=dir" +
                                          ";modify=" + tf +
                                          "; " + curDir + eol);
                        }
                        else {
                            buffer.AppendText(" type=file"
                                    + ";size=" + size
                                    + ";modify=" + tf +
                                    "; " + curDir + eol);
                        }
                        buffer.AppendText("250 End");
                        return buffer.ToText();
                    }
                }

                return "550 File or directory not found.";
            }

            if (command.Equals("NLST")) {
                for (int i = 0; i < info.GetCount(); i += SIZE) {
                    string name = (string)info.Get(i + 0);
                    buffer.AppendText(name);
                    buffer.AppendText(eol);
                }

                return buffer.ToText();
            }

            if (command.Equals("MLSD")) {
                for (int i = 0; i < info.GetCount(); i += SIZE) {
                    string name = (string)info.Get(i + 0);
                    string size = (string)info.Get(i + 1);
                    string tf = (string)info.Get(i + 2);
                    string strIsFile = (string)info.Get(i + 3);
                    bool isFile = "true".Equals(strIsFile.ToLower(System.Globalization.CultureInfo.InvariantCulture));
                    if (filter.Length > 0 &&  !WildcardMatcher.Matches(name, filter)) {
                        continue;
                    }
                    buffer.AppendText("type=");
                    if (isFile) {
                        buffer.AppendText("file;");
                        buffer.AppendText("size=" + size + ";");
                    }
                    else {
                        buffer.AppendText("dir;");
                    }
                    buffer.AppendText("modify=");
                    buffer.AppendText(tf);
                    buffer.AppendText("; " + name + eol);
                }

                return buffer.ToText();
            }

            if (command.Equals("LIST")) {
                long usTime = ((usMobileThreshold < 0) ? DayMilliseconds * 30 :
                                                usMobileThreshold * DayMilliseconds);
                var privilege = new ObjectList();
                var nlink = new ObjectList();
                var owner = new ObjectList();
                var group = new ObjectList();
                var filesize = new ObjectList();
                var lastModified = new ObjectList();
                var curputFilename = new ObjectList();
                var lines = new TextBuffer();
                for (int i = 0; i < info.GetCount(); i += SIZE) {
                    string name = (string)info.Get(i + 0);
                    string size = (string)info.Get(i + 1);
                    string tf = (string)info.Get(i + 2);
                    string strIsFile = (string)info.Get(i + 3);
                    bool isFile = "true".Equals(strIsFile.ToLower(System.Globalization.CultureInfo.InvariantCulture));
                    int attr = (int)StringHelper.ParseLong((string)info.Get(i + 4));
                    string version4Attributes = (string)info.Get(i + 5);

                    // check attributes
                    string strPrivilege = FormatUnixPermissions(attr);
                    if (strPrivilege == null) {
                        log.WriteTokenCode(202, "The DirEntry \"" + name +
                                        "\" has an invalid permission " +
                                        "value \"" + attr +
                                        "\", ignore it.");
                        continue;
                    }

                    var tm = ParseModifiedTime(tf);
                    if (tm == null) {
                        log.WriteTokenCode(202, "The DirEntry \"" + name +
                                        "\" has an invalid modified time " +
                                        "string \"" + tf + "\", ignore it.");
                        continue;
                    }

                    // check filter
                    if (filter.Length > 0 &&  !WildcardMatcher.Matches(name, filter)) {
                        continue;
                    }

                    var tfa = new char[] { (isFile ? '-' : 'd') };
                    var tfb = new int[] { 1 };
                    var tfc = new string[] { ti.GetFullPath() };
                    var tfd = new string[] { ti.GetName() };
                    var tfe = new string[] { "" };
                    ParseEntryAttributes(version4Attributes, tfa, tfb, tfc, tfd, tfe);

                    nlink.Add(tfb[0].ToString());
                    owner.Add(tfc[0]);
                    group.Add(tfd[0]);
                    filesize.Add(isFile ? size : "0");
                    privilege.Add(tfa[0] + strPrivilege);
                    if (tfe[0].Length > 0) {
                        name = name + " -> " + tfe[0];
                    }

                    string format = "MMM dd  yyyy";
                    if (SystemUtils.GetUnixTimeMillis() - tm.GetUnixMilliseconds() < usTime) {
                        format = "MMM dd HH:mm";
                    }
                    lastModified.Add(tm.Format(format));

                    curputFilename.Add(name);
                }

                int widthLink = GetMaxWidth(nlink);
                int widthOwner = GetMaxWidth(owner);
                int widthGroup = GetMaxWidth(group);
                string pattern = "%s %" + widthLink +
                                  "s %" + widthOwner + "s %" + widthGroup +
                                  "s %20s %s %s" + eol;
                for (int i = 0; i < privilege.GetCount(); i++) {
                    lines.AppendFormat(pattern, new object[] { privilege.Get(i),
                            nlink.Get(i), owner.Get(i), group.Get(i),
                            filesize.Get(i), lastModified.Get(i), curputFilename.Get(i) });
                }

                return lines.GetText();
            }

            return "";
        }

        /// <summary>
        /// Finds an available filename for this file. The curput filename is
        /// constructed by the pattern: fname[index]fext. E.g. if given
        /// file paath is filename.ext, then the curput filename is like
        /// filename0.ext, filename1.ext, filename2.ext.. etc.</summary>
        /// <param name="path">
        /// The file name.</param>
        /// <param name="realExt">
        /// The out parameter receives the ext name of the given file name.
        /// </param>
        /// <param name="realIndex">
        /// The out parameter receives the index number of the file.</param>
        /// <returns>
        /// The generated filename.</returns>
        public static FilePath CreateUniqueFile(string path,
                                   string[] realExt, string[] realIndex) {
            // extract the filename (without ext) and the file ext string
            string fbase = path;
            string fext = "";
            int i = path.LastIndexOf(".", System.StringComparison.Ordinal);
            if (i > 0) {
                fbase = StringHelper.Substring(path, 0, i);
                fext = StringHelper.Substring(path, i);
            }

            int index = 0;
            while ((new FilePath(fbase + index + fext)).Exists()) {
                ++index;
            }

            realExt[0] = fext;
            realIndex[0] = "" + index;
            return new FilePath(fbase + index + fext);
        }

        /// <summary>
        /// Converts the given date to milliseconds since 1970-01-01.</summary>
        /// <param name="date">
        /// The date.</param>
        /// <returns>
        /// The number of milliseconds.</returns>
        public static long ToUnixMilliseconds(DateTime date) {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            return (long)(date - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Parses a modified time string in the format 'yyyyMMddHHmmss'.
        /// </summary>
        /// <param name="timeval">
        /// The time value string.</param>
        /// <returns>
        /// The parsed date, or null if the string is invalid.</returns>
        public static SyndicationDate ParseModifiedTime(string timeval) {
            if (timeval.Length != 14) {
                return null;
            }

            for (int i = 0; i < timeval.Length; i++) {
                if (timeval[i] < '0' || timeval[i] > '9') {
                    return null;
                }
            }

            try {
                return new SyndicationDate(timeval, "yyyyMMddHHmmss");
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Parses the "key=value;..." attribute string of an entry and
        /// overrides the given values with the ones found.</summary>
        /// <param name="attributes">
        /// The attribute string.</param>
        /// <param name="fileType">
        /// Receives the file type character.</param>
        /// <param name="nlink">
        /// Receives the link count.</param>
        /// <param name="owner">
        /// Receives the owner name.</param>
        /// <param name="group">
        /// Receives the group name.</param>
        /// <param name="linkName">
        /// Receives the link target name.</param>
        private static void ParseEntryAttributes(string attributes, char[] fileType,
                                      int[] nlink, string[] owner,
                                      string[] group, string[] linkName) {
            string[] items = StringHelper.Split(attributes, ";", true, false);
            bool hasLink = false;
            bool hasType = false;
            for (int i = 0; i < items.Length; i++) {
                string[] pair = StringHelper.Split(items[i], "=", true, false);
                if (pair.Length == 2 && pair[1].Length > 0) {
                    string key = pair[0].ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    if (key.Equals("filetype")) {
                        if (pair[1].Length == 1) {
                            fileType[0] = pair[1][0];
                        }
                        hasType = true;
                    }
                    else if (key.Equals("nlink")) {
                        try {
                            nlink[0] = (int)StringHelper.ParseLong(pair[1]);
                        }
                        catch (Exception) {
                            // keep the default link count
                        }
                    }
                    else if (key.Equals("owner")) {
                        owner[0] = pair[1];
                    }
                    else if (key.Equals("ownergroup")) {
                        group[0] = pair[1];
                    }
                    else if (key.Equals("linkname")) {
                        linkName[0] = pair[1];
                        hasLink = true;
                    }
                }
            }

            if (hasLink && !hasType) {
                fileType[0] = 'l';
            }
        }
    }
}
