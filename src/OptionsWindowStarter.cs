/*
 * Starter for "OptionsWindow" in group "Game".
 */
using Standard;

public class OptionsWindowStarter : IWindowStarter
{
	public OptionsWindowStarter()
	{
	}

	public string GetGroup()
	{
		return "Game";
	}

	public string GetName()
	{
		return "OptionsWindow";
	}

	public void SetupModels(ViewController viewController)
	{
        // Without a running MPGame the view keeps OpenExitLevelWindow at its default true;
        // otherwise it mirrors actionWasDone.
        if (MPGame.inst != null)
        {
            (viewController as OptionsWindowView).OpenExitLevelWindow = MPGame.inst.actionWasDone;
        }
	}
}
