/*
 * Confirms leaving a level and shows the player's lives in its message. Quitting exits the game
 * only once the window chain has finished closing. Back and Stay just close the chain.
 */
using System;

public class ExitLevelView : ViewController
{
	public UILabel message;

	[NonSerialized]
	public PlayerInfoModel model;

	public override void Init()
	{
		base.Init();
		message.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_Window_ExitLevel_Message"), model.LivesCount, string.Empty);
	}

	public override void OnBackButton()
	{
		OnStayClick();
	}

	public void OnQuitClick()
	{
		OnWindowClosed += ExitLevelView_OnWindowClosed;
		CloseAllChain();
	}

	private void ExitLevelView_OnWindowClosed(ViewController obj)
	{
		MPGame.inst.ExitGame();
	}

	public void OnStayClick()
	{
		CloseAllChain();
	}
}
