using System;
using System.IO;
namespace talvoria{
internal sealed partial class RBz
{
	/// <summary>
	/// Paths whose full form is longer than this many characters take the RCs branch instead of
	/// FileInfo.
	/// </summary>
	internal const int W=247;
	private FileNotFoundException pathError;
	private FileInfo fileInfo;
	private string originalPath;
	/// <summary>
	/// Never throws for a bad path: the failure is kept in pathError and rethrown later by bb or
	/// bI.
	/// </summary>
	internal RBz(string path)
	{
		originalPath=path;
		// An empty path gets neither FileInfo nor D, so every query then answers empty, false or
		// throws pathError.
		if(path.Equals(""))
		{
			fileInfo=null;
			pathError=new FileNotFoundException("File path is empty.");
			return;
		}
		try
		{
			if(v(path))
			{
				D=new RCs(path);
			}
			else
			{
				fileInfo=new FileInfo(path);
			}
		}catch(Exception error)
		{
			fileInfo=null;
			pathError=new FileNotFoundException("File "+path+" not found. Error: "+error.Message);
			return;
		}
	}
	/// <summary>
	/// Also true when GetFullPath throws PathTooLongException; other exceptions from GetFullPath
	/// reach the caller.
	/// </summary>
	public static bool v(string path)
	{
		try
		{
			if(Path.GetFullPath(path).Length>W)
			{
				return true;
			}
			return false;
		}catch(PathTooLongException)
		{
			return true;
		}
	}
	internal RBz(string directory,string name):this(Combine(directory,name))
	{
	}
	private static string Combine(string directory,string name)
	{
		// Two empty parts stay empty so the constructor takes its empty-path branch.
		if(directory.Equals("")&&name.Equals(""))
		{
			return "";
		}
		return Path.Combine(directory,name);
	}
	internal string g()
	{
		if(fileInfo!=null)
		{
			return fileInfo.DirectoryName;
		}
		return "";
	}
	internal string p()
	{
		if(fileInfo!=null)
		{
			return fileInfo.Name;
		}
		if(D!=null)
		{
			return D.Name;
		}
		return "";
	}
	public string Y()
	{
		if(fileInfo!=null)
		{
			return fileInfo.FullName;
		}
		if(D!=null)
		{
			return D.FullName;
		}
		return "";
	}
	internal bool w()
	{
		if(fileInfo!=null)
		{
			// FileInfo.Exists is false for a directory, so the directory check is needed too.
			return fileInfo.Exists||bp();
		}
		return D!=null&&D.Exists;
	}
	internal bool q()
	{
		try
		{
			if(D!=null)
			{
				D.Delete();
				return true;
			}
			// Directory.Delete without the recursive flag fails on a non-empty directory, which
			// ends up as false.
			if(bp())
			{
				Directory.Delete(fileInfo.FullName);
			}
			else
			{
				fileInfo.Delete();
			}
			return true;
		}catch(Exception)
		{
			return false;
		}
	}
	internal long t
	{
		get
		{
			return 0;
		}
	}
	internal long o()
	{
		if(D!=null)
		{
			return RBB.D(D.d.Ticks);
		}
		return RBB.D(fileInfo.CreationTime.Ticks);
	}
	/// <summary>
	/// Only IOException becomes false; other failures, such as denied access, reach the caller.
	/// </summary>
	internal bool K(long time)
	{
		try
		{
			if(D!=null)
			{
				D.K=new DateTime(RBB.B(time));
				return true;
			}
			if(bp())
			{
				new DirectoryInfo(fileInfo.FullName).LastAccessTime=new DateTime(RBB.B(time));
			}
			else
			{
				fileInfo.LastAccessTime=new DateTime(RBB.B(time));
			}
			return true;
		}catch(IOException)
		{
			return false;
		}
	}
	internal bool h(long time)
	{
		try
		{
			if(D!=null)
			{
				D.d=new DateTime(RBB.B(time));
				return true;
			}
			if(bp())
			{
				new DirectoryInfo(fileInfo.FullName).CreationTime=new DateTime(RBB.B(time));
			}
			else
			{
				fileInfo.CreationTime=new DateTime(RBB.B(time));
			}
			return true;
		}catch(IOException)
		{
			return false;
		}
	}
	private static string CreateTempFileName()
	{
		return Path.GetTempFileName();
	}
	/// <summary>
	/// GetTempFileName creates an empty file on disk, so the returned object already exists.
	/// </summary>
	internal static RBz c(string prefix, string suffix)
	{
		return new RBz(CreateTempFileName());
	}
	/// <summary>
	/// Only builds a random name inside the directory; no file is created.
	/// </summary>
	internal static RBz s(string prefix,string suffix, RBz directory)
	{
		string path = directory.bb();
		// Adds a separator only when one is missing, so "dir" and "dir/" give the same result.
		if (!path.EndsWith(new string(Path.DirectorySeparatorChar, 1), StringComparison.Ordinal))
		{
			path += Path.DirectorySeparatorChar;
		}
		path += RandomFileName();
		return new RBz(path);
	}
	private static string RandomFileName()
	{
		return Path.GetRandomFileName();
	}
	internal static RBz K()
	{
		return new RBz(CreateTempFileName());
	}
	/// <summary>
	/// An empty or null directory gives a created temp file; otherwise only a name is built.
	/// </summary>
	internal static RBz c(string directory)
	{
		string path = null;
		if (string.IsNullOrEmpty(directory))
		{
			path = Path.GetTempFileName();
		}
		else
		{
			path = Path.Combine(directory, Path.GetRandomFileName());
		}
		return new RBz(path);
	}
	public static string k
	{
		get
		{
			return "" + Path.DirectorySeparatorChar;
		}
	}
	/// <summary>
	/// Returns true only when this call created the file, and false when it already existed.
	/// </summary>
	internal bool bI()
	{
		if(fileInfo==null&&pathError!=null)
		{
			throw (pathError);
		}
		if(fileInfo.Exists)
		{
			return false;
		}
		try
		{
			new FileStream(fileInfo.FullName, FileMode.CreateNew).Close();
			return true;
		}catch(System.IO.IOException error)
		{
			// FileInfo caches Exists, so Refresh is needed to see a file created by someone else
			// in the meantime.
			fileInfo.Refresh();
			if(fileInfo.Exists)
			{
				return false;
			}
			// Any other IO failure, with the file still absent, is passed on.
			throw (error);
		}
	}
	internal bool n(RBz target)
	{
		try
		{
			if(D!=null)
			{
				return D.U(target.bb());
			}
			else
			if(bp())
			{
				new DirectoryInfo(fileInfo.FullName).MoveTo(target.bb());
			}
			else
			{
				fileInfo.MoveTo(target.bb());
			}
		}catch(Exception)
		{
			return false;
		}
		return true;
	}
	internal string bb()
	{
		if(D!=null)
		{
			return D.FullName;
		}
		if(fileInfo!=null)
		{
			return fileInfo.FullName;
		}
		// Reached only when construction failed; pathError holds that failure.
		throw (pathError);
	}
	internal RBz bF()
	{
		return new RBz(bb());
	}
	/// <summary>
	/// Unlike bb, falls back to the path as given instead of throwing.
	/// </summary>
	internal string bg()
	{
		if(fileInfo!=null)
		{
			return fileInfo.FullName;
		}
		return originalPath;
	}
	internal bool bp()
	{
		if(D!=null)
		{
			return D.q();
		}
		return fileInfo!=null&&Directory.Exists(fileInfo.FullName);
	}
	internal bool bj()
	{
		if(D!=null)
		{
			return D.K();
		}
		return fileInfo!=null&&File.Exists(fileInfo.FullName);
	}
	internal bool bm()
	{
		if(D!=null)
		{
			return D.s();
		}
		return fileInfo!=null&&(fileInfo.Attributes&FileAttributes.Hidden)==FileAttributes.Hidden;
	}
	internal bool bd()
	{
		if(fileInfo==null)
		{
			return false;
		}
		// Uses the path as given, since FileInfo.FullName is always rooted.
		return Path.IsPathRooted(originalPath);
	}
	internal bool bY()
	{
		if(D!=null)
		{
			return !D.v();
		}
		// With no FileInfo and no D, the path counts as writable.
		return fileInfo==null||(fileInfo.Attributes&FileAttributes.ReadOnly)==0;
	}
	internal bool bS()
	{
		return Y(false);
	}
	internal bool Y(bool asDirectory)
	{
		try
		{
			if(D!=null)
			{
				D.f();
				return true;
			}
			else
			{
				// A path with an extension is taken as a file, so only its parent is created:
				// "a/b.txt" creates "a".
				if(!asDirectory&&Path.HasExtension(fileInfo.FullName))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(fileInfo.FullName));
				}
				else
				{
					Directory.CreateDirectory(Path.GetFullPath(fileInfo.FullName));
				}
			}
		}catch(Exception)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Returns bare names, cut after the last '/' and the last '\\', so either separator works;
	/// null on any failure.
	/// </summary>
	internal string[] bA()
	{
		try
		{
			string[] entries=D!=null?D.p():Directory.GetFileSystemEntries(fileInfo.FullName);
			string[] names=new string[entries.Length];
			for(int i=0;i<names.Length;i++)
			{
				names[i]=RHz.L(entries[i]);
				int slash=names[i].LastIndexOf('/');
				names[i]=names[i].Substring(slash+1);
				int backslash=names[i].LastIndexOf('\\');
				names[i]=names[i].Substring(backslash+1);
			}
			return names;
		}catch(Exception)
		{
			return null;
		}
	}
	internal RBz[] bw()
	{
		string[] names=bA();
		RBz[] files=new RBz[names.Length];
		for(int i=0;i<names.Length;i++)
		{
			files[i]=new RBz(bb(),names[i]);
		}
		return files;
	}
	internal string[] w(RBC filter)
	{
		try
		{
			string[] entries=Directory.GetFileSystemEntries(fileInfo.FullName);
			System.Collections.ArrayList matches=new System.Collections.ArrayList();
			for(int i=0;i<entries.Length;i++)
			{
				string name=RHz.L(entries[i]);
				int slash=name.LastIndexOf('/');
				name=name.Substring(slash+1);
				int backslash=name.LastIndexOf('\\');
				name=name.Substring(backslash+1);
				if(filter.Gk(this, name))
				{
					matches.Add(name);
				}
			}
			string[] result=new string[matches.Count];
			for(int j=0;j<result.Length;j++)
			{
				result[j]=(string)matches[j];
			}
			return result;
		}catch(Exception)
		{
			return null;
		}
	}
	internal FileStream J(string mode)
	{
		if(D!=null)
		{
			return D.w(mode);
		}
		return null;
	}
	internal static char e_
	{
		get
		{
			return System.IO.Path.DirectorySeparatorChar;
		}
	}
	internal static Stream v(string path,FileMode mode,FileAccess access,FileShare share)
	{
		// Long paths open through D; FileMode.Open gives mode "r", every other mode "rw".
		if(RBz.v(path))
		{
			RBz file=new RBz(path);
			if(file.D!=null)
			{
				if(mode==FileMode.Open)
				{
					return file.D.w("r");
				}
				else
				{
					return file.D.w("rw");
				}
			}
		}
		// Also reached when a long path still got no D.
		return new FileStream(path, mode, access, share);
	}
}
}
