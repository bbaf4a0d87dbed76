/// <summary>
/// Names a "Game" group window and, once it is set up, gives its view the level model supplied at
/// construction.
/// </summary>
public class LevelCompletedStarter : IWindowStarter
{
	private GameLevelModel model;

	public LevelCompletedStarter(GameLevelModel model)
	{
		this.model = model;
	}

	public string GetGroup()
	{
		return "Game";
	}

	public string GetName()
	{
		return "LevelCompletedWindow";
	}

	/// <summary>
	/// The view must be a LevelCompletedView, or the cast yields null and the assignment throws.
	/// </summary>
	public void SetupModels(ViewController viewController)
	{
		(viewController as LevelCompletedView).Model = model;
	}
}
