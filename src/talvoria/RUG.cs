/*
 * Drives an SCP file copy in either direction as a state machine whose step value, kkh through u,
 * is kept in base.w. iR builds the remote "scp -f" (download) or "scp -t" (upload) command, and xd
 * passes it to the channel as an "exec" request. tB reads T, D, C and E header lines, answers each
 * with a zero byte, and lets iC write the incoming file data to a local file or a caller stream.
 * tJ first fills a queue with files and directory markers, then sends each item's headers and
 * data. Both loops run one step per call when base.f is set, and loop until a break otherwise.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed class RUG : ReC
	{
		/// <summary>
		/// Step values kept in base.w: kkh clears per-file state, kki reads a response, F parses a
		/// header, kkk opens the output, V moves data and u closes the current item. kki also
		/// serves as the value of l during a download.
		/// </summary>
		public const int kkh = 0;
		public const int kki = 1;
		public const int kkj = 1;

		public const int F = 2;
		public const int kkk = 3;
		public const int V = 4;
		public const int u = 5;

		private const char remoteSeparator = '/';

		/// <summary>
		/// While receivingData is set during a download, iC writes channel data to currentOutput
		/// instead of buffering it as protocol text. localFileCreated marks an output opened here,
		/// which step u must close with tG.
		/// </summary>
		private bool overwrite, recursive, preserveTimes, localFileCreated, receivingData;

		private bool continueOnWarnings = true;

		/// <summary>
		/// During upload this is divided by 20 to give the number of extra p() calls after each C
		/// header is accepted, so the default 20 gives one.
		/// </summary>
		private int waitInterval = 20;

		/// <summary>
		/// Times in seconds, as read from or sent in a T header.
		/// </summary>
		private int modifiedTime, accessTime;

		/// <summary>
		/// fileSize -1 means no header has given a size yet; transferred counts bytes of the
		/// current file only.
		/// </summary>
		private long fileSize = -1, transferred = 0;

		private string command = "", remotePath = "", remoteFile = "", localFile = "";
		/// <summary>
		/// Mode strings sent in upload headers; a download overwrites them with the mode from each
		/// header it receives.
		/// </summary>
		private string filePermissions = "0600", dirPermissions = "0700";

		/// <summary>
		/// downloadStream and uploadStream are caller streams used in place of local files;
		/// currentOutput receives downloaded data and is guarded by base.c.
		/// </summary>
		private RCD downloadStream, uploadStream, currentOutput;

		private string localPath = "", remoteName = "", currentRemoteDir = "", responseLine = "";

		/// <summary>
		/// Holds protocol bytes from iC until ReadResponse or CheckResponse consume a status byte
		/// or a complete line.
		/// </summary>
		private RBV inputBuffer = new RBV();

		/// <summary>
		/// The single zero byte SCP uses as an acknowledgement, sent after each header and at each
		/// file's end.
		/// </summary>
		private static byte[] zeroByte = new byte[1];
		private static char localSeparator = RBz.e_;

		/// <summary>
		/// Upload items waiting to be sent; null means tJ has not yet built the queue for the
		/// current upload.
		/// </summary>
		private RCi uploadQueue;

		/// <summary>
		/// Names from D headers not yet closed by E headers, innermost last; BuildPath joins them
		/// into local and remote paths.
		/// </summary>
		private RCi directoryStack = new RCi();

		public RUG(string j):base(j)
		{
		}

		//
		//* public get and set methods (begin) *
		//

		public void s(bool value)
		{
			overwrite = value;
		}

		public void R(bool value)
		{
			recursive = value;
		}

		public void T(bool value)
		{
			continueOnWarnings = value;
		}

		public void f(bool value)
		{
			preserveTimes = value;
		}

		public void w(int value)
		{
			waitInterval = value;
		}

		public void e(string value)
		{
			command = value;
		}

		public void U(string value)
		{
			remotePath = value;
		}

		public void D(string value)
		{
			remoteFile = value;
		}

		public void Y(string value)
		{
			localFile = value;
		}

		public void B(string value)
		{
			filePermissions = value;
		}

		public void z(string value)
		{
			dirPermissions = value;
		}

		public void @is(RCD value)
		{
			downloadStream = value;
		}

		public void ii(RCD value)
		{
			uploadStream = value;
		}

		public bool a()
		{
			return overwrite;
		}

		public bool e()
		{
			return recursive;
		}

		public bool L()
		{
			return continueOnWarnings;
		}

		public bool v()
		{
			return preserveTimes;
		}

		public int q()
		{
			return waitInterval;
		}

		public string B()
		{
			return command;
		}

		public string J()
		{
			return FormatTime(modifiedTime);
		}

		public string g()
		{
			return FormatTime(accessTime);
		}

		public string n()
		{
			return remotePath;
		}

		public string R()
		{
			return remoteFile;
		}

		public string ta()
		{
			return localFile;
		}

		public string te()
		{
			return filePermissions;
		}

		public string tL()
		{
			return dirPermissions;
		}

		public RCD tv()
		{
			return downloadStream;
		}

		public RCD tq()
		{
			return uploadStream;
		}

		//
		//* public get and set methods (end) *
		//

		//* for interactive commands (begin) *

		public void iR(bool download)
		{
			// Example: remotePath "/home/a" and remoteFile "x.txt" give "/home/a/x.txt"; an empty
			// remotePath leaves just the file name, because AppendSeparator returns "".
			string remoteFullPath = AppendSeparator(remotePath, '/') + remoteFile;
			// Example: a download with preserveTimes and recursive set gives "-fpr ", and a plain
			// upload gives "-t ".
			string options = (download ? "-f" : "-t") + (preserveTimes ? "p" : "") + (recursive ? "r " : " ");

			if (!download && uploadStream == null)
			{
				// When uploading a wildcard pattern or a directory on disk, the target is a remote
				// directory, so only the directory part of the path is kept, with a trailing
				// slash.
				if (HasWildcards(localFile) || new RBz(localFile).bp())
				{
					remoteFullPath = AppendSeparator(GetDirectory(remoteFullPath), '/');
				}
			}

			command = "scp " + options + Quote(remoteFullPath);
		}

		//* for interactive commands (end) *

		public override void Qx()
		{
			// Restores the options and per-transfer fields to their declared defaults and replaces
			// the buffer and directory stack; uploadQueue is left as it is.
			overwrite = false;
			recursive = false;
			continueOnWarnings = true;
			preserveTimes = false;
			localFileCreated = false;

			receivingData = false;

			waitInterval = 20;
			modifiedTime = 0;
			accessTime = 0;
			fileSize = -1;
			transferred = 0;

			command = "";
			remotePath = "";
			remoteFile = "";
			localFile = "";

			localPath = "";
			remoteName = "";
			currentRemoteDir = "";
			responseLine = "";

			filePermissions = "0600";
			dirPermissions = "0700";

			downloadStream = null;
			uploadStream = null;
			currentOutput = null;

			inputBuffer = new RBV();

			directoryStack = new RCi();
		}

		public override void Gx(ReC source)
		{
			// Copies the options and stream references but none of the per-file progress state; a
			// source of another ReC type makes the cast throw InvalidCastException.
			overwrite = ((RUG) source).overwrite;
			recursive = ((RUG) source).recursive;
			continueOnWarnings = ((RUG) source).continueOnWarnings;
			preserveTimes = ((RUG) source).preserveTimes;
			waitInterval = ((RUG) source).waitInterval;

			command = ((RUG) source).command;
			remotePath = ((RUG) source).remotePath;
			remoteFile = ((RUG) source).remoteFile;
			localFile = ((RUG) source).localFile;
			dirPermissions = ((RUG) source).dirPermissions;
			filePermissions = ((RUG) source).filePermissions;

			downloadStream = ((RUG) source).downloadStream;
			uploadStream = ((RUG) source).uploadStream;
			currentOutput = ((RUG) source).currentOutput;
		}

		public override void Qk()
		{
			// When base.f is set, this runs one step of the transfer named by l: 1 for a download,
			// 2 for an upload. Any other value does nothing.
			if (base.f)
			{
				if (l == 1)
				{
					tB();
				}
				else if (l == 2)
				{
					tJ();
				}
			}
		}

		public override void xd(ReB channel)
		{
			// The command, set through iR or e(string), is logged and then sent, so it must be in
			// place before this call.
			base.xd(channel);
			base.B.xZ("SCP command: " + B());
			channel.e(this, "exec", B());
		}

		public string tB()
		{
			string remoteFullPath = AppendSeparator(remotePath, '/') + remoteFile;
			// Recursion or a wildcard means several files may arrive. In that case per-file
			// failures are logged and skipped rather than thrown.
			bool multipleFiles = (recursive || HasWildcards(remoteFullPath));

			// First call of a download: clear the stack, set l, drop any earlier error and send
			// the zero byte that starts the remote scp sending.
			if (l == 0)
			{
				directoryStack.Clear();

				l = kki;
				base.i = null;

				if (base.f)
				{
					kjy = base.B.QQ();
				}

				h(zeroByte);
			}

			do
			{
				if ((base.B != null && base.B.Ay() == false) || mx() || base.B.n())
				{
					break;
				}

				// An error already recorded, for example by iC, ends the transfer. mN() is called
				// and p() is pumped until mx() reports completion.
				if (base.i != null)
				{
					mN();

					while (mx() == false)
					{
						((iGH)base.B).p();
					}

					break;
				}

				try
				{
					switch (base.w)
					{
						// Clears the per-file state so the next header starts fresh.
						case kkh:
							localFileCreated = false;

							receivingData = false;

							fileSize = -1;
							transferred = 0;

							localPath = "";
							remoteName = "";
							currentRemoteDir = "";
							responseLine = "";

							base.w = kki;
							break;

						case kki:
							try
							{
								// A status-1 warning (1104) during a multi-file copy with
								// continueOnWarnings is logged instead of thrown, and responseLine
								// keeps its earlier value.
								responseLine = ReadResponse(false);
							}
							catch (RBi readError)
							{
								if (continueOnWarnings && multipleFiles && (readError.U() == 1104))
								{
									if (base.B != null)
									{
										base.B.L(kjy, readError.U(), readError.T());
									}
								}
								else
								{
									throw new RBi(readError.U(), readError.T());
								}
							}

							// A response that RHz.Lx accepts, such as the "" that ReadResponse
							// returns for a zero byte, keeps the step at kki for another read.
							if (RHz.Lx(responseLine))
							{
								break;
							}

							// If the channel finished during the read, one last pass with once set
							// drains any trailing status.
							if (mx())
							{
								try
								{
									ReadResponse(true);
									break;
								}
								catch (RBi retryError)
								{
									if (continueOnWarnings && multipleFiles && (retryError.U() == 1104))
									{
										base.B.L(kjy, retryError.U(), retryError.T());
									}
									else
									{
										throw new RBi(retryError.U(), retryError.T());
									}

									break;
								}
							}

							base.w = F;
							goto case F;
						case F:

							// Trace of "T100 0 200 0": 100 fills modifiedTime, the first "0" is
							// parsed into accessTime (leaving it 0), 200 then fills accessTime,
							// and the last "0" reaches the break. Tokens that fail to parse are
							// ignored.
							if (responseLine.StartsWith("T", StringComparison.Ordinal))
							{
								RCk tokens = new RCk(RHz.IM(responseLine, 1), " ", false);
								modifiedTime = 0;
								accessTime = 0;

								while (tokens.e())
								{
									string token = tokens.v();
									if (token.Trim().Length == 0)
									{
										continue;
									}

									try
									{
										if (modifiedTime == 0)
										{
											modifiedTime = int.Parse(token);
										}
										else if (accessTime == 0)
										{
											accessTime = int.Parse(token);
										}
										else
										{
											break;
										}
									}
									catch (Exception )
									{
									}
								}

								h(zeroByte);

								base.w = kkh;
								goto case kkh;
							}
							else if (responseLine.StartsWith("E", StringComparison.Ordinal))
							{
								// E closes the innermost directory. The finished report uses paths
								// built before the last stack entry is removed.
								currentRemoteDir = BuildPath(GetDirectory(remoteFullPath), directoryStack, '/');
								localPath = BuildPath(localFile, directoryStack, localSeparator);

								base.B.AS(kjy, 1, localPath, "", currentRemoteDir);

								directoryStack.ky(directoryStack.T() - 1);

								h(zeroByte);

								base.w = kkh;
								goto case kkh;
							}
							else
							{
								// Example: "C0644 12 a.txt" gives mode "0644", size 12 and entry
								// name "a.txt".
								string header = responseLine.Trim();
								int spaceIndex = header.IndexOf(' ');
								string mode = RHz.Nv(header, 1, spaceIndex);

								string rest = RHz.IM(header, spaceIndex + 1);
								spaceIndex = rest.IndexOf(' ');

								long size = RHz.IA(RHz.Nv(rest, 0, spaceIndex), 10);
								string entryName = RHz.IM(rest, spaceIndex + 1);

								// Names equal to "." or "..", or containing any separator, are
								// rejected. This keeps each header naming a single entry inside
								// the current directory.
								if ((responseLine.StartsWith("D", StringComparison.Ordinal) || responseLine.StartsWith("C", StringComparison.Ordinal)) && !IsPlainEntryName(entryName))
								{
									throw new RBi(1103, "SCP protocol error. Invalid entry name: " + entryName);
								}

								// D pushes the directory, records its mode, reports the start,
								// calls bS on the local path and acknowledges.
								if (responseLine.StartsWith("D", StringComparison.Ordinal))
								{
									directoryStack.Add(entryName);
									currentRemoteDir = BuildPath(GetDirectory(remoteFullPath), directoryStack, '/');
									localPath = BuildPath(localFile, directoryStack, localSeparator);
									dirPermissions = mode;

									base.B.Fi(kjy, 1, localPath, "", currentRemoteDir, new[] {mode});

									var dirInfo = new RBz(localPath);
									dirInfo.bS();

									h(zeroByte);

									base.w = kkh;
									goto case kkh;
								}
								else if (responseLine.StartsWith("C", StringComparison.Ordinal))
								{
									currentRemoteDir = BuildPath(GetDirectory(remoteFullPath), directoryStack, '/');
									remoteName = entryName;

									var isDirectory = false;

									// A single file goes to localFile itself, unless bp says
									// localFile is a directory. Multi-file copies and directory
									// targets append the remote name to the current local
									// directory path.
									if (!multipleFiles)
									{
										localPath = localFile;
										isDirectory = new RBz(localPath).bp();
									}

									if (multipleFiles || isDirectory)
									{
										localPath = BuildPath(localFile, directoryStack, localSeparator) + remoteName;
									}

									base.B.Fi(kjy, 1, localPath, remoteName, currentRemoteDir, new[] {mode});

									fileSize = size;
									filePermissions = mode;
								}
								else
								{
									throw new RBi(1103, "SCP protocol error. " + RHz.IM(responseLine, 1));
								}

								if (base.B.n())
								{
									break;
								}

								base.w = kkk;
							}

							goto case kkk;
						case kkk:
							// A caller downloadStream takes the data of every file; otherwise a
							// local file is opened at localPath.
							currentOutput = downloadStream;

							if (currentOutput == null)
							{
								var localInfo = new RBz(localPath);

								// An existing file without overwrite is fatal for a single copy.
								// For a multi-file copy it is logged, refused to the remote side
								// with SendError, and followed by a read of the next header.
								if (!overwrite && localInfo.w())
								{
									const string existsMessage = "Cannot download file: LocalFile exists and Overwrite is set to false.";

									if (multipleFiles)
									{
										base.B.L(kjy, 1102, existsMessage);
									}
									else
									{
										throw new RBi(1102, existsMessage);
									}

									SendError(existsMessage);

									base.w = kkh;
									goto case kkh;
								}

								try
								{
									currentOutput = new RCB(localPath, (overwrite == false));
								}
								catch (IOException ioError)
								{
									string createMessage = "Cannot create file: " + RBi.U(ioError);
									if (multipleFiles)
									{
										base.B.L(kjy, 306, createMessage);
									}
									else
									{
										throw new RBi(306, createMessage);
									}

									SendError(createMessage);

									base.w = kkh;
									goto case kkh;
								}

								// Only outputs opened here are closed with tG in step u; a
								// caller's downloadStream is left open between files.
								localFileCreated = true;
							}

							// From here iC writes incoming bytes to currentOutput, and the zero
							// byte asks the remote side for the file contents.
							receivingData = true;

							h(zeroByte);

							base.w = V;
							goto case V;
						case V:
							((iGH)base.B).p();

							if (base.B.Ay() == false)
							{
								throw new RBi(1001, "Encountered error while waiting for packet: server disconnected.");
							}

							if (receivingData && base.i == null)
							{
								break;
							}

							h(zeroByte);

							base.B.AS(kjy, 1, localPath, remoteName, currentRemoteDir);

							base.w = u;
							break;
					}
				}
				catch (Exception transferError)
				{
					// Any error is kept in base.i and logged. Step u then closes the output, and
					// the next pass sees base.i and finishes the transfer.
					if (transferError is RBi)
					{
						base.i = (RBi) transferError;
					}
					else
					{
						base.i = new RBi(transferError);
					}

					base.B.L(kjy, base.i.U(), base.i.T());

					base.w = u;
				}

				if (base.w == u)
				{
					// Closing happens under base.c so iC cannot write at the same time. AV is
					// called, then tG for a file opened here, and IO errors are ignored. The file
					// time is applied afterwards.
					lock (base.c)
					{
						if (currentOutput != null)
						{
							try
							{
								currentOutput.AV();
							}
							catch (IOException )
							{
							}

							if (localFileCreated)
							{
								try
								{
									currentOutput.tG();
								}
								catch (IOException )
								{
								}
							}

							currentOutput = null;
						}
					}

					HandleFileTime(localPath, false);

					base.w = kkh;
				}
			} while (!base.f);

			// Captured before the completion block, which the notification and the rethrow below
			// depend on.
			bool notifyDone = base.f;
			RBi lastError = base.i;

			// On completion, a caller downloadStream gets tG only when base.B.Wb() is true, and l
			// returns to kkh. With base.f set, Fb reports code 0 and empty text when no error was
			// recorded.
			if (mx())
			{
				if (downloadStream != null)
				{
					if (base.B != null)
					{
						if (base.B.Wb())
						{
							try
							{
								downloadStream.tG();
							}
							catch (IOException )
							{
							}
						}
					}
				}

				l = kkh;

				if (notifyDone)
				{
					int errorCode = (lastError == null ? 0 : lastError.U());
					string errorText = (lastError == null ? "" : lastError.T());

					base.B.Fb(kjy, errorCode, errorText, localFile, remoteFile, remotePath);
				}

				D();
			}

			// Without base.f the recorded error is thrown to the caller instead of being reported.
			if (!notifyDone && lastError != null)
			{
				throw lastError;
			}

			return kjy;
		}

		public string tJ()
		{
			// The queue is built once per upload, and a null queue marks the first call.
			if (uploadQueue == null)
			{
				string remoteFullPath = AppendSeparator(remotePath, '/') + remoteFile;
				bool isMultiple = false;

				l = 2;
				base.i = null;

				if (base.f)
				{
					kjy = base.B.QQ();
				}

				uploadQueue = new RCi();

				// A caller uploadStream becomes one item whose size comes from tS. Its remote name
				// and directory come from the remote path, and base.B.Wb() decides whether the
				// stream gets tG when the item ends.
				if (uploadStream != null)
				{
					RUR item = new RUR();
					item.J = uploadStream;
					try
					{
						item.r = uploadStream.tS();
					}
					catch (IOException )
					{
					}

					HandleFileTime("", true);

					item.c = "";
					item.k = GetFileName(remoteFullPath);
					item.V = GetDirectory(remoteFullPath);
					item.x = base.B.Wb();

					uploadQueue.Add(item);
				}
				else
				{
					string localDir = "";
					string pattern = "*";

					if (HasWildcards(localFile))
					{
						isMultiple = true;

						localDir = GetDirectory(localFile);
						pattern = GetFileName(localFile);
					}
					else
					{
						var localInfo = new RBz(localFile);

						if (localInfo.bp())
						{
							isMultiple = true;

							localDir = localFile;
						}
					}

					if (isMultiple)
					{
						// Several sources go into the directory part of the remote path.
						remoteFullPath = GetDirectory(remoteFullPath);
						QueueDirectory(pattern, localDir, remoteFullPath);
					}
					else
					{
						QueueFile(localFile, remoteFullPath);
					}
				}
			}

			do
			{
				// The head item is processed until it reaches u, then it is removed; the loop
				// stops when the queue is empty or base.B.n() is true.
				if (uploadQueue.T() == 0 || base.B.n())
				{
					break;
				}

				var current = (RUR) uploadQueue.s(0);

				try
				{
					// An error recorded earlier skips straight to the cleanup of the current item.
					if (base.i != null)
					{
						throw base.i;
					}

					switch (base.w)
					{
						case kkh:
							fileSize = current.r;
							transferred = 0;
							base.w = kki;
							break;

						case kki:
							// Items with a non-empty M are directory markers from QueueDirectory.
							// When y is true a D header is sent, such as "D0700 0 sub" followed by
							// RHC.lav; otherwise an E header is sent. Neither waits for a reply.
							if (current.M.Length > 0)
							{
								string dirHeader = "";

								if (current.y)
								{
									var dirModes = new string[] {dirPermissions};
									base.B.Fi(kjy, 0, current.c, "", current.k, dirModes);
									dirHeader = "D" + dirModes[0] + " 0 " + Quote(current.M) + RHC.lav;
									h(RHz.Ho(dirHeader));
								}
								else
								{
									dirHeader = "E" + RHC.lav;
									h(RHz.Ho(dirHeader));
									base.B.AS(kjy, 0, current.c, "", current.k);
								}
								base.w = u;
								break;
							}

							// Loads modifiedTime and accessTime for this file when preserveTimes
							// is set.
							HandleFileTime(current.c, true);

							var permissions = new string[] {this.filePermissions};
							base.B.Fi(kjy, 0, current.c, current.k, current.V, permissions);

							if (preserveTimes)
							{
								// Example: times 100 and 200 send "T100 0 200 0\n", which must be
								// answered with an acknowledgement.
								string timeHeader = "T" + modifiedTime + " 0 " + accessTime + " 0\n";
								h(RHz.Ho(timeHeader));

								string timeResponse = ReadResponse(false);

								if (RHz.Lx(timeResponse) == false)
								{
									throw new RBi(1103, "SCP protocol error. " + timeResponse + ".");
								}
							}

							// Example: mode "0600", size 12 and name "a.txt" send "C0600 12 a.txt"
							// followed by RHC.lav; a name containing a space is quoted.
							string fileHeader = "C" + permissions[0] + " " + current.r + " " + Quote(current.k) + RHC.lav;
							h(RHz.Ho(fileHeader));

							string fileResponse = ReadResponse(false);

							if (RHz.Lx(fileResponse) == false)
							{
								throw new RBi(1103, "SCP protocol error. " + fileResponse + ".");
							}

							// A waitInterval of 40 gives two extra p() calls, and any value under
							// 20 gives none.
							for (int pass = 0; pass < (waitInterval / 20); ++pass)
							{
								((iGH)base.B).p();
							}

							base.B.kQ(0);

							transferred = 0;
							base.w = V;
							goto case V;
						case V:
						{
							// Each pass checks the link, consumes any status the remote side sent
							// (an error status throws), then sends up to 1024 bytes.
							if (base.B.Ay() == false)
							{
								const string disconnectMessage = "Encountered error while waiting for packet: server disconnected.";
								throw new RBi(1001, disconnectMessage);
							}

							try
							{
								CheckResponse();
							}
							catch (RBi responseError)
							{
								throw new RBi(responseError.U(), responseError.T());
							}

							if (base.B.n())
							{
								break;
							}

							var readBuffer = new byte[1024];

							var readLength = 0;

							try
							{
								readLength = current.J.EF(readBuffer, 0, readBuffer.Length);
							}
							catch (Exception readError)
							{
								throw new RBi(readError);
							}

							// A read that fails ends this item with the error recorded.
							if (readLength >= 0)
							{
								e(readBuffer, 0, readLength);

								base.B.kQ(0);

								transferred += readLength;
								// Qk runs whenever the running total is a multiple of 262144. With
								// full 1024-byte reads, that is every 256 chunks.
								if (readLength > 0 && transferred%262144 == 0)
								{
									Qk();
								}

								byte[] progressData = RHz.D(readBuffer, 0, readLength);
								// percent is -1 for an empty file; for example, 512 of 2048 bytes
								// gives 25.
								int percent = (fileSize != 0 ? (int) (transferred/((double) fileSize)*100) : -1);

								base.B.T(kjy, 0, current.c, current.k, current.V, transferred, percent, progressData);

								// An empty file finishes on its first pass with a zero-length
								// read. A finished file is reported, closed with a zero byte, and
								// the remote acknowledgement is awaited.
								if (transferred >= fileSize)
								{
									base.B.AS(kjy, 0, current.c, current.k, current.V);

									h(zeroByte);
									ReadResponse(false);

									base.w = u;
								}
							}

							break;
						}
					}
				}
				catch (Exception transferError)
				{
					if (transferError is RBi)
					{
						base.i = (RBi) transferError;
					}
					else
					{
						base.i = new RBi(transferError);
					}

					base.B.L(kjy, base.i.U(), base.i.T());

					base.w = u;
				}

				if (base.w == u)
				{
					// Streams with x set get tG; after the last item, mN() is called and p() is
					// pumped until mx().
					if (current.x)
					{
						try
						{
							current.J.tG();
						}
						catch (IOException )
						{
						}
					}

					uploadQueue.ky(0);

					if (uploadQueue.T() == 0)
					{
						mN();

						while (mx() == false)
						{
							((iGH)base.B).p();
						}
					}

					base.w = kkh;
				}
			} while (!base.f);

			bool notifyDone = base.f;
			RBi lastError = base.i;

			// On completion the queue is dropped so the next upload rebuilds it, and FH reports
			// the result when base.f is set.
			if (mx())
			{
				l = kkh;
				uploadQueue = null;

				if (notifyDone)
				{
					int errorCode = (lastError == null ? 0 : lastError.U());
					string errorText = (lastError == null ? "" : lastError.T());

					base.B.FH(kjy, errorCode, errorText, localFile, remoteFile, remotePath);
				}

				D();
			}

			if (!notifyDone && lastError != null)
			{
				throw lastError;
			}

			return kjy;
		}

		//* Subroutines (begin) *

		private void QueueDirectory(string pattern, string localDirectory, string remoteDirectory)
		{
			// An empty directory string stands for the current directory.
			if (localDirectory.Equals(""))
			{
				localDirectory = ".";
			}

			RBz parent = null;
			try
			{
				// An IOException from bF is logged as 303, and this directory adds nothing to the
				// queue.
				parent = new RBz(localDirectory).bF();
			}
			catch (IOException ioError)
			{
				string message = "Cannot open LocalFile: " + RBi.U(ioError);
				base.B.L(kjy, 303, message);
				return;
			}

			string[] list = parent.bA();
			if (list == null)
			{
				return;
			}

			for (int index = 0; index < list.Length; index++)
			{
				string entryName = list[index];
				string localEntry = AppendSeparator(localDirectory, localSeparator) + entryName;
				string remoteEntry = AppendSeparator(remoteDirectory, '/') + entryName;

				try
				{
					var entryInfo = new RBz(localEntry);
					// Subdirectories are queued only when recursive is set: a start marker, the
					// whole subtree, then an end marker. This makes the D and E headers nest in
					// order.
					if (entryInfo.bp())
					{
						if (recursive)
						{
							RUR entry = new RUR();
							entry.c = localEntry;
							entry.k = remoteEntry;
							entry.M = entryName;
							entry.y = true;
							uploadQueue.Add(entry);

							QueueDirectory(pattern, localEntry, remoteEntry);

							entry = new RUR();
							entry.c = localEntry;
							entry.k = remoteEntry;
							entry.M = entryName;
							entry.y = false;
							uploadQueue.Add(entry);
						}
					}
					else
					{
						// Files are queued only when RBU.f matches their name against the pattern.
						if (RBU.f(entryName, pattern, ('/' != localSeparator)))
						{
							QueueFile(localEntry, remoteEntry);
						}
					}
				}
				catch (RBi queueError)
				{
					// Error 1001 aborts the queueing; any other error is logged and the next entry
					// is tried.
					if (queueError.U() == 1001)
					{
						throw queueError;
					}

					base.B.L(kjy, queueError.U(), queueError.T());
				}
			}
		}

		private void QueueFile(string sourcePath, string targetPath)
		{
			var sourceInfo = new RBz(sourcePath);

			// A missing file is logged as 305 and skipped; a failure to open it is logged as 303.
			if (sourceInfo.w() == false)
			{
				base.B.L(kjy, 305, "Could not open file \"" + sourcePath + "\".");
				return;
			}

			RCD sourceStream = null;
			try
			{
				sourceStream = new RCH(sourcePath);
			}
			catch (IOException ioError)
			{
				string message = "Cannot open LocalFile: " + RBi.U(ioError);
				base.B.L(kjy, 303, message);
				return;
			}

			var item = new RUR();
			item.J = sourceStream;
			item.c = sourcePath;
			item.k = GetFileName(targetPath);
			item.V = GetDirectory(targetPath);
			// The size comes from the file's t value, and x marks the stream for tG once the item
			// ends.
			item.r = sourceInfo.t;
			item.x = true;

			uploadQueue.Add(item);
		}

		private void SendError(string message)
		{
			var remoteMessage = new RBV();

			// Status byte 1 is the SCP warning code, followed by the message and RHC.laz, so the
			// remote side refuses only this file.
			remoteMessage.p((byte) 1);
			remoteMessage.q(message);
			remoteMessage.U(RHC.laz);

			h(remoteMessage.h());
		}

		private string ReadResponse(bool once)
		{
			string message = "";

			// One pass pumps p() and looks at the first buffered byte. A 0 is consumed and gives
			// "". A 1 or 2 starts an error line, thrown as 1104 or 1103 once RHC.laz arrives.
			// Other bytes start a text line, returned without its terminator. With once set, a
			// single pass runs and returns "" if nothing is complete. Otherwise the loop runs
			// until a result, mx() or a disconnect (1001).
			while (((mx() == false) || once))
			{
				lock (base.c)
				{
					((iGH)base.B).p();

					if (inputBuffer.T() > 0)
					{
						var lineEnd = -1;

						if (inputBuffer.fB(0) == 0)
						{
							inputBuffer.L(0, 1);
							break;
						}

						if (inputBuffer.fB(0) == 1 || inputBuffer.fB(0) == 2)
						{
							lineEnd = inputBuffer.z(RHC.laz);
							if (lineEnd > 0)
							{
								var errorText = RHz.HD(inputBuffer.f(1, lineEnd));
								var errorCode = (inputBuffer.fB(0) == 1 ? 1104 : 1103);
								inputBuffer.L(0, lineEnd + 1);

								throw new RBi(errorCode, errorText);
							}
						}
						else
						{
							lineEnd = inputBuffer.z(RHC.laz);
							if (lineEnd > 0)
							{
								message = RHz.HD(inputBuffer.f(0, lineEnd));
								inputBuffer.L(0, lineEnd + 1);
								break;
							}
						}
					}
				}

				if (once)
				{
					return message;
				}

				if (base.B != null)
				{
					if (base.B.Ay() == false)
					{
						throw new RBi(1001, "Encountered error while waiting for packet: server disconnected.");
					}
				}
			}

			return message;
		}

		private void CheckResponse()
		{
			// A one-pass check without waiting: it drops a leading acknowledgement, throws on a
			// complete error line, and discards a complete text line. Incomplete input stays
			// buffered.
			if (inputBuffer.T() > 0)
			{
				var lineEnd = -1;

				if (inputBuffer.fB(0) == 0)
				{
					inputBuffer.L(0, 1);
					return;
				}

				if (inputBuffer.fB(0) == 1 || inputBuffer.fB(0) == 2)
				{
					lineEnd = inputBuffer.z(RHC.laz);
					if (lineEnd > 0)
					{
						var errorText = RHz.HD(inputBuffer.f(1, lineEnd));
						var errorCode = (inputBuffer.fB(0) == 1 ? 1104 : 1103);
						inputBuffer.L(0, lineEnd + 1);

						throw new RBi(errorCode, errorText);
					}
				}
				else
				{
					lineEnd = inputBuffer.z(RHC.laz);
					if (lineEnd > 0)
					{
						inputBuffer.L(0, lineEnd + 1);
					}
				}
			}
		}

		private void HandleFileTime(string path, bool read)
		{
			// With read set, times are loaded for an upload: v() divided by 1000 (5000 ms gives
			// 5), or the current iGj time if the path does not exist. Both times become equal, and
			// both stay 0 without preserveTimes.
			if (read)
			{
				modifiedTime = accessTime = 0;
				if (preserveTimes)
				{
					if (new RBz(path).w())
					{
						RBz fileInfo = new RBz(path);
						modifiedTime = (int) (fileInfo.v()/1000);
						accessTime = modifiedTime;
					}
					else
					{
						modifiedTime = (int) (new iGj().n()/1000);
						accessTime = modifiedTime;
					}
				}
			}
			else
			{
				try
				{
					if (preserveTimes)
					{
						// The 1000L keeps the product in long, so a value such as 2000000000
						// seconds does not overflow int.
						long fileTime = modifiedTime*1000L;
						new RBz(path).p(fileTime);
					}
				}
				catch (Exception )
				{
					// A failure to set the time is logged as 1105 and does not stop the transfer.
					base.B.L(kjy, 1105, "Failed to set the file time.(file:" + path + ")");
				}
			}
		}

		public override void iC(iTz j)
		{
			byte[] data = j.Jh();

			if (l == kki && receivingData)
			{
				try
				{
					// Only bytes still expected are written and counted. Example: fileSize 10,
					// transferred 8 and a 5-byte packet write 2 bytes, reach 10 and clear
					// receivingData.
					var length = (int) System.Math.Min(fileSize - transferred, data.Length);
					transferred += length;

					lock (base.c)
					{
						if (currentOutput != null)
						{
							currentOutput.EN(data, 0, length);
						}
					}

					byte[] progressData = RHz.D(data, 0, length);
					int percent = (fileSize != 0 ? (int) (transferred/((double) fileSize)*100) : -1);

					base.B.T(kjy, 1, localPath, remoteName, currentRemoteDir, transferred, percent, progressData);

					if (transferred >= fileSize)
					{
						receivingData = false;
					}
				}
				catch (IOException ioError)
				{
					// A failed write is logged as 304 and recorded in base.i, which makes tB
					// finish the transfer.
					string message = "Cannot write LocalFile: " + RBi.U(ioError);
					base.B.L(kjy, 304, message);
					base.i = new RBi(304, message);
					receivingData = false;
				}
			}
			else
			{
				// Outside file data, non-empty packets are appended to inputBuffer for the
				// response readers.
				if (data.Length != 0)
				{
					inputBuffer.U(data);
				}
			}
		}
		//* Subroutines (end) *

		private string FormatTime(int seconds)
		{
			return new iGj(seconds*1000L).o("MM/dd/yyyy HH:mm:ss");
		}

		private static string BuildPath(string path, RCi parts, char separator)
		{
			// Example: "dl", stack [a, b] and '/' give "dl/a/b/"; an empty path gives "a/b/".
			path = AppendSeparator(path, separator);

			for (int index = 0; index < parts.T(); ++index)
			{
				path = path + (string) parts.s(index) + separator;
			}

			return path;
		}

		private static string AppendSeparator(string path, char separator)
		{
			if (RHz.Lx(path))
			{
				return "";
			}

			char last = path[path.Length - 1];

			// Either separator already at the end is kept, so "c:\dir\" is unchanged even when '/'
			// is asked for.
			if (last == localSeparator || last == '/')
			{
				return path;
			}

			return path + separator;
		}

		private static string Quote(string path)
		{
			if (RHz.Lx(path))
			{
				return path;
			}

			// Example: "my file" becomes "\"my file\"", while already-quoted paths and paths
			// without spaces or backslashes are returned unchanged.
			if (path[0] == '"' && path[path.Length - 1] == '"')
			{
				return path;
			}

			if (path.IndexOf(' ') < 0 && path.IndexOf('\\') < 0)
			{
				return path;
			}

			return '"' + path + '"';
		}

		private static bool IsPlainEntryName(string name)
		{
			if (name == null || name.Equals(".") || name.Equals(".."))
			{
				return false;
			}

			return name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOf(localSeparator) < 0;
		}

		private static bool HasWildcards(string path)
		{
			for (int index = 0; index < path.Length; ++index)
			{
				char current = path[index];
				// '<' counts as a wildcard along with '?' and '*'.
				if (current == '?' || current == '*' || current == '<')
				{
					return true;
				}
			}

			return false;
		}

		private static int LastSeparatorIndex(string path)
		{
			// Either separator counts, and the result is -1 when the path has neither.
			int backslashIndex = path.LastIndexOf('\\');
			int slashIndex = path.LastIndexOf('/');

			if (backslashIndex > slashIndex)
			{
				slashIndex = backslashIndex;
			}

			return slashIndex;
		}

		private static string GetDirectory(string path)
		{
			int index = LastSeparatorIndex(path);

			// Examples: "/x" gives "/", "x" gives "", "C:\x" gives "C:\" (keeping the separator
			// after a drive colon), and "a/b/c" gives "a/b".
			if (index == 0)
			{
				return RHz.Nv(path, 0, 1);
			}

			if (index == -1)
			{
				return "";
			}

			if (index > 1 && path[index - 1] == ':')
			{
				return RHz.Nv(path, 0, index + 1);
			}

			return RHz.Nv(path, 0, index);
		}

		private static string GetFileName(string path)
		{
			int index = LastSeparatorIndex(path);

			// Example: "a/b.txt" gives "b.txt", and "a/b/" gives "".
			if (index == -1)
			{
				return path;
			}

			return RHz.IM(path, index + 1);
		}
	}
}
