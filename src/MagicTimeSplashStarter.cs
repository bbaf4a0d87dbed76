/*
 * Window starter for "MagicTimeSplash" in group "Game"; it passes no model data to the view.
 */
using Standard;

public class MagicTimeSplashStarter : IWindowStarter
{
	public MagicTimeSplashStarter()
	{
	}

	public string GetGroup()
	{
		return "Game";
	}

	public string GetName()
	{
		return "MagicTimeSplash";
	}

	public void SetupModels(ViewController viewController)
	{
	}
}
