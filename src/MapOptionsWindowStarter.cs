using Standard;

/// <summary>
/// Options window in the "Map" group, used outside a level.
/// </summary>
public class MapOptionsWindowStarter : IWindowStarter
{
	public MapOptionsWindowStarter()
	{
	}

	public string GetGroup()
	{
		return "Map";
	}

	public string GetName()
	{
		return "OptionsWindow";
	}

	public void SetupModels(ViewController viewController)
	{
	}
}
