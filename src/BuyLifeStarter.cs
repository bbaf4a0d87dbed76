/*
 * Opens "BuyLifeWindow" in the "Game" group and gives BuyLifeView the Life bonus model from the
 * database.
 */
using UnityEngine;

public class BuyLifeStarter : IWindowStarter {
	public string GetGroup()
	{
		return "Game";
	}
	
	public string GetName()
	{
		return "BuyLifeWindow";
	}
	
	public void SetupModels(ViewController viewController)
	{
		(viewController as BuyLifeView).model = GameController.Instance.BonusesDatabase.GetBonusByType(BonusType.Life);
	}
}
