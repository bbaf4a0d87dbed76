/// <summary>
/// Starts the quit-level window in the "Game" group and gives it the current player's info.
/// </summary>
public class ExitLevelStarter : IWindowStarter
{
	public string GetGroup()
	{
		return "Game";
	}

	public string GetName()
	{
		return "ExitLevelWindow";
	}

	public void SetupModels(ViewController viewController)
	{
		(viewController as ExitLevelView).model = PlayerController.Instance.PlayerInfo;
	}
}
