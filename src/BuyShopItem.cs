/*
 * One purchase slot in BonusShopView. It shows a price and an amount, plus a discount badge when a
 * discount is given, and sends its pack (or null for a single item) back to the window when
 * clicked.
 */
using UnityEngine;

public class BuyShopItem : MonoBehaviourEx {
	public UILabel itemCost;
	public UILabel itemAmount;
	public ButtonAnimation buyButton;
	public GameObject discountGroup;
	public UILabel discountValue;
	public UILabel discountItemAmount;

	private BonusShopView window;
	private BonusShopModel.Item.ItemPack itemModel;


	public void Init(BonusShopView window, BonusShopModel.Item model, BonusShopModel.Item.ItemPack itemModel = null, float discount = 0f)
    {
		this.window = window;
		this.itemModel = itemModel;
		itemCost.text = itemModel == null ? model.cost.ToString() : itemModel.Price.ToString();
		// No discount: the plain amount label is used. Otherwise the amount moves into the
		// discount group with a rounded percent, so 0.25 shows as 25.
		if (discount == 0f)
		{
			discountGroup.SetActive(false);
			itemAmount.text = GetAmount();
		}
		else
		{
			itemAmount.gameObject.SetActive(false);
			discountItemAmount.text = GetAmount();
			discountValue.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_Bonus_Discount", true), Mathf.RoundToInt((discount)*100));
		}
    }

	private string GetAmount()
	{
		// A single item shows "x 1".
		return string.Format("x {0}", itemModel == null ? "1" : itemModel.Amount.ToString());
	}

	public void OnBuyClick()
	{
		window.OnBuyClick(itemModel);
	}	
}
