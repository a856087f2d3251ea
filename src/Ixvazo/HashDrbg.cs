/*
 * Produces random bytes with a hash-based deterministic generator. On the first non-empty request
 * it draws entropy and derives from it a state of seedLength bits and a constant. Each request
 * hashes an incrementing copy of the state for output. It then folds hashes, the constant and the
 * request counter back into the state by big-endian addition. Reseeding mixes fresh entropy into
 * the state when prediction resistance is on or the counter passes 2^48.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {

internal sealed class HashDrbg : RandomNumberGenerator {
	private PlaceholderDigest entropySource;

	private HashAlgorithm hash;

	/// <summary>
	/// Length in bits of the state and the constant: 440 or 888, i.e. 55 or 111 bytes.
	/// </summary>
	private int seedLength;

	/// <summary>
	/// Number of entropy bytes drawn for each seed or reseed.
	/// </summary>
	private int entropyLength;

	private byte[] nonce;

	private byte[] personalization;

	private bool predictionResistance;

	private byte[] state;

	private byte[] constant;

	/// <summary>
	/// Counts generate calls since the last seed and is set to 1 by Seed.
	/// </summary>
	private long reseedCounter;

	private static byte[] ZeroByte = new byte[] { (byte)(0)};

	private static byte[] OneByte = new byte[] { (byte)(1)};

	public HashDrbg ()
		{
		hash = CryptoUtilities.CreateHashAlgorithm ("sha256");
		seedLength = 440;
		entropyLength = 32;
		nonce = null;
		personalization = null;
		predictionResistance = false;
		reseedCounter = 0;
		}

	/// <summary>
	/// e is the entropy length in bits, rounded up to bytes: both 256 and 255 give 32. The name is
	/// lower-cased with the invariant culture before matching, so "SHA256" is accepted.
	/// </summary>
	public HashDrbg (string hashName, byte[] c, byte[] d, int e, bool f)
		{
		string hashName2 = hashName.ToLower (System.Globalization.CultureInfo.InvariantCulture);
		hash = CryptoUtilities.CreateHashAlgorithm (hashName2);
		nonce = c;
		personalization = d;
		entropyLength = (e + 7) / 8;
		predictionResistance = f;
		reseedCounter = 0;
		if (hashName2.Equals ("sha1") || hashName2.Equals ("sha224") || hashName2.Equals ("sha256") || hashName2.Equals ("sha512/224") || hashName2.Equals ("sha512/256")) {
			seedLength = 440;
		} else if (hashName2.Equals ("sha384") || hashName2.Equals ("sha512")) {
			seedLength = 888;
		} else {
			throw new CryptoException2 ("Could not create Hash_DRBG: \"" + hashName + "\" not supported.");
		}
		}

	/// <summary>
	/// Any zero output byte is replaced with a non-zero byte of fresh output.
	/// </summary>
	public override void GetNonZeroBytes (byte[] data)
		{
		GetBytes (data);
		CryptoUtilities.ReplaceZeroBytes (this, data);
		}

	public override void GetBytes (byte[] data)
		{
		Generate (data, null);
		}

	/// <summary>
	/// An empty output array returns at once without instantiating. Any failure, including a
	/// request over the size limit, is rethrown as PgpException carrying only the message.
	/// </summary>
	public void Generate (byte[] data, byte[] input_additional)
		{
		if (data.Length != 0) {
			try {
			if (entropySource == null) {
				Instantiate ();
				}
			GenerateBytes (data, input_additional);
			}
			catch (Exception ex) {
				throw new PgpException (ex.Message);
				}
		}
		}

	private void Instantiate ()
		{
		entropySource = new PlaceholderDigest ();
		byte[] c = GetEntropy ();
		Seed (c, nonce, personalization, null);
		}

	/// <summary>
	/// Sets state = derive(entropy, nonce, personalization, extra) and constant = derive(0x00,
	/// state); HashDerive skips null parts.
	/// </summary>
	private void Seed (byte[] c, byte[] d, byte[] e, byte[] f)
		{
		state = HashDerive (c, d, e, f);
		constant = HashDerive (HashDrbg.ZeroByte, state, null, null);
		reseedCounter = 1;
		}

	/// <summary>
	/// Reseeding derives the state from 0x01, the old state, new entropy and the additional input,
	/// then resets the counter through Seed.
	/// </summary>
	private void Reseed (byte[] b)
		{
		byte[] c = GetEntropy ();
		Seed (OneByte, state, c, b);
		}

	private void GenerateBytes (byte[] b, byte[] c)
		{
		// 524288 bits caps one request at 65536 bytes.
		if (b.Length * 8 > 524288) {
			throw new CryptoException2 ("Invalid data length");
		}
		if (reseedCounter > 281474976710656L || predictionResistance) {
			Reseed (c);
		}
		byte[] prefix = new byte[1];
		// Additional input is mixed in first: state += hash(0x02 || state || input).
		if (c != null) {
			prefix[0] = 2;
			hash.Initialize ();
			hash.TransformBlock (prefix, 0, 1, null, 0);
			hash.TransformBlock (state, 0, state.Length, null, 0);
			hash.TransformFinalBlock (c, 0, c.Length);
			CryptoUtilities.GetHashValue (hash);
			AddTo (state, CryptoUtilities.GetHashValue (hash));
		}
		HashGenerate (b);
		// After output, state += hash(0x03 || state) + constant + the low four bytes of the
		// counter, each addition taken modulo 2^seedLength.
		prefix[0] = 3;
		hash.Initialize ();
		hash.TransformBlock (prefix, 0, 1, null, 0);
		hash.TransformFinalBlock (state, 0, state.Length);
		byte[] counterBytes = new byte[] {
			(byte)(reseedCounter >> 24),
			(byte)(reseedCounter >> 16),
			(byte)(reseedCounter >> 8),
			(byte)reseedCounter
		};
		AddTo (state, CryptoUtilities.GetHashValue (hash));
		AddTo (state, constant);
		AddTo (state, counterBytes);
		reseedCounter++;
		}

	private byte[] GetEntropy ()
		{
		byte[] entropy = new byte[entropyLength];
		entropySource.NextBytes (entropy);
		return entropy;
		}

	/// <summary>
	/// Output blocks are hashes of successive values of a copy of the state, each incremented by
	/// one, so the stored state is untouched. With SHA-256 and 40 bytes requested, the first hash
	/// fills 32 bytes and the second fills the last 8.
	/// </summary>
	private void HashGenerate (byte[] b)
		{
		int length = b.Length;
		int hashLength = CryptoUtilities.GetHashSize (this.hash) / 8;
		int blockCount = (length + hashLength - 1) / hashLength;
		byte[] counterValue = new byte[state.Length];
		Array.Copy (state, 0, counterValue, 0, state.Length);
		this.hash.Initialize ();
		int offset = 0;
		for (int i = 0; i <= blockCount; i++) {
			int chunkLength = ((hashLength + offset > length) ? (length - offset) : hashLength);
			Array.Copy (this.hash.ComputeHash (counterValue), 0, b, offset, chunkLength);
			offset += chunkLength;
			AddTo (counterValue, HashDrbg.OneByte);
		}
		}

	/// <summary>
	/// Derives seedLength/8 bytes by hashing a counter byte that starts at 1, a 4-byte big-endian
	/// seedLength and the non-null inputs. For 440 bits and SHA-256 that takes two hashes, giving
	/// 32 + 23 = 55 bytes.
	/// </summary>
	private byte[] HashDerive (byte[] b, byte[] c, byte[] d, byte[] e)
		{
		byte counter = 1;
		int hashLength = CryptoUtilities.GetHashSize (hash) / 8;
		int blockCount = (seedLength / 8 + hashLength - 1) / hashLength;
		int offset = 0;
		byte[] header = new byte[5];
		byte[] derived = new byte[seedLength / 8];
		for (int i = 1; i <= blockCount; i++) {
			header[0] = counter;
			header[1] = (byte)(seedLength >> 24);
			header[2] = (byte)(seedLength >> 16);
			header[3] = (byte)(seedLength >> 8);
			header[4] = (byte)seedLength;
			hash.Initialize ();
			hash.TransformBlock (header, 0, 5, null, 0);
			if (b != null) {
				hash.TransformBlock (b, 0, b.Length, null, 0);
			}
			if (c != null) {
				hash.TransformBlock (c, 0, c.Length, null, 0);
			}
			if (d != null) {
				hash.TransformBlock (d, 0, d.Length, null, 0);
			}
			if (e != null) {
				hash.TransformBlock (e, 0, e.Length, null, 0);
			}
			int chunkLength = ((hashLength + offset > derived.Length) ? (derived.Length - offset) : hashLength);
			hash.TransformFinalBlock (SecurityProvider.EmptyBytes, 0, 0);
			Array.Copy (CryptoUtilities.GetHashValue (hash), 0, derived, offset, chunkLength);
			offset += chunkLength;
			counter++;
		}
		return derived;
		}

	/// <summary>
	/// Adds c into b as big-endian numbers aligned at the right, carrying through all of b and
	/// dropping a carry out of the top; c must not be longer than b. Example: b = 00 FF and c = 01
	/// give 01 00.
	/// </summary>
	private void AddTo (byte[] b, byte[] c)
		{
		int carry = 0;
		int sum;
		for (int i = 1; i <= c.Length; i++) {
			sum = (b[b.Length - i] & 255) + (c[c.Length - i] & 255) + carry;
			carry = ((sum > 255) ? 1 : 0);
			b[b.Length - i] = (byte)sum;
		}
		for (int j = c.Length + 1; j <= b.Length; j++) {
			sum = (b[b.Length - j] & 255) + carry;
			carry = ((sum > 255) ? 1 : 0);
			b[b.Length - j] = (byte)sum;
		}
		}
	}
}
