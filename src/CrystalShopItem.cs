/*
 * Fills one crystal pack button from a store product and buys that product on click when the
 * internet check passes.
 */
using UnityEngine;

public class CrystalShopItem : MonoBehaviourEx {
    public int index = 0;
    public UISprite sprite;
    public UILabel countLabel;
    public UILabel costLabel;
    public GameObject bestOffer;
    public GUILocalization bestOfferTag;
    public GameObject infiniteLivesGroup;
    public UILabel infiniteLivesDuration;

    MagicPetalsProductIdentity model;

    public void Init(ProductsManager.ProductIdentity item) {
        model = item as MagicPetalsProductIdentity;
        // The product must be a MagicPetalsProductIdentity; any other type leaves model null.
        countLabel.text = model.Amount.ToString();

        if (model.info != null)
            costLabel.text = model.info.GetFormatPrice();
        else
            costLabel.text = "$ N/A";

        // The best offer tag and the infinite lives group are only touched when Data is a
        // CrystalShopModel.Item; otherwise they keep their prefab state.
        if (model.Data is CrystalShopModel.Item) {
            var itm = model.Data as CrystalShopModel.Item;
            if (!string.IsNullOrEmpty(itm.tagLocID)) {
                bestOffer.SetActive(true);
                bestOfferTag.ID = itm.tagLocID;
            } else {
                bestOffer.SetActive(false);
            }

            if (itm.infinityLivesDuration > 0) {
                infiniteLivesGroup.SetActive(true);
                // The duration is in seconds and is divided with integer division, so 5400 shows
                // as 1 hour.
                infiniteLivesDuration.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_Bank_Hours"), itm.infinityLivesDuration / (60 * 60));
            } else {
                infiniteLivesGroup.SetActive(false);
            }
        }
    }

    public void OnBuyButton() {
        if (NoInternetWindowStarter.CheckInternet()) {
            InstancesManager.ProductsManager.Buy(model);
        }
    }
}
