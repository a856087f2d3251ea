using System;

namespace Ixvazo
{
/// <summary>
/// Holds login settings as text buffers plus one numeric mechanism code.
/// </summary>
internal sealed class ClientSettings2 : ICloneable
{
	private TextBuffer username = new TextBuffer();
	private TextBuffer password = new TextBuffer();
	private TextBuffer source = new TextBuffer();
	private TextBuffer realm = new TextBuffer();
	private int authMechanism;
	private TextBuffer serviceName = new TextBuffer();
	private TextBuffer domain = new TextBuffer();
	private TextBuffer token = new TextBuffer();
	private TextBuffer database = new TextBuffer();
	private TextBuffer locale = new TextBuffer();

	/// <summary>
	/// Clears every text field and sets the mechanism back to 0, the same starting state a new
	/// instance has.
	/// </summary>
	public void Reset()
	{
		username.ClearContent();
		password.ClearContent();
		source.ClearContent();
		realm.ClearContent();
		authMechanism = 0;
		serviceName.ClearContent();
		domain.ClearContent();
		token.ClearContent();
		database.ClearContent();
		locale.ClearContent();
	}

	public string GetUsername()
	{
		return username.ToText();
	}

	public void SetUsername(string value)
	{
		username.SetContent(value);
	}

	public string GetPassword()
	{
		return password.ToText();
	}

	public void SetPassword(string value)
	{
		password.SetContent(value);
	}

	public string GetSource()
	{
		return source.ToText();
	}

	public void SetSource(string value)
	{
		source.SetContent(value);
	}

	public string GetRealm()
	{
		return realm.ToText();
	}

	public void SetRealm(string value)
	{
		realm.SetContent(value);
	}

	public int GetAuthMechanism()
	{
		return authMechanism;
	}

	public void SetAuthMechanism(int value)
	{
		// Only values 0 through 5 are accepted; anything else throws error 202 and leaves the
		// current mechanism unchanged.
		if (value < 0 || value > 5)
		{
			throw new PgpException(202, "Invalid AuthMechanism, must be 0, 1, 2, 3, 4, or 5.");
		}
		authMechanism = value;
	}

	public string GetServiceName()
	{
		return serviceName.ToText();
	}

	public void SetServiceName(string value)
	{
		serviceName.SetContent(value);
	}

	public string GetDomain()
	{
		return domain.ToText();
	}

	public void SetDomain(string value)
	{
		domain.SetContent(value);
	}

	public string GetToken()
	{
		return token.ToText();
	}

	public void SetToken(string value)
	{
		token.SetContent(value);
	}

	public string GetDatabase()
	{
		return database.ToText();
	}

	public void SetDatabase(string value)
	{
		database.SetContent(value);
	}

	public string GetLocale()
	{
		return locale.ToText();
	}

	public void SetLocale(string value)
	{
		locale.SetContent(value);
	}

	/// <summary>
	/// MemberwiseClone copies the field references, so a clone shares the same TextBuffer instances
	/// with the original, and a setter on one is seen by the other.
	/// </summary>
	public object Clone()
	{
		return MemberwiseClone();
	}
}
}
