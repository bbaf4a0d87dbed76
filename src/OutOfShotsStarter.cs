/*
 * Names the OutOfShotsWindow in the Game group and gives its view the current player and the bonus
 * shop model stored under "Shop.BonusShop".
 */
using UnityEngine;



public class OutOfShotsStarter : IWindowStarter
{
	
	public string GetGroup()
	{
		return "Game";
	}
	
	public string GetName()
	{
		return "OutOfShotsWindow";
	}
	
	public void SetupModels(ViewController viewController)
	{
		(viewController as OutOfShotsViewController).player		= PlayerController.Instance.PlayerInfo;
		(viewController as OutOfShotsViewController).bonusShop	= CurrentGameState.Instance.GetModel<BonusShopModel>("Shop.BonusShop");
	}
}
