/*
 * Holds a set of client connection settings as text buffers plus one integer authentication
 * mechanism. Each setting is read and written through a paired get and set method that passes the
 * text straight to its buffer. Reset returns every buffer to empty and authMechanism to 0, so an
 * instance can be reused. SetAuthMechanism is the only setter that checks its input.
 */
using System;

namespace Ixvazo
{
internal sealed class ClientSettings2 : ICloneable
{
	private TextBuffer username = new TextBuffer();
	private TextBuffer password = new TextBuffer();
	private TextBuffer source = new TextBuffer();
	private TextBuffer realm = new TextBuffer();
	/// <summary>
	/// Kept within 0 to 5 by SetAuthMechanism; both the field default and Reset leave it at 0.
	/// </summary>
	private int authMechanism;
	private TextBuffer serviceName = new TextBuffer();
	private TextBuffer domain = new TextBuffer();
	private TextBuffer token = new TextBuffer();
	private TextBuffer database = new TextBuffer();
	private TextBuffer locale = new TextBuffer();

	public void Reset()
	{
		username.Clear();
		password.Clear();
		source.Clear();
		realm.Clear();
		authMechanism = 0;
		serviceName.Clear();
		domain.Clear();
		token.Clear();
		database.Clear();
		locale.Clear();
	}

	public string GetUsername()
	{
		return username.GetText();
	}

	public void SetUsername(string value)
	{
		username.SetText(value);
	}

	public string GetPassword()
	{
		return password.GetText();
	}

	public void SetPassword(string value)
	{
		password.SetText(value);
	}

	public string GetSource()
	{
		return source.GetText();
	}

	public void SetSource(string value)
	{
		source.SetText(value);
	}

	public string GetRealm()
	{
		return realm.GetText();
	}

	public void SetRealm(string value)
	{
		realm.SetText(value);
	}

	public int GetAuthMechanism()
	{
		return authMechanism;
	}

	public void SetAuthMechanism(int value)
	{
		// Out-of-range values throw before the assignment, so a failed call keeps the previous
		// value; for example, 6 throws with code 202 and the old mechanism stays in place.
		if (value < 0 || value > 5)
		{
			throw new PgpException(202, "Invalid AuthMechanism, must be 0, 1, 2, 3, 4, or 5.");
		}
		authMechanism = value;
	}

	public string GetServiceName()
	{
		return serviceName.GetText();
	}

	public void SetServiceName(string value)
	{
		serviceName.SetText(value);
	}

	public string GetDomain()
	{
		return domain.GetText();
	}

	public void SetDomain(string value)
	{
		domain.SetText(value);
	}

	public string GetToken()
	{
		return token.GetText();
	}

	public void SetToken(string value)
	{
		token.SetText(value);
	}

	public string GetDatabase()
	{
		return database.GetText();
	}

	public void SetDatabase(string value)
	{
		database.SetText(value);
	}

	public string GetLocale()
	{
		return locale.GetText();
	}

	public void SetLocale(string value)
	{
		locale.SetText(value);
	}

	public object Clone()
	{
		// MemberwiseClone copies field references, so the copy holds the same TextBuffer instances
		// as this object and a Set call on either changes the text both see; only authMechanism is
		// copied by value.
		return MemberwiseClone();
	}
}
}
