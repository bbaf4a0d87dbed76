/*
 * Drives the special offer window, which shows a single pack. As in the crystal shop, Init loads
 * the remote pack list and the store product info, and ShowPack waits for both. When the player's
 * CurrentSpecialOffer carries the #change# marker, a new pack is drawn at random and stored as the
 * current offer. Otherwise the stored offer, or a level-matching pack, is shown.
 */
using System.Collections.Generic;
using UnityEngine;

/// View for special offer window
public class SpecialOfferView : ViewController {

    /// back panel
    public UIWidget board;

    [System.NonSerialized]
    public CrystalShopModel shop;

    /// <summary>
    /// Set by SpecialOfferStarter and cleared once ShowPack has acted on it.
    /// </summary>
    [System.NonSerialized]
    public bool showWhenReadyOnIdle;

    #region Packs

    /// pack item
    public PacksUIItem packItem;

    public UISprite packLoading;
    public UISprite packPad;

    protected bool packsLoaded = false;
    protected PacksList packsURLList = new PacksList();
    #endregion

    public override void Init() {
        base.Init();

        if (ProductsManager.IsInAppsAvailable()) {
            if (packLoading != null) {
                packLoading.gameObject.SetActive(true);
            }
            packsURLList.OnDataReady += PacksURLList_OnDataReady;
            packsURLList.Load("https://bonuspacks.example/BonusPacks/List.txt", true);
            InstancesManager.ProductsManager.LoadProductsInfo();
            if (InstancesManager.ProductsManager.ProductsLoaded) {
                OnProductsLoaded(true);
            } else {
                ProductsManager.OnProductsLoaded += OnProductsLoaded;
            }
        }
        ProductsManager.OnTransactionComplete += OnTransactionComplete;
    }

    /// <summary>
    /// Unlike the crystal shop there is no grid to fill; product info only unblocks ShowPack.
    /// </summary>
    void OnProductsLoaded(bool res) {
        ProductsManager.OnProductsLoaded -= OnProductsLoaded;

        ShowPack();
    }

    #region Callbacks

    public void OnPacksClicked() {
        if (NoInternetWindowStarter.CheckInternet()) {
            InstancesManager.WindowsManager.CreateWindow(this, new PacksStarter()).View.Show();
        }
    }

    void PacksURLList_OnDataReady() {
        packsURLList.OnDataReady -= PacksURLList_OnDataReady;
        packsLoaded = true;
        ShowPack();
    }

    void ShowPack() {
        if (packsLoaded && InstancesManager.ProductsManager.ProductsLoaded) {
            KeyValuePair<string, WebUIItemDescription> item = new KeyValuePair<string, WebUIItemDescription>(string.Empty, null);
            PackDescription pack = null;

            // The marker asks for a new pack, and the text left after removing it is the previous
            // pack's name.
            if (PlayerController.Instance.PlayerInfo.CurrentSpecialOffer.Contains("#change#")) {
                var tries = 0;
                string oldPack = PlayerController.Instance.PlayerInfo.CurrentSpecialOffer.Replace("#change#", string.Empty);
                // Makes up to 5 random draws, repeating only while a draw gives the previous pack.
                // With packs A, B and C and old pack A, drawing A and then B stops at B; if all
                // five draws give A, A is kept.
                do {
                    int nextVal = Randomizer.GetRandValue(0, packsURLList.Urls.Count);
                    int i = 0;
                    foreach (KeyValuePair<string, WebUIItemDescription> pr in packsURLList.Urls) {
                        if (i == nextVal) {
                            item = pr;
                            pack = item.Value as PackDescription;
                            break;
                        }

                        ++i;
                    }
                    tries++;
                } while (item.Value != null && pack.Name == oldPack && tries < 5);

                // An empty pack list gives no pack to offer.
                if (pack == null) {
                    return;
                }

                // Storing the plain name drops the marker, so the next ShowPack uses the name
                // lookup below instead of drawing again.
                PlayerController.Instance.PlayerInfo.CurrentSpecialOffer = pack.Name;

                // A hidden window waiting to be shown polls each update through OnUpdate. The flag
                // is cleared so the poll is scheduled only once.
                if (State != WindowState.Visible && showWhenReadyOnIdle) {
                    InstancesManager.OnUpdate += OnUpdate;
                    showWhenReadyOnIdle = false;
                }
            } else {
                // Without the marker, a hidden window waiting for idle is destroyed and no pack is
                // loaded.
                if (State != WindowState.Visible && showWhenReadyOnIdle) {
                    showWhenReadyOnIdle = false;
                    DestroyWindow();
                    return;
                }

                //try to find pack by current ID
                foreach (KeyValuePair<string, WebUIItemDescription> pr in packsURLList.Urls) {
                    pack = pr.Value as PackDescription;
                    if (pack.Name == PlayerController.Instance.PlayerInfo.CurrentSpecialOffer) {
                        item = pr;
                        break;
                    }
                }

                //if nothing found - find first pack by level
                if (item.Value == null) {
                    foreach (KeyValuePair<string, WebUIItemDescription> pr in packsURLList.Urls) {
                        pack = pr.Value as PackDescription;
                        // The level range is inclusive, and the SKU must resolve to a store
                        // product.
                        if (PlayerController.Instance.PlayerInfo.MaxLevelNumber >= pack.LevelFrom
                            && PlayerController.Instance.PlayerInfo.MaxLevelNumber <= pack.LevelTo
                            && InstancesManager.ProductsManager.GetProduct(pack.SKU) != null) {
                            item = pr;
                            break;
                        }
                    }
                }
            }

            if (item.Value != null) {
                pack = item.Value as PackDescription;
                packItem.transform.parent.gameObject.SetActive(false);
                packItem.OnReady += Item_OnReady;
                packItem.Init(item.Key, pack);
            }
        }
    }

    /// <summary>
    /// Keeps waiting while more than 3 views are visible, unless MapController.fbLoginView is set.
    /// With 4 visible views and no login view it returns; at 3 it unsubscribes and shows the
    /// window.
    /// </summary>
    private void OnUpdate() {
        if (InstancesManager.WindowsManager.VisibleViews.Count > 3 && MapController.fbLoginView == null)
            return;
        InstancesManager.OnUpdate -= OnUpdate;
        Show();
    }

    void Item_OnReady(WebUIItem obj) {
        obj.OnReady -= Item_OnReady;
        packItem.transform.parent.gameObject.SetActive(true);
        // The ready pack fades in from transparent, and the pad and spinner are hidden; the buy
        // event is hooked only now.
        packItem.UIWidget.alpha = 0;
        if (packLoading != null) {
            packLoading.gameObject.SetActive(false);
        }

        packItem.OnBought += PackItem_OnBought;
        Tweeners.TweenUIWidgetAlpha(packItem.UIWidget, 1, 0.5f);
        packPad.enabled = false;
    }

    /// <summary>
    /// A light copy of the pack is attached while the initiated transaction is recorded, then the
    /// full description is restored before Buy. Nothing happens without internet or without a store
    /// product for the SKU.
    /// </summary>
    internal static void PackItem_OnBought(PacksUIItem obj) {
        PackDescription pack = obj.description;
        if (NoInternetWindowStarter.CheckInternet()) {
            ProductsManager.ProductIdentity pi = InstancesManager.ProductsManager.GetProduct(pack.SKU);
            if (pi != null) {
                pi.Data = pack.CopyLight();
                InstancesManager.ProductsManager.TransactionsHistory.AddTransaction(new TransactionsHistoryData.Transaction(
                    "-287346",
                    ProductsManager.StatusInitiated,
                    pi));
                pi.Data = pack;

                InstancesManager.ProductsManager.Buy(pi);
            }
        }
    }

    /// <summary>
    /// Non-completed statuses are ignored; on completion only this window closes.
    /// </summary>
    void OnTransactionComplete(string status, string pid, ProductsManager.ProductIdentity product) {
        if (status != ProductsManager.StatusCompleted) return;
        ProductsManager.OnTransactionComplete -= OnTransactionComplete;

        Close();
    }

    #endregion

    public static bool IsActive() {
        return InstancesManager.WindowsManager.HaveWindows(WindowsManager.GetFullWindowTypeName(new CrystalShopStarter()));
    }

    /// <summary>
    /// Removes every handler that Init or ShowPack may have left, including the per-update poll,
    /// then unloads resources 0.1 seconds later.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();

        packsURLList.OnDataReady -= PacksURLList_OnDataReady;
        ProductsManager.OnProductsLoaded -= OnProductsLoaded;

        ProductsManager.OnTransactionComplete -= OnTransactionComplete;

        InstancesManager.OnUpdate -= OnUpdate;
        LeanTween.delayedCall(0.1f,
            () => {
                InstancesManager.UnloadResources();
            });
    }
}
