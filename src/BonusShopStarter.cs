/*
 * Opens "BonusShopWindow" in the "Game" group. SetupModels looks up the bonus model for the stored
 * type and passes it, along with the extra-packs flag, to BonusShopView.
 */
using UnityEngine;

public class BonusShopStarter : IWindowStarter {
	
	private BonusType type = BonusType.None;
	/// <summary>
	/// Picks whether the view sells the discounted extraItemPacks instead of itemPacks.
	/// </summary>
	private bool useExtraPacks;

	public BonusShopStarter(BonusType type, bool useExtraPacks)
	{
		this.type = type;
		this.useExtraPacks = useExtraPacks;
	}
	
	public string GetGroup()
	{
		return "Game";
	}
	
	public string GetName()
	{
		return "BonusShopWindow";
	}
	
	public void SetupModels(ViewController viewController)
	{
		BonusShopView view = viewController as BonusShopView;
		view.model = GameController.Instance.BonusesDatabase.GetBonusByType(type);
		view.useExtraPacks = useExtraPacks;
	}
}
