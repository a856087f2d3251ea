/*
 * Holds one provider entry of a trust status list: name, trade name, electronic address and its
 * TrustService objects. Initialize, which the constructor calls, sets each string to empty and the
 * list to a new one, so getters return empty text, not null, until a setter stores another value.
 */
namespace Ixvazo;

internal sealed class TrustServiceProvider
{
	private string name;

	private string tradeName;

	private string address;

	private ObjectList services;

	public TrustServiceProvider()
	{
		Initialize();
	}

	public void Initialize()
	{
		name = "";
		tradeName = "";
		address = "";
		services = new ObjectList();
	}

	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	public string GetTradeName()
	{
		return tradeName;
	}

	public void SetTradeName(string value)
	{
		tradeName = value;
	}

	public string GetAddress()
	{
		return address;
	}

	public void SetAddress(string value)
	{
		address = value;
	}

	public int GetServiceCount()
	{
		return services.GetCount();
	}

	public TrustService GetService(int index)
	{
		return (TrustService)services.Get(index);
	}

	public void AddService(TrustService service)
	{
		services.Add(service);
	}
}
