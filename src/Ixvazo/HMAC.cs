/*
 * Computes HMAC as a KeyedHashAlgorithm. The key, hashed first if it is longer than the hash
 * block, is XORed into an inner pad and an outer pad. Message bytes are hashed after the inner pad
 * in block-sized chunks, and HashFinal hashes the outer pad followed by the inner digest. One base
 * class holds this logic, each sealed subclass only names its hash, and Create picks a subclass by
 * case-insensitive name. The constructor must run SetBlockSize, then SetHashAlgorithm, then
 * SetKey, because SetKey needs the pads and, for long keys, the inner hash.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {
internal abstract class HmacBase : KeyedHashAlgorithm {
  	public static HashAlgorithm CreateDefault () {
		return Create ("HMACSHA1");
		}

	public static HashAlgorithm Create (string c)
        {
		if (StringHelper.EqualsIgnoreCase (c, "HMACSHA1")) {
			return new HmacSha1 ();
			}
        if (StringHelper.EqualsIgnoreCase (c, "HMACMD5")) {
            return new HmacMd5 ();
            }
        if (StringHelper.EqualsIgnoreCase (c, "HMACSHA224")) {
			return new HmacSha224 ();
			}
		if (StringHelper.EqualsIgnoreCase (c, "HMACSHA256")) {
			return new HmacSha256 ();
			}
		if (StringHelper.EqualsIgnoreCase (c, "HMACSHA384")) {
			return new HmacSha384 ();
			}
		if (StringHelper.EqualsIgnoreCase (c, "HMACSHA512")) {
			return new HmacSha512 ();
			}
		if (StringHelper.EqualsIgnoreCase (c, "HMACRIPEMD160")) {
			return new HmacRipemd160 ();
			}
		throw new CryptoException2 ("Keyed hash algorithm " + c + " is not supported.");
		}

	/// <summary>
	/// 54 and 92 are 0x36 and 0x5C, the inner and outer pad bytes; SetKey XORs the same values as
	/// literals.
	/// </summary>
	private const int InnerPadByte = 54;

	private const int OuterPadByte = 92;

	/// <summary>
	/// Set by the first HashCore call and cleared by Initialize or SetHashAlgorithm; while it is
	/// set, the key cannot change.
	/// </summary>
	private bool hashing;

	private HashAlgorithm innerHash;

	private HashAlgorithm outerHash;

	private string hashName;

	private byte[] innerPad;

	private byte[] outerPad;

	/// <summary>
	/// Holds message bytes not yet fed to the inner hash; bufferCount says how many are valid.
	/// </summary>
	private byte[] buffer;

	private int bufferCount;

	private int blockSize = 64;

	protected HmacBase(string c) : this(c, null) {}

	protected HmacBase (string c, byte[] d)
		{
		SetBlockSize (c);
		SetHashAlgorithm (c);
		SetKey (d);
		}

	/// <summary>
	/// The block is 64 bytes for SHA1, SHA224, SHA256, MD5 and RIPEMD160 and 128 for SHA384 and
	/// SHA512; any other name throws. The pads are reallocated, so SetKey must follow.
	/// </summary>
	public void SetBlockSize (string c)
        {
        if (StringHelper.EqualsIgnoreCase (c, "SHA1")) {
			this.blockSize = 64;
			}
		else if (StringHelper.EqualsIgnoreCase (c, "SHA224")) {
			this.blockSize = 64;
			}
		else if (StringHelper.EqualsIgnoreCase (c, "SHA256")) {
			this.blockSize = 64;
			}
		else if (StringHelper.EqualsIgnoreCase (c, "SHA384")) {
			this.blockSize = 128;
			}
		else if (StringHelper.EqualsIgnoreCase (c, "SHA512")) {
			this.blockSize = 128;
			}
		else if (StringHelper.EqualsIgnoreCase (c, "MD5")) {
			this.blockSize = 64;
			}
		else if (StringHelper.EqualsIgnoreCase (c, "RIPEMD160")) {
			this.blockSize = 64;
			}
		else {
			throw new CryptoException2 ("Keyed hash algorithm " + c + " is not supported.");
			}
		innerPad = new byte[this.blockSize];
		outerPad = new byte[this.blockSize];
		}

	public string GetHashName ()
		{
		return hashName;
		}

	/// <summary>
	/// Replaces both hashes and sizes HashValue from the new digest size, leaving the block size
	/// and pads unchanged.
	/// </summary>
	public void SetHashAlgorithm (string c)
		{
		hashName = c;
        innerHash = CreateHash (hashName);
        outerHash = CreateHash (hashName);
        hashing = false;
        HashSizeValue = CryptoUtilities.GetHashSize (outerHash);
		HashValue = new byte[HashSizeValue / 8];
		}

	protected virtual HashAlgorithm CreateHash (string c)
		{
		return CryptoUtilities.CreateHashAlgorithm (c);
		}

	public override byte[] Key {
		get {
			return base.Key;
			}
		set {
			SetKey (value);
			}
		}

	/// <summary>
	/// A key longer than the block is replaced by its inner-hash digest, and null becomes an empty
	/// key. Example with a 20-byte key and a 64-byte block: pad bytes 0 to 19 are the key XOR 0x36
	/// (inner) or XOR 0x5C (outer), and bytes 20 to 63 are the plain pad value.
	/// </summary>
	public void SetKey (byte[] c)
		{
		if (hashing) {
			throw new CryptoException2 ("Cannot set key once hashing has begun.");
			}
		if (c == null) {
			KeyValue = new byte[0];
			}
		else if (c.Length > this.blockSize) {
			KeyValue = innerHash.ComputeHash (c);
			}
		else {
			KeyValue = (byte[])c.Clone ();
			}
		// Zeroing first matters when a shorter key replaces a longer one, so no stale key bytes
		// remain in the pads.
		for (int n = 0; n < this.blockSize; n++) {
			innerPad[n] = (outerPad[n] = (byte)0);
		}
		Array.Copy (KeyValue, 0, innerPad, 0, KeyValue.Length);
		Array.Copy (KeyValue, 0, outerPad, 0, KeyValue.Length);
		for (int n = 0; n < this.blockSize; n++) {
			innerPad[n] ^= 54;
			outerPad[n] ^= 92;
		}
		}

	public string HashName {
		get {
			return GetHashName ();
			}
		set {
			SetHashAlgorithm (value);
			}
		}

	protected override void Dispose (bool c)
		{
		base.Dispose (c);
		}

    public override void Initialize ()
		{
		hashing = false;
		bufferCount = 0;
		innerHash.Initialize ();
		outerHash.Initialize ();
		}

	/// <summary>
	/// On the first call the inner hash is restarted and fed the inner pad, and a fresh block
	/// buffer is created. Each full buffer then goes to the inner hash, so 100 bytes with a 64-byte
	/// block send one block and leave 36 buffered.
	/// </summary>
	protected override void HashCore (byte[] c, int d, int e)
		{
		if (!hashing) {
			innerHash.Initialize ();
			innerHash.TransformBlock (innerPad, 0, this.blockSize, innerPad, 0);
			buffer = new byte[this.blockSize];
			hashing = true;
		}
		int consumed = 0;
		while (consumed < e) {
			int chunkLength = Math.Min (buffer.Length - bufferCount, e - consumed);
			Array.Copy (c, d + consumed, buffer, bufferCount, chunkLength);
			bufferCount += chunkLength;
			consumed += chunkLength;
			if (bufferCount == buffer.Length) {
				innerHash.TransformBlock (buffer, 0, buffer.Length, buffer, 0);
				bufferCount = 0;
			}
		}
		}

	protected override byte[] HashFinal ()
		{
		// With no data hashed, an empty HashCore call still feeds the inner pad, so an empty
		// message is handled the same way as any other.
		if (!hashing) {
			HashCore (new byte[0], 0, 0);
		}
		// Flushes the buffered remainder into the inner digest, then hashes the outer pad plus
		// that digest; HashValue receives HashSizeValue / 8 bytes of the outer result.
		innerHash.TransformFinalBlock (buffer, 0, bufferCount);
		bufferCount = 0;
		byte[] c = CryptoUtilities.GetHashValue (innerHash);
		outerHash.Initialize ();
		outerHash.TransformBlock (outerPad, 0, this.blockSize, outerPad, 0);
		outerHash.TransformFinalBlock (c, 0, c.Length);
		Array.Copy (CryptoUtilities.GetHashValue (outerHash), 0, HashValue, 0, HashSizeValue / 8);
		return HashValue;
		}
	}

internal sealed class HmacMd5 : HmacBase {
	public HmacMd5 () : this (null) {}

	public HmacMd5 (byte[] c) : base ("MD5", c) {}
	}

internal sealed class HmacRipemd160 : HmacBase {
	public HmacRipemd160 () : this (null) {}

	public HmacRipemd160 (byte[] c) : base ("RIPEMD160", c) {}
	}

internal sealed class HmacSha1 : HmacBase {
	public HmacSha1 () : this (null) {}

	public HmacSha1 (byte[] c) : base ("SHA1", c) {}
	}

internal sealed class HmacSha224 : HmacBase {
	public HmacSha224 () : this (null) {}

	public HmacSha224 (byte[] c) : base ("SHA224", c) {}
	}

internal sealed class HmacSha256 : HmacBase {
	public HmacSha256 () : this (null) {}

	public HmacSha256 (byte[] c) : base ("SHA256", c) {}
	}

internal sealed class HmacSha384 : HmacBase {
	public HmacSha384 () : this (null) {}

	public HmacSha384 (byte[] c) : base ("SHA384", c) {}
	}

internal sealed class HmacSha512 : HmacBase {
	public HmacSha512 () : this (null) {}

	public HmacSha512 (byte[] c) : base ("SHA512", c) {}
	}
}
