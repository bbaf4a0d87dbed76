/*
 * Shows a free crystals entry in the crystal shop. Init sums the reward counts of the enabled free
 * items and hides the entry when there are none. A click either uses the only item at once or
 * opens the free crystals window. In both cases the shop is closed, the second time only after
 * that window is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrystalShopFreeItem : MonoBehaviourEx {
    public UILabel countLabel;
    public UILabel label;
    public GameObject icon;

    private List<FreeCrystalsModel.ItemModel> freeItems;
    private CrystalShopView window;

    private FreeCrystalsAdsProvider freeCrystalsAdsProvider;
    private int orgLabelLeftAnchor;

    #region Public

    /// Called by window when crystalshop window shown
    ///
    /// <param name="window">crystalshop window</param>
    public void Init(CrystalShopView window) {
        this.window = window;

        freeCrystalsAdsProvider = new FreeCrystalsAdsProvider(null);
        orgLabelLeftAnchor = label.leftAnchor.absolute;
        freeItems = freeCrystalsAdsProvider.Model.GetEnabledItems();

        int sum = 0;
        freeItems.ForEach(e => { sum += e.RewardCount; });
        countLabel.text = sum.ToString();

        //Show icon for a single item only, otherwise hide it and move text over its place
        bool singleItem = freeItems.Count == 1;
        icon.SetActive(singleItem);
        // With several items the icon is hidden and the label's left edge is mirrored from its
        // right offset, so the text spans the icon's space; for example, a right anchor of -10
        // gives a left anchor of 10.
        label.leftAnchor.absolute = singleItem ? orgLabelLeftAnchor : -label.rightAnchor.absolute;
        label.ResetAndUpdateAnchors();

        gameObject.SetActive(freeItems.Count > 0);
    }

    /// ui callback
    public void OnGetFreeClicked() {
        if (freeItems.Count == 1) {
            freeCrystalsAdsProvider.UseItem(freeItems[0]);
            window.Close();
        } else {
            var gotFreeWindow = InstancesManager.WindowsManager.CreateWindow(new FreeCrystalsStarter());
            gotFreeWindow.View.OnWindowDestroyed += Wnd_OnWindowDestroyed;
            gotFreeWindow.View.Show();
        }
    }

    private void Wnd_OnWindowDestroyed(ViewController wnd) {
        wnd.OnWindowDestroyed -= Wnd_OnWindowDestroyed;
        window.Close();
    }

    #endregion

    protected override void OnDestroy() {
        base.OnDestroy();
        if (freeCrystalsAdsProvider != null) {
            freeCrystalsAdsProvider.Dispose();
        }
    }
}
