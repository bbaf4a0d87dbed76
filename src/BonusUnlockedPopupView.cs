/*
 * Fills a bonus popup from its BonusShopModel.Item, which must be set before Init: name and
 * description come from localization IDs built from model.Name, and the icon from model.type.
 */
using UnityEngine.Events;
using UnityEngine;

public class BonusUnlockedPopupView : ViewController	
{	
    public UISprite itemSprite;
	public UILabel itemName;
	public UILabel itemDescription;

    [System.NonSerialized]
    public BonusShopModel.Item model;

    public override void Init()
    {
        base.Init();

		itemDescription.text = InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Bonus_Description_" + model.Name);
        
        // The sprite name is "Buy" plus the enum name; MakePixelPerfect then resizes the widget to
        // the sprite's native size.
        itemSprite.spriteName = "Buy" + model.type.ToString();
        itemSprite.MakePixelPerfect();
        
		itemName.text = InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Bonus_" + model.Name);
	}

}
