namespace Ixvazo
{
	using System;
	using Exception = System.Exception;
	using IOException = System.IO.IOException;
	using FileStream = System.IO.FileStream;
	using FileAccess = System.IO.FileAccess;
	using FileMode = System.IO.FileMode;
	using FileShare = System.IO.FileShare;

	/// <summary>Contains common routines for archive strategies, that
	///        is, objects that know how to add and extract archive entries.
	/// </summary>
	internal abstract class ArchiveBase : ArchiveComponentBase
	{
		/// <summary>User specified excluded file attributes</summary>
		protected internal int flags;
		/// <summary>Whether entries are extracted without their directory paths</summary>
		private bool extractFilesOnly;
		/// <summary>Whether sub directories are searched</summary>
		protected internal bool recurseSubdirs;
		
		/// <summary>Extracts the entry at the given index.</summary>
		protected internal abstract void ExtractEntry(int index);
		
		public abstract void ValidateEntries();
		public abstract void BeginProcessing();
		
		/// <exception cref="PgpException">Something went wrong.</exception>
		protected internal abstract void PrepareProcessing();
		
		/// <exception cref="PgpException">Something bad happened.</exception>
		protected internal abstract void CompleteProcessing();
		
		protected internal string baseDirectory = "";
		protected internal ObjectList entries = new ObjectList();
		protected internal bool[] needsExtract = new bool[0];
		protected internal string destinationPath = "";
		
		/// <param name="owner">Object to lock with</param>
		public ArchiveBase(object owner) : base(owner)
		{
			promptOnExists = true;
			recurseSubdirs = true;
		}
		
		public ObjectList GetEntries()
		{
			return entries;
		}
		
		/// <param name="fileName">Archive file name.
		/// </param>
		/// <exception cref="PgpException">Path was read-only, bad access, invalid stream, non-existent path, etc.
		/// </exception>
		public override void SetArchiveFile(string fileName)
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			try
			{
				ClearEntryTimes();
				this.GetCharsetModeValue();
				base.SetArchiveFile(fileName);
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
		}
		
		/// <summary>Clears the sizes of the entries so that extraction can be done again.</summary>
		protected internal void ClearEntryTimes()
		{
			for (int i = 0; i < entries.Size(); i++)
			{
				((TarEntry2) entries.Get(i)).SetDeclaredSize(- 1L);
				((TarEntry2) entries.Get(i)).SetFileLength(- 1L);
			}
		}
		
		///<summary>Sets the name of the entry at the given index.
		///</summary>
		///<param name="index">Index of the entry.  Index starts at zero.
		///</param>
		///<param name="name">New name of the entry.
		///</param>
		///<exception cref="PgpException">If the component is busy or the index is out of range.
		///</exception>
		public void SetEntryName(int index, string name)
		{
			if (operationState == 3)
				ThrowError(0x7d, "Component is busy.");
			try
			{
				if (operationState != 2)
				{
					this.GetCharsetModeValue();
					ClearEntryTimes();
				}
				if (index < 0 || index >= entries.Size())
					ThrowError(0x75, "Index out of range.");
				((TarEntry2) entries.Get(index)).SetEntryName(ToArchiveSeparators(name));
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
		}
		
		///<summary>Sets the patterns of entries to exclude.
		///</summary>
		///<exception cref="PgpException">If the component is busy.
		///</exception>
		public void SetHashAlgorithm(string value)
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			destinationPath = value;
		}
		
		/// <summary>Gets the patterns of entries to exclude.</summary>
		public string IsStreamEnabled()
		{
			return destinationPath;
		}
		
		/// <param name="value">Attributes to exclude</param>
		private void SetExcludedAttributes(int value)
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			flags = value;
		}
		
		/// <summary>Parses excluded attributes, either as a number or as letters.
		/// </summary>
		/// <param name="value">Number or letters H, S, A, R</param>
		private void ParseExcludedAttributes(string value)
		{
			try
			{
				int parsed = HttpStatusParser.ParseValue(value);
				SetExcludedAttributes(parsed);
			}
			catch (Exception)
			{
				int attributes = 0;
				value = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (value.IndexOf('H') != - 1)
					attributes |= 2;
				if (value.IndexOf('S') != - 1)
					attributes |= 4;
				if (value.IndexOf('A') != - 1)
					attributes |= 32;
				if (value.IndexOf('R') != - 1)
					attributes |= 1;
				SetExcludedAttributes(attributes);
			}
		}
		
		/// <summary>Gets the list of excluded file attributes.</summary>
		/// <returns>String of concatenated file attribute letters that are excluded, for
		/// example "HSA" for HIDDEN, SYSTEM and ARCHIVE.
		/// </returns>
		public string FormatFlags()
		{
			string result = "";
			if ((flags & 2) == 2)
				result += "H";
			
			if ((flags & 4) == 4)
				result += "S";
			
			if ((flags & 32) == 32)
				result += "A";
			
			if ((flags & 1) == 1)
				result += "R";
			return result;
		}
		
		/// <returns>Whether entries are extracted without their directory paths</returns>
		public bool IsLegacyPlatformSecurity()
		{
			return extractFilesOnly;
		}
		
		/// <param name="value">Whether entries are extracted without their directory paths</param>
		public void SetExtractFilesOnly(bool value)
		{
			extractFilesOnly = value;
		}
		
		public void SetStreamEnabled(bool value)
		{
			promptOnExists = value;
		}
		
		public bool IsWriteToFile()
		{
			return promptOnExists;
		}
		
		/// <summary>Sets whether sub directories are searched.
		/// </summary>
		/// <param name="value">Whether to recurse into sub directories
		/// </param>
		public void SetRecurseSubdirs(bool value)
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			recurseSubdirs = value;
		}
		
		/// <returns>Whether sub directories are searched
		/// </returns>
		public bool GetRecurseSubdirs()
		{
			return recurseSubdirs;
		}
		
		/// <summary>Sets the directory that output file names are relative to.
		/// </summary>
		/// <param name="directory">Base directory.</param>
		public virtual void SetBaseDirectory(string directory)
		{
			baseDirectory = ToNativeSeparators(directory);
			if ((!directory.Equals("")) && (!EndsWithSeparator(directory)))
				baseDirectory += ArchiveComponentBase.PathSeparator.ToString();
		}
		
		/// <returns>The base directory
		/// </returns>
		public string GetBaseDirectory()
		{
			return baseDirectory;
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("excludedattributes"))
			{
				if (property.IsValueless())
					return FormatFlags();
				ParseExcludedAttributes(property.GetRawValue());
				return "";
			}
			else if (property.IsNamed("GuiAvailable"))
			{
				if (property.IsValueless())
					return IsLegacyPlatformSecurity().ToString();
				SetExtractFilesOnly(property.GetBooleanValue());
				return "";
			}
			else if (property.IsNamed("ExtractFilesOnly"))
			{
				if (property.IsValueless())
					return IsLegacyPlatformSecurity().ToString();
				SetExtractFilesOnly(property.GetBooleanValue());
				return "";
			}
			else
				return base.ApplyConfigProperty(property);
		}
		
		///<summary>Writes the data of an entry to its output file.</summary>
		///<returns>Whether the entry was written</returns>
		protected internal bool ExtractFile(string fileName, string entryName, ByteStream2 source, long modifiedTime, int index)
		{
			if (!fileName.Equals("") && writeToFile)
			{
				fileName = baseDirectory + fileName;
				if (!IsWithinBaseDirectory(fileName))
					throw new PgpException(112, "Can't write file " + fileName + ": the path is outside the base directory.");
				this.EnsureDirectory(fileName);
				if (this.PathExists(fileName))
				{
					if (!entryName.EndsWith("/", System.StringComparison.Ordinal))
						throw new PgpException(112, "Can't write file " + fileName + ": a directory of that name already exists.");
					if (preserveModifiedTime)
						new FilePath(fileName).SetLastModified(modifiedTime);
					return true;
				}
			}
			try
			{
				return this.CopyEntryData(fileName, entryName, source, modifiedTime, index, false);
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
			
			return false;
		}
		
		/// <summary>Tests whether the full form of the path lies within the base directory.</summary>
		protected internal bool IsWithinBaseDirectory(string path)
		{
			try
			{
				string root = System.IO.Path.GetFullPath(baseDirectory.Length == 0 ? "." : baseDirectory);
				if (!EndsWithSeparator(root))
					root += System.IO.Path.DirectorySeparatorChar.ToString();
				string full = System.IO.Path.GetFullPath(path);
				return StartsWithPath(full, root) ||
				       PathsEqual(full + System.IO.Path.DirectorySeparatorChar.ToString(), root);
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <param name="index">Index of the entry
		/// </param>
		protected internal bool ShouldSkipEntry(int index)
		{
			if (((TarEntry2) entries.Get(index)).GetFilePath().Equals(""))
				return false;
			if ((flags & ((TarEntry2) entries.Get(index)).GetUserId()) != 0)
				return true;
			
			if (!archiveFileName.Equals(""))
			{
				// Never process the archive file itself.
				string entryPath =
				        new FilePath(((TarEntry2) entries.Get(index)).GetFilePath()).GetCanonicalPath();
				string archivePath = new FilePath(archiveFileName).GetCanonicalPath();
				if (entryPath.Equals(archivePath))
					return true;
			}
			
			return MatchesFilter(((TarEntry2) entries.Get(index)).GetFilePath(), destinationPath, true);
		}
		
		/// <param name="fileName">Filename we're about to add.
		/// </param>
		/// <param name="index">Index of the entry.
		/// </param>
		/// <exception cref="PgpException">No compressed name given for stream input.
		/// </exception>
		protected internal bool CheckSourceReadable(string fileName, int index)
		{
			if (((TarEntry2) entries.Get(index)).GetDataStream() != null)
			{
				if (((TarEntry2) entries.Get(index)).GetEntryName().Length == 0)
					throw new PgpException(124, "Must specify a compressed name when using the InputStream functionality.");
				return false;
			}
			if (fileName.Equals(""))
				return true;
			if (new FilePath(fileName).IsDirectory())
				return false;
			
			try
			{
				if (this.checkFileLocks)
				{
					new FileStream(fileName,
					               FileMode.Open, FileAccess.Read, FileShare.Read).Close();
				}
				else
				{
					new FileInputStream(fileName).Close();
				}
			}
			catch (IOException)
			{
				ReportFileIssue("Could not open file for read.", 111, index, fileName);
				return true;
			}
			return false;
		}
		
		/// <summary>Marks the entries to process and sums up their sizes.</summary>
		protected internal bool PrepareEntries()
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			
			this.GetCharsetModeValue();
			bytesProcessed = 0;
			totalSize = 0;
			if (needsExtract.Length < entries.Size())
				needsExtract = new bool[entries.Size()];
			
			for (int i = 0; i < entries.Size(); i++)
			{
				if (((TarEntry2) entries.Get(i)).GetEntryName().Equals(""))
					((TarEntry2) entries.Get(i)).SetEntryName(GetFileNameOnly(((TarEntry2) entries.Get(i)).GetFilePath()));
				
				if (ShouldSkipEntry(i))
					needsExtract[i] = false;
				else
				{
					needsExtract[i] = true;
					if (((TarEntry2) entries.Get(i)).GetDataStream() != null)
						totalSize +=
						        ((TarEntry2) entries.Get(i)).GetDataStream().BaseStream.Length;
					else
						totalSize += ((TarEntry2) entries.Get(i)).GetSize();
				}
			}
			return true;
		}
		
		/// <summary>Prepares the output and the entries to process.
		/// </summary>
		/// <returns>True if the output could be prepared
		/// </returns>
		protected internal override bool PrepareOutput()
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			this.GetCharsetModeValue();
			
			if (!base.PrepareOutput())
				return false;
			
			return PrepareEntries();
		}
		
		///<summary>Core procedure to extract the entries.
		///</summary>
		///<param name="selectedOnly">Whether only the marked entries are extracted.</param>
		private void ExtractEntries(bool selectedOnly)
		{
			operationState = 3;
			for (int i = 0; i < entries.Size(); i++)
			{
				if (abortRequested)
					break;
				
				bool[] skip = new []{selectedOnly ? !needsExtract[i] : false};
				RaiseOperationStarting(i, skip);
				if (!skip[0] && (((TarEntry2) entries.Get(i)).GetUserId() & flags) == 0)
				{
					OnEntryStart(i);
					try
					{
						if (IsLegacyPlatformSecurity())
							((TarEntry2) entries.Get(i)).SetFilePath(GetFileNameOnly(((TarEntry2) entries.Get(i)).GetFilePath()));
						
						// This does all the work of uncompressing an entry.
						// The rest of this method is just exception handling.
						ExtractEntry(i);
					}
					catch (PgpException ex)
					{
						operationState = 1;
						ReportFileIssue(ex.GetErrorMessage(), ex.GetErrorCode(), i, ((TarEntry2) entries.Get(i)).GetFilePath());
						operationState = 3;
					}
					this.RaiseOperationEnded(i);
				}
			}
			operationState = 1;
		}
		
		///<summary>Tells subclass that you're about to extract a 
		///particular entry.
		///</summary>
		protected internal virtual void OnEntryStart(int index)
		{
		}
		
		///<summary>Core procedure to extract entries.
		///</summary>
		///<param name="selectedOnly">Whether only entries matching the pattern are extracted.
		///</param>
		///<param name="pattern">Patterns of the entries to extract.
		///</param>
		private void RunExtraction(bool selectedOnly, string pattern)
		{
			try
			{
				abortRequested = false;
				if (GetConfiguration())
					ThrowError(0x7d, "Component is busy.");
				if (operationState != 1)
				{
					BeginProcessing();
				}
				this.PrepareProcessing();
				bytesProcessed = 0;
				totalSize = 0;
				if (selectedOnly)
				{
					if (needsExtract.Length < entries.Size())
						needsExtract = new bool[entries.Size()];
					for (int i = 0; i < entries.Size(); i++)
					{
						needsExtract[i] = MatchesFilter(((TarEntry2) entries.Get(i)).GetEntryName(), pattern, false) && !MatchesFilter(((TarEntry2) entries.Get(i)).GetEntryName(), destinationPath, false);
						if (needsExtract[i])
						{
							totalSize += ((TarEntry2) entries.Get(i)).GetSize();
						}
					}
				}
				else
				{
					for (int i = 0; i < entries.Size(); i++)
					{
						totalSize += ((TarEntry2) entries.Get(i)).GetSize();
					}
				}
				
				ExtractEntries(selectedOnly);
				CompleteProcessing();
			}
			catch (System.Exception ex)
			{
				entries.Clear();
				this.GetCharsetModeValue();
				HandleException(ex);
			}
		}
		
		public virtual void Test()
		{
			RunExtraction(false, "");
		}
	
		/// <summary>Extracts the entries whose names match the given patterns
		/// and not the excluded ones.
		/// </summary>
		/// <param name="pattern">Patterns of the entries to extract.
		/// </param>
		public virtual void Update(string pattern)
		{
			RunExtraction(true, pattern);
		}
	
		/// <summary>Adds a file to the entries.</summary>
		/// <param name="path">Path of the file.</param>
		/// <param name="entryName">Name of the entry.</param>
		/// <param name="seen">Contains all canonical filenames seen so far.
		/// </param>
		/// <param name="file">The file, or null to create it from the path.</param>
		/// <param name="isDirectory">Whether the file is a directory.</param>
		/// <param name="recurse">Whether to add the contents of a directory.</param>
		/// <exception cref="PgpException">Underlying filesystem error
		/// </exception>
		protected internal void AddEntry(string path, string entryName, ObjectList seen, FilePath file, bool isDirectory, bool recurse)
		{
			if (file == null)
			{
				file = new FilePath(path);
				isDirectory = file.IsDirectory();
			}

			string canonicalPath = file.GetCanonicalPath();

			if (!archiveFileName.Equals(""))
			{
				// Never add the archive file itself.
				string archivePath = new FilePath(archiveFileName).GetCanonicalPath();
				if (canonicalPath.Equals(archivePath))
					return;
			}

			// Avoid duplicates
			if (seen.Contains(canonicalPath))
				return;
			seen.Add(canonicalPath);

			if ((!isDirectory) || (entryName.Length > 0))
			{
				CreateEntry();

				if (isDirectory && (!EndsWithSeparator(entryName)))
					entryName += "/";

				((TarEntry2) entries.Get(entries.Size() - 1)).SetEntryName(entryName);

				((TarEntry2) entries.Get(entries.Size() - 1)).SetFilePath(path);

				int attributes = GetAttributesFor(file, isDirectory);
				((TarEntry2) entries.Get(entries.Size() - 1)).SetUserId(new HttpStatusParser(attributes).GetValue());
			}

			// recurse into directory
			if (isDirectory && recurse)
			{
				string[] list = file.GetAbsoluteFile().List();
				if (list == null)
					return;
				for (int i = 0; i < list.Length; i++)
				{
					string childPath = AppendSeparator(path) + list[i];
					string childName =
					  AppendSeparator(entryName) + list[i];
					AddEntry(childPath, childName, seen, null, false, recurse);
				}
			}
		}
		
		/// <summary>Adds a new entry.</summary>
		protected internal virtual void CreateEntry()
		{
			entries.Add(new TarEntry2());
		}

		private static string AppendSeparator(string path)
		{
			if (path.Length == 0)
				return "";
			
			char last = path[path.Length - 1];
			if (last == ArchiveComponentBase.PathSeparator || last == '/')
				return path;
			
			return path + ArchiveComponentBase.PathSeparator.ToString();
		}
		
		///<summary>Adds the files of a directory that match a pattern.</summary>
		///<param name="pattern">Wildcard pattern of the file names.</param>
		///<param name="directory">Directory to search.</param>
		///<param name="entryPrefix">Path prepended to the entry names.</param>
		///<param name="seen">Contains all canonical filenames seen so far.</param>
		protected internal void AddDirectory(string pattern, string directory, string entryPrefix, ObjectList seen)
		{
			if (directory.Equals(""))
				directory = ".";
			string[] list = new FilePath(directory).GetAbsoluteFile().List();
			string childPath = "";

			if (list == null)
				return;

			for (int i = 0; i < list.Length; i++)
			{
				if (abortRequested)
					return;

				WaitForTimeout(0);

				childPath = directory;
				char last = directory[directory.Length - 1];
				if (last != ArchiveComponentBase.PathSeparator &&
				    last != '/')
				{
					childPath += ArchiveComponentBase.PathSeparator.ToString();
				}

				childPath += list[i];

				FilePath child = new FilePath(childPath);

				bool isDirectory = child.IsDirectory();
				if (isDirectory)
				{
					if (recurseSubdirs)
					{
						if (MatchesWildcard(list[i], pattern))
							AddEntry(childPath, (entryPrefix + list[i]) + "/", seen, child, isDirectory, false);

						AddDirectory(pattern, childPath, (entryPrefix + list[i]) + "/", seen);
					}
				}
				else if (MatchesWildcard(list[i], pattern))
					AddEntry(childPath, entryPrefix + list[i], seen, child, isDirectory, false);
			}
		}
		
		///<summary>Adds a path, which may contain wildcards, to the entries.
		///</summary>
		///<param name="seen">Contains all canonical filenames seen so far.
		///</param>
		protected internal void AddPath(string path, ObjectList seen)
		{
			if (!HasWildcard(path))
			{
				// No wildcards etc.
				// Just add it - no matching needed, and we
				// can entirely avoid reading directories this way.
				AddEntry(UnescapeBrackets(path), GetFileNameOnly(UnescapeBrackets(path)), seen, (FilePath) null, false, recurseSubdirs);
			}
			else
			{
				AddDirectory(GetFileNameOnly(path), GetDirectoryName(path), "", seen);
			}
		}
		
		///<summary>Returns the canonical names of the entries we already have.</summary>
		private ObjectList GetCanonicalPaths()
		{
			ObjectList paths = new ObjectList();
			for (int i = 0; i < entries.Size(); i++)
				paths.Add(new FilePath(((TarEntry2) entries.Get(i)).GetFilePath()).GetCanonicalPath());
			return paths;
		}
		
		///<summary>Adds the paths of a "|" delimited list to the entries.</summary>
		public void ProcessPatterns(string patterns)
		{
			if (GetConfiguration())
				ThrowError(0x7d, "Component is busy.");
			try
			{
				this.GetCharsetModeValue();
				ObjectList seen = GetCanonicalPaths();
				PathQuery tokens = new PathQuery(patterns, "|");
				while (tokens.HasMoreTokens() && !abortRequested)
					AddPath(tokens.NextToken().Trim(), seen);
				if (abortRequested)
					ResetState();
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
		}
		
		/// <summary>Resets all settings and entries.
		/// </summary>
		public virtual void ResetState()
		{
			SetArchiveFile("");
			entries.Clear();
			SetExcludedAttributes(0);
			base.SetOverwriteAll(false);
			base.SetStreamEnabled(false);
			SetHashAlgorithm("");
			SetBaseDirectory("");
			SetStreamEnabled(true);
			SetRecurseSubdirs(true);
			ParseLong("");
			abortRequested = false;
		}
		
		public override void DisposeManaged(bool disposing)
		{
			ResetState();
			base.DisposeManaged(disposing);
		}
		
		/// <summary>Matches each item in the list against the string given, using
		/// DOS wildcarding (?, *, []). Returns true if any of the list items
		/// match, false otherwise (including if the list is empty).
		///
		/// A pattern ending with a separator also matches everything below
		/// that directory.
		/// </summary>
		///<param name="fileName">Filename to test
		///</param>
		///<param name="patterns">"|"-separated list of filenames with
		///wildcards to test against filename, using DOS wildcarding
		///</param>
		///<param name="normalise">Whether to canonicalise directory parts
		///</param>
		/// <returns>Whether filename matches the list
		/// </returns>
		protected internal bool MatchesFilter(string fileName, string patterns, bool normalise)
		{
			PathQuery list = new PathQuery(patterns, "|");
			while (list.HasMoreTokens())
			{
				string pattern = list.NextToken().Trim();
				if (pattern.Length == 0)
					continue;
				
				if (normalise)
				{
					if (!GetDirectoryName(pattern).Equals(""))
					{
						try
						{
							string dir = new FilePath(GetDirectoryName(pattern)).GetCanonicalPath();
							if (!EndsWithSeparator(dir))
								dir += ArchiveComponentBase.PathSeparator.ToString();
							
							pattern = dir + GetFileNameOnly(pattern);
						}
						catch (IOException)
						{
							continue;
						}
					}
					if (!GetDirectoryName(fileName).Equals(""))
					{
						try
						{
							string dir = new FilePath(GetDirectoryName(fileName)).GetCanonicalPath();
							if (!EndsWithSeparator(dir))
								dir += ArchiveComponentBase.PathSeparator.ToString();
							
							fileName = dir + GetFileNameOnly(fileName);
						}
						catch (IOException)
						{
							continue;
						}
					}
				}
				
				if (PathsEqual(fileName, pattern))
					return true;
				
				// A directory pattern also matches everything below it.
				if (EndsWithSeparator(pattern))
				{
					if (pattern.Length <= fileName.Length)
					{
						if (PathsEqual(StringHelper.Substring(fileName, 0, pattern.Length), pattern))
							return true;
					}
					else if (!EndsWithSeparator(fileName))
					{
						// Also test "foo/" against the full path.
						if (PathsEqual(fileName + "\\", pattern) ||
						    PathsEqual(fileName + "/", pattern))
							return true;
					}
				}
				
				string namePart = GetFileNameOnly(pattern);
				if (!namePart.Equals(pattern))
				{
					// There's a filename part. Match it, along with the directory part.
					if (PathsEqual(GetDirectoryName(pattern), GetDirectoryName(fileName)) || (recurseSubdirs && StartsWithPath(GetDirectoryName(fileName), GetDirectoryName(pattern)) &&
					        HasWildcard(pattern)))
					{
						string name = GetFileNameOnly(fileName);
						if (name.Length > 0 && MatchesWildcard(name, namePart))
							return true;
					}
				}
				else if (HasWildcard(pattern))
				{
					// No path to match, just filename
					if (MatchesWildcard(GetFileNameOnly(fileName), pattern))
						return true;
				}
			}
			
			return false;
		}
		
		///<summary>
		///Returns whether the given filenames are equal, treating the native
		///separator and / as equal.
		///</summary>
		protected internal bool PathsEqual(string first, string second)
		{
			first = first.Replace(ArchiveComponentBase.PathSeparator, '/');
			second = second.Replace(ArchiveComponentBase.PathSeparator, '/');
			if (!ArchiveComponentBase.IsForwardSlashSeparator)
			{
				first = first.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				second = second.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			return first.Equals(second);
		}
		
		///<summary>
		///Checks whether the first filename starts with the second, case-insensitively
		///if the file system is case-insensitive.
		///</summary>
		protected internal bool StartsWithPath(string first, string second)
		{
			if (!ArchiveComponentBase.IsForwardSlashSeparator)
			{
				first = first.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				second = second.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			return first.StartsWith(second, System.StringComparison.Ordinal);
		}
		
		///<summary>Matches a name against a pattern using
		/// DOS wildcarding (?, *, []).  Case sensitivity is taken from the file system.
		///</summary>
		protected internal bool MatchesWildcard(string name, string pattern)
		{
			if (!ArchiveComponentBase.IsForwardSlashSeparator)
			{
				name = name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				pattern = pattern.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			
			return WildcardMatcher.Matches(name, pattern);
		}
		
		/// <summary>Tests whether the string contains wildcard characters, returns true if so
		/// </summary>
		protected internal bool HasWildcard(string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '?' || c == '*')
					return true;
				if (c == '[')
				{
					// Backslash before '[' makes it literal
					if (i == 0 || value[i - 1] != '\\')
						return true;
				}
			}
			return false;
		}
		
		///<returns>Whether the path is an existing directory
		///</returns>
		protected internal bool PathExists(string path)
		{
			return (new FilePath(path)).IsDirectory();
		}
		
		/// <summary>Tests whether the path ends with a separator.
		/// </summary>
		protected internal bool EndsWithSeparator(string path)
		{
			if (path.Length == 0)
				return false;
			char last = path[path.Length - 1];
			return last == '/' || last == '\\';
		}
		
		protected internal bool EndsWithWildcardDir(string path)
		{
			if (path.Length < 2)
				return false;
			char last = path[path.Length - 1];
			char previous = path[path.Length - 2];
			return last == '*' &&
                   (previous == '/' || previous == '\\');
		}
		
		protected internal override bool UsesStreamPosition()
		{
			return true;
		}
		
		protected internal static int ByteValues = 256;
	}
}
