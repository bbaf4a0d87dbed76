/// <summary>
/// Starts the free crystals window in its own group and sets up no models.
/// </summary>
public class FreeCrystalsStarter : IWindowStarter
{
	public string GetGroup()
	{
		return "FreeCrystals";
	}

	public string GetName()
	{
		return "FreeCrystalsWindow";
	}

	public void SetupModels(ViewController viewController)
	{
	}
}
