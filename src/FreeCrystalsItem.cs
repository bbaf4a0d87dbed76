/*
 * Fills one row of the free crystals window: the "x N" count, localized text and icon. The
 * video-ad item also gets a VideoAdButton. Clicks go back to the window, so Init must run first.
 */
using UnityEngine;

public class FreeCrystalsItem : MonoBehaviourEx
{
	public UISprite icon;

	public UILabel desciption;

	public UILabel count;

	public UISprite button;

	private FreeCrystalsView window;

	private FreeCrystalsModel.ItemModel item;

	public void Init(FreeCrystalsView window, FreeCrystalsModel.ItemModel item)
	{
		this.window = window;
		this.item = item;
		count.text = "x " + item.RewardCount;
		desciption.text = LocalizationManager.GetLocalizedString(item.LocalizedID);
		icon.spriteName = item.SpriteName;
		icon.MakePixelPerfect();
		if (item.URL == FreeCrystalsModel.VideoAdURL)
		{
			button.gameObject.AddComponent<VideoAdButton>();
		}
	}

	public void OnButtonClick()
	{
		window.UseItem(item);
	}
}
