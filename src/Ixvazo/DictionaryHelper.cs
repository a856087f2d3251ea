using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvazo
{
	/// <summary>
	/// Small static helpers for dictionaries, collections, array copies, monitors and threads.
	/// Where two names exist for one operation, one forwards to the other.
	/// </summary>
	internal static class DictionaryHelper
	{
		/// <summary>
		/// Stores the value under the key, replacing any earlier value.
		/// </summary>
		public static void SetValue(IDictionary dictionary, object key, object value)
		{
			dictionary[key] = value;
		}

		public static void Put(IDictionary dictionary, object key, object value)
		{
			SetValue(dictionary, key, value);
		}

		public static void Set(IDictionary dictionary, object key, object value)
		{
			SetValue(dictionary, key, value);
		}

		/// <summary>
		/// Value stored under the key, or null.
		/// </summary>
		public static object GetValue(IDictionary dictionary, object key)
		{
			return dictionary[key];
		}

		public static object Get(IDictionary dictionary, object key)
		{
			return GetValue(dictionary, key);
		}

		/// <summary>
		/// Removes the key and its value.
		/// </summary>
		public static void Remove(IDictionary dictionary, object key)
		{
			dictionary.Remove(key);
		}

		/// <summary>
		/// Enumerator over the keys.
		/// </summary>
		public static IEnumerator EnumerateKeys(IDictionary dictionary)
		{
			return dictionary.Keys.GetEnumerator();
		}

		public static IEnumerator GetKeyEnumerator(IDictionary dictionary)
		{
			return GetKeys(dictionary);
		}

		public static IEnumerator GetKeys(IDictionary dictionary)
		{
			return EnumerateKeys(dictionary);
		}

		/// <summary>
		/// Enumerator over any collection, for example a dictionary's Values.
		/// </summary>
		public static IEnumerator GetEnumerator(ICollection collection)
		{
			return collection.GetEnumerator();
		}

		/// <summary>
		/// Number of elements of the collection.
		/// </summary>
		public static int ElementCount(ICollection collection)
		{
			return collection.Count;
		}

		public static int GetCount(ICollection collection)
		{
			return ElementCount(collection);
		}

		public static int Count(ICollection collection)
		{
			return GetCount(collection);
		}

		/// <summary>
		/// Copies count elements; overlapping ranges of one array are copied as if through a
		/// temporary array.
		/// </summary>
		public static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int count)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, count);
		}

		public static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int count)
		{
			CopyArray(source, sourceIndex, destination, destinationIndex, count);
		}

		public static void CopyBytes(Array source, int sourceIndex, Array destination, int destinationIndex, int count)
		{
			Copy(source, sourceIndex, destination, destinationIndex, count);
		}

		/// <summary>
		/// Wakes every thread waiting on the monitor of the object. The lock is taken here, so the
		/// caller need not hold it.
		/// </summary>
		public static void NotifyAll(object monitor)
		{
			lock (monitor)
			{
				Monitor.PulseAll(monitor);
			}
		}

		public static void PulseAll(object monitor)
		{
			Commit(monitor);
		}

		public static void Commit(object monitor)
		{
			NotifyAll(monitor);
		}

		/// <summary>
		/// Wakes one thread waiting on the monitor of the object; the lock is taken here.
		/// </summary>
		public static void Notify(object monitor)
		{
			lock (monitor)
			{
				Monitor.Pulse(monitor);
			}
		}

		/// <summary>
		/// Releases the lock (taken here if the caller does not hold it) and waits up to the given
		/// milliseconds for a pulse. 0 only gives other threads the lock (and lets a pending
		/// interrupt surface); a negative value waits without limit.
		/// </summary>
		public static void TimedWait(object monitor, int milliseconds)
		{
			lock (monitor)
			{
				Monitor.Wait(monitor, milliseconds < 0 ? Timeout.Infinite : milliseconds);
			}
		}

		public static void Wait(object monitor, int milliseconds)
		{
			TimedWait(monitor, milliseconds);
		}

		public static Thread RunningThread()
		{
			return Thread.CurrentThread;
		}

		public static Thread CurrentThread()
		{
			return RunningThread();
		}

		public static Thread GetCurrentThread()
		{
			return CurrentThread();
		}
		/// <summary>
		/// Text reader over the stream in the named charset (UTF-8 when the name is empty).
		/// </summary>
		public static TextReader CreateTextReader(Stream stream, string charset)
		{
			return new StreamReader(stream, TextEncoder.GetEncoding(charset));
		}

		/// <summary>
		/// Moves a file (or a directory), replacing an existing target file; false when the move
		/// fails.
		/// </summary>
		public static bool MoveFile(string source, string target)
		{
			try
			{
				if (Directory.Exists(source))
				{
					Directory.Move(source, target);
				}
				else
				{
					File.Move(source, target, true);
				}
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		/// <summary>
		/// Moves the file (or directory) at one path to another, as MoveFile on their paths.
		/// </summary>
		public static bool MoveFile(FilePath source, FilePath target)
		{
			return MoveFile(source.GetPath(), target.GetPath());
		}

		/// <summary>
		/// Copies a file, replacing an existing target.
		/// </summary>
		public static void CopyFile(FilePath source, FilePath target)
		{
			File.Copy(source.GetPath(), target.GetPath(), true);
		}

		public static bool N(string source, string target)
		{
			return MoveFile(source, target);
		}

		public static bool N(FilePath source, FilePath target)
		{
			return MoveFile(source, target);
		}

		/// <summary>
		/// The path joined to the base path; an absolute path is returned as it is.
		/// </summary>
		public static string CombinePath(string basePath, string path)
		{
			return Path.Combine(basePath, path);
		}

		/// <summary>
		/// Name of the local host.
		/// </summary>
		public static string LocalHostName()
		{
			return Dns.GetHostName();
		}

		public static string GetLocalHostName()
		{
			return LocalHostName();
		}

		/// <summary>
		/// First IPv4 address of the local host (an IPv6 one when there is none), or 127.0.0.1.
		/// </summary>
		public static string GetLocalAddress()
		{
			try
			{
				IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
				IPAddress found = null;
				for (int i = 0; i < addresses.Length; i++)
				{
					if (IPAddress.IsLoopback(addresses[i]))
					{
						continue;
					}
					if (addresses[i].AddressFamily == AddressFamily.InterNetwork)
					{
						return addresses[i].ToString();
					}
					if (found == null)
					{
						found = addresses[i];
					}
				}
				if (found != null)
				{
					return found.ToString();
				}
			}
			catch (SocketException)
			{
			}
			return IPAddress.Loopback.ToString();
		}

		/// <summary>
		/// Address of the host as text, of the wanted family when the host has one; a host given as
		/// an address is returned unchanged.
		/// </summary>
		public static string ResolveAddress(string host, bool useIPv6)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
			{
				return host;
			}
			IPAddress[] addresses = Dns.GetHostAddresses(host);
			AddressFamily family = useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
			for (int i = 0; i < addresses.Length; i++)
			{
				if (addresses[i].AddressFamily == family)
				{
					return addresses[i].ToString();
				}
			}
			if (addresses.Length == 0)
			{
				throw new SocketException((int)SocketError.HostNotFound);
			}
			return addresses[0].ToString();
		}

		/// <summary>
		/// Every address of the host as text.
		/// </summary>
		public static string[] ResolveAddresses(string host)
		{
			IPAddress[] addresses = Dns.GetHostAddresses(host);
			string[] result = new string[addresses.Length];
			for (int i = 0; i < addresses.Length; i++)
			{
				result[i] = addresses[i].ToString();
			}
			return result;
		}

		/// <summary>
		/// Remote address of a connected socket as text.
		/// </summary>
		public static string RemoteAddressOf(Socket socket)
		{
			return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
		}

		public static string GetRemoteAddress(Socket socket)
		{
			return RemoteAddressOf(socket);
		}

		/// <summary>
		/// Remote port of a connected socket.
		/// </summary>
		public static int RemotePortOf(Socket socket)
		{
			return ((IPEndPoint)socket.RemoteEndPoint).Port;
		}

		public static int GetRemotePort(Socket socket)
		{
			return RemotePortOf(socket);
		}

		/// <summary>
		/// Local port a socket is bound to.
		/// </summary>
		public static int GetLocalPort(Socket socket)
		{
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}
	}
}
