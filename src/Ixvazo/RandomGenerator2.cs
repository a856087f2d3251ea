/*
 * Wraps a RandomGenerator behind integer and string settings and relays its events to an optional
 * IBeatSender. The constructor gives the generator this object (or a supplied owner) and applies
 * defaults. Setters and actions forward to single generator calls and rewrap PgpException as
 * CryptoException, while plain getters read the generator without wrapping. The algorithm setting
 * maps names such as ISAAC to the constants below.
 */
using System;


namespace Ixvazo
{

internal class RandomGenerator2 : IValueReader, System.IDisposable
{
	/// <summary>
	/// Provider codes 0 to 4. GetAlgorithm names only these and throws CryptoException for any
	/// other value the generator reports.
	/// </summary>
	public const int AlgorithmIsaac = 0;
	public const int AlgorithmMscryptoApi = 1;
	public const int AlgorithmPlatform = 2;
	public const int AlgorithmSecurePlatform = 3;
	public const int AlgorithmRc4Random = 4;

	/// <summary>
	/// Set to null by Dispose, and never assigned if the RandomGenerator constructor threw. Either
	/// way, later members fail with NullReferenceException.
	/// </summary>
	RandomGenerator generator;
	IBeatSender listener;

	public RandomGenerator2() : this(null) {}

	public RandomGenerator2(IBeatSender listener) : this(listener, null) {}

	/// <summary>
	/// The defaults are provider ISAAC, SetMaxValue(100), SetState(0), SetRandBytesLength(16) and
	/// an empty seed array. A PgpException from any step is swallowed and skips the remaining
	/// defaults.
	/// </summary>
	public RandomGenerator2(IBeatSender listener, object owner)
	{
		this.listener = listener;
		try {
			generator = new RandomGenerator(this, owner == null ? this : owner);
				 generator.SetProvider(AlgorithmIsaac);
				 generator.SetMaxValue(100);
				 generator.SetState(0);
				 generator.SetRandBytesLength(16);
				 generator.SetSeed(new byte[0]);
		} catch (PgpException) {}
	}

	public void Dispose()
	{
		if (generator != null) {
			generator.Dispose();
			generator = null;
		}
	}
	public void SetListener(IBeatSender listener)
	{
		this.listener = listener;
	}

	public int GetAlgorithmValue()
	{
		return generator.GetProvider();
	}
	public string GetAlgorithm()
	{
		try {
			int value = GetAlgorithmValue();
			switch (value) {
				case AlgorithmIsaac: return "ISAAC";
				case AlgorithmMscryptoApi: return "MSCRYPTO_API";
				case AlgorithmPlatform: return "PLATFORM";
				case AlgorithmSecurePlatform: return "SECURE_PLATFORM";
				case AlgorithmRc4Random: return "RC4RANDOM";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}
	public void SetAlgorithmValue(int value)
	{
		try { generator.SetProvider(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}


	/// <summary>
	/// The match is case-insensitive through ToUpper, so "rc4random" selects 4. A null or unknown
	/// key throws PgpException, which is rethrown as CryptoException.
	/// </summary>
	public void SetAlgorithm(string key)
	{
		try {
			if (key == null) { throw new PgpException("The Enum string value can't be null."); }
			switch (key.ToUpper()) {
				case "ISAAC": SetAlgorithmValue(AlgorithmIsaac); break;
				case "MSCRYPTO_API": SetAlgorithmValue(AlgorithmMscryptoApi); break;
				case "PLATFORM": SetAlgorithmValue(AlgorithmPlatform); break;
				case "SECURE_PLATFORM": SetAlgorithmValue(AlgorithmSecurePlatform); break;
				case "RC4RANDOM": SetAlgorithmValue(AlgorithmRc4Random); break;
				default:  throw new PgpException("The Enum string value '" + key + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public int GetSeedCount()
	{
		return generator.IsWindowsPlatform();
	}

	public void SetSeedCount(int value)
	{
		try { generator.SetMaxValue(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public int GetMixCount()
	{
		return generator.GetMinValue();
	}

	public void SetMixCount(int value)
	{
		try { generator.SetState(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public byte[] GetSeedBytes()
	{
		return generator.GetConfiguration();
	}

	public int GetOutputSize()
	{
		return generator.GetSyncLock();
	}

	public void SetOutputSize(int value)
	{
		try { generator.SetRandBytesLength(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public int GetEntropy()
	{
		return generator.IsPlatformSecurityEnabled();
	}

	public byte[] GetSeedValue()
	{
		return generator.GetSeed();
	}

	public void SetSeedValue(byte[] value)
	{
		try { generator.SetSeed(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	/// <summary>
	/// Seeds with the slice of key that StringHelper.SubArray selects from offset and length, not
	/// with the whole array.
	/// </summary>
	public void SetSeedRange(byte[] key, int offset, int length)
	{
		try { generator.SetSeed(StringHelper.SubArray(key, offset, length)); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	/// <summary>
	/// The passphrase is converted to bytes using the encoding name the generator reports at call
	/// time. Under a different encoding, the same text can give a different seed.
	/// </summary>
	public void SetSeedText(string passphrase)
	{
		try { generator.SetSeed(TextEncoder.GetBytes(passphrase, generator.GetEncodingName())); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetHashedSeed(string value)
	{
		try { return generator.ApplyConfig(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	/// <summary>
	/// Reseed, Restart and Finish each make one generator call and convert a PgpException from it
	/// into CryptoException.
	/// </summary>
	public void Reseed()
	{
		try {
			generator.IsReady();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	public void Restart()
	{
		try {
			generator.NextRandomValue();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	public void Finish()
	{
		try {
			generator.IsLegacyPlatformSecurity();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	/// <summary>
	/// Passes code and message to the listener's OnEvent when a listener is set. Because it is
	/// virtual, a subclass can handle events itself.
	/// </summary>
	public virtual void ReadValueText(int code, string message)
	{
		if (listener != null) { listener.OnEvent(code, message); }
	}
}

}
