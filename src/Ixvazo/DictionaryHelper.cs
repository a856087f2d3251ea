using System;
using System.Collections;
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
		public static void H(IDictionary dictionary, object key, object value)
		{
			dictionary[key] = value;
		}

		public static void Put(IDictionary dictionary, object key, object value)
		{
			H(dictionary, key, value);
		}

		public static void Set(IDictionary dictionary, object key, object value)
		{
			H(dictionary, key, value);
		}

		/// <summary>
		/// Value stored under the key, or null.
		/// </summary>
		public static object r(IDictionary dictionary, object key)
		{
			return dictionary[key];
		}

		public static object Get(IDictionary dictionary, object key)
		{
			return r(dictionary, key);
		}

		/// <summary>
		/// Removes the key and its value.
		/// </summary>
		public static void a(IDictionary dictionary, object key)
		{
			dictionary.Remove(key);
		}

		/// <summary>
		/// Enumerator over the keys.
		/// </summary>
		public static IEnumerator r(IDictionary dictionary)
		{
			return dictionary.Keys.GetEnumerator();
		}

		public static IEnumerator GetKeyEnumerator(IDictionary dictionary)
		{
			return r(dictionary);
		}

		public static IEnumerator GetKeys(IDictionary dictionary)
		{
			return r(dictionary);
		}

		/// <summary>
		/// Enumerator over any collection, for example a dictionary's Values.
		/// </summary>
		public static IEnumerator S(ICollection collection)
		{
			return collection.GetEnumerator();
		}

		/// <summary>
		/// Number of elements of the collection.
		/// </summary>
		public static int E(ICollection collection)
		{
			return collection.Count;
		}

		public static int GetCount(ICollection collection)
		{
			return E(collection);
		}

		public static int Count(ICollection collection)
		{
			return E(collection);
		}

		/// <summary>
		/// Copies count elements; overlapping ranges of one array are copied as if through a
		/// temporary array.
		/// </summary>
		public static void r(Array source, int sourceIndex, Array destination, int destinationIndex, int count)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, count);
		}

		public static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int count)
		{
			r(source, sourceIndex, destination, destinationIndex, count);
		}

		public static void CopyBytes(Array source, int sourceIndex, Array destination, int destinationIndex, int count)
		{
			r(source, sourceIndex, destination, destinationIndex, count);
		}

		/// <summary>
		/// Wakes every thread waiting on the monitor of the object; the caller must hold the lock.
		/// </summary>
		public static void w(object monitor)
		{
			Monitor.PulseAll(monitor);
		}

		public static void PulseAll(object monitor)
		{
			w(monitor);
		}

		/// <summary>
		/// Wakes one thread waiting on the monitor of the object; the caller must hold the lock.
		/// </summary>
		public static void Notify(object monitor)
		{
			Monitor.Pulse(monitor);
		}

		/// <summary>
		/// Releases the lock and waits up to the given milliseconds for a pulse; 0 waits without
		/// limit.
		/// </summary>
		public static void H(object monitor, int milliseconds)
		{
			Monitor.Wait(monitor, milliseconds <= 0 ? Timeout.Infinite : milliseconds);
		}

		public static void Wait(object monitor, int milliseconds)
		{
			H(monitor, milliseconds);
		}

		public static Thread X()
		{
			return Thread.CurrentThread;
		}

		public static Thread CurrentThread()
		{
			return X();
		}

		public static Thread GetCurrentThread()
		{
			return X();
		}
	}
}
