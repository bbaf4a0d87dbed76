/// <summary>
/// Starts the main game interface in the "Game" group and sets up no models.
/// </summary>
public class GameInterfaceStarter : IWindowStarter
{
	public string GetGroup()
	{
		return "Game";
	}

	public string GetName()
	{
		return "GameInterface";
	}

	public void SetupModels(ViewController viewController)
	{
	}
}
