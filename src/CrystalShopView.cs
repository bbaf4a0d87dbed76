/*
 * Drives the crystal shop window. When in-app purchases are available, Init starts loading both
 * the remote pack list and the store product info. Each completion calls ShowPack, which only
 * proceeds once both are done, so the two may finish in any order. Product info fills the grid
 * slots, and the chosen pack is shown through a PacksUIItem that fades in once ready. A completed
 * purchase closes the shop, and the counters panel opened in Show is closed together with the
 * window.
 */
using System.Collections.Generic;
using UnityEngine;

/// View for crystal shop window
public class CrystalShopView : ViewController {

    /// back panel
    public UIWidget board;

    /// grid with shop items
    public UIGrid itemsTable;

    /// Item showing information about free crystals mode
    public CrystalShopFreeItem freeItem;

    public CrystalShopItem[] items;
    [System.NonSerialized]
    public CrystalShopModel shop;

    ViewControllerReference<CountersPanelView> countersWindow;

    #region Packs

    /// pack item
    public PacksUIItem packItem;

    public UISprite loading;
    public UISprite packLoading;

    protected bool packsLoaded = false;
    protected PacksList packsURLList = new PacksList();
    #endregion

    public override void Init() {
        base.Init();

        // Without in-app support nothing is loaded and the grid stays as in the prefab; the
        // transaction listener below is still registered.
        if (ProductsManager.IsInAppsAvailable()) {
            //Hide grid with items while the data is requested
            itemsTable.gameObject.SetActive(false);
            if (loading != null) {
                loading.gameObject.SetActive(true);
            }
            if (packLoading != null) {
                packLoading.gameObject.SetActive(true);
            }
            packsURLList.OnDataReady += PacksURLList_OnDataReady;
            packsURLList.Load("https://bonuspacks.example/BonusPacks/List.txt", true);

            if (freeItem != null) {
                freeItem.Init(this);
            }

            // If products are already loaded the handler runs at once. Calling it directly is
            // harmless, since removing a handler that was never subscribed does nothing.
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
    /// The result flag is not checked. Each slot picks its shop entry through its own index field,
    /// and slots whose index falls past shop.items are left uninitialized: with 6 slots indexed 0
    /// to 5 and 4 shop items, slots 4 and 5 keep their prefab content.
    /// </summary>
    void OnProductsLoaded(bool res) {
        ProductsManager.OnProductsLoaded -= OnProductsLoaded;

        itemsTable.gameObject.SetActive(true);
        if (loading != null) {
            loading.gameObject.SetActive(false);
        }

        for (int i = 0; i < items.Length; i++) {
            if (items[i].index < shop.items.Count) {
                var prodItem = InstancesManager.ProductsManager.GetProduct(shop.items[items[i].index].sku);
                items[i].Init(prodItem);
            }
        }
        itemsTable.Reposition();

        ShowPack();
    }

    public override void Show() {
        base.Show();
        countersWindow = InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(this, new CountersPanelStarter(true, false));
        countersWindow.View.Show();
    }

    /// <summary>
    /// The counters panel is closed when OnWindowClosed fires, and that handler removes itself.
    /// </summary>
    protected override void CloseSingle() {
        OnWindowClosed += HideResourcePanel;

        base.CloseSingle();
    }

    private void HideResourcePanel(ViewController obj) {
        OnWindowClosed -= HideResourcePanel;
        if (countersWindow != null)
            countersWindow.View.Close();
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
        // Both loads must be finished, so whichever finishes second triggers the actual display.
        if (packsLoaded && InstancesManager.ProductsManager.ProductsLoaded) {
            KeyValuePair<string, WebUIItemDescription> item = new KeyValuePair<string, WebUIItemDescription>(string.Empty, null);
            PackDescription pack = null;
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
                    // The level range is inclusive at both ends, so max level 15 matches a pack
                    // with LevelFrom 10 and LevelTo 15. The pack's SKU must also resolve to a
                    // store product.
                    if (PlayerController.Instance.PlayerInfo.MaxLevelNumber >= pack.LevelFrom
                        && PlayerController.Instance.PlayerInfo.MaxLevelNumber <= pack.LevelTo
                        && InstancesManager.ProductsManager.GetProduct(pack.SKU) != null) {
                        item = pr;
                        break;
                    }
                }
            }

            if (item.Value != null) {
                pack = item.Value as PackDescription;
                // The pack's container stays hidden until Item_OnReady shows it and fades it in.
                packItem.transform.parent.gameObject.SetActive(false);
                packItem.OnReady += Item_OnReady;
                packItem.Init(item.Key, pack);
            }
        }
    }

    void Item_OnReady(WebUIItem obj) {
        obj.OnReady -= Item_OnReady;
        packItem.transform.parent.gameObject.SetActive(true);
        // The item starts fully transparent and its alpha is tweened to 1 over half a second. The
        // buy event is hooked only now, once the item is ready.
        packItem.UIWidget.alpha = 0;
        if (packLoading != null) {
            packLoading.gameObject.SetActive(false);
        }

        packItem.OnBought += PackItem_OnBought;
        Tweeners.TweenUIWidgetAlpha(packItem.UIWidget, 1, 0.5f);
    }

    void PackItem_OnBought(PacksUIItem obj) {
        PackDescription pack = obj.description;
        if (NoInternetWindowStarter.CheckInternet()) {
            ProductsManager.ProductIdentity pi = InstancesManager.ProductsManager.GetProduct(pack.SKU);
            if (pi != null) {
                // A light copy holding the name, SKU, levels, lives time and the shared item list
                // is attached while the transaction is recorded as initiated. The full pack
                // description is then put back before Buy.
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

    void OnTransactionComplete(string status, string pid, ProductsManager.ProductIdentity product) {
        // Other statuses are ignored and the listener stays registered; only a completed one
        // closes the shop. When a map controller is present the whole window chain is closed,
        // otherwise just this window.
        if (status != ProductsManager.StatusCompleted) return;
        ProductsManager.OnTransactionComplete -= OnTransactionComplete;
        if (MapController.Instance != null) {
            CloseAllChain();
        } else {
            Close();
        }
    }

    #endregion

    public static bool IsActive() {
        return InstancesManager.WindowsManager.HaveWindows(WindowsManager.GetFullWindowTypeName(new CrystalShopStarter()));
    }

    /// <summary>
    /// Handlers are removed here because the loads may never have finished. ProductsManager events
    /// are static, so a leftover handler would outlive the window. Resources are unloaded 0.1
    /// seconds later through LeanTween.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();

        packsURLList.OnDataReady -= PacksURLList_OnDataReady;
        ProductsManager.OnProductsLoaded -= OnProductsLoaded;

        ProductsManager.OnTransactionComplete -= OnTransactionComplete;

        LeanTween.delayedCall(0.1f,
            () => {
                InstancesManager.UnloadResources();
            });
    }
}
