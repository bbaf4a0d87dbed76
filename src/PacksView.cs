using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The packs window ("More packs" in the bank and the special offer): every pack of the web packs
/// list as a PacksUIItem, each bought as the special offer's pack is.
/// </summary>
public class PacksView : ViewController
{
    public UIGrid grid;

    /// <summary>
    /// The row cloned for each pack (inactive).
    /// </summary>
    public PacksUIItem itemTemplate;

    protected PacksList packsURLList = new PacksList();

    public override void Init()
    {
        base.Init();
        packsURLList.OnDataReady += PacksURLList_OnDataReady;
        packsURLList.Load("https://bonuspacks.example/BonusPacks/List.txt", true);
    }

    void PacksURLList_OnDataReady()
    {
        packsURLList.OnDataReady -= PacksURLList_OnDataReady;
        foreach (KeyValuePair<string, WebUIItemDescription> pr in packsURLList.Urls)
        {
            PacksUIItem item = Instantiate(itemTemplate);
            item.transform.Reset(grid.transform);
            item.gameObject.SetActive(true);
            item.OnBought += PackItem_OnBought;
            item.Init(pr.Key, pr.Value);
        }
        grid.Reposition();
    }

    /// <summary>
    /// As the special offer's: with a connection, an "initiated" record of the pack, then the store's Buy.
    /// </summary>
    void PackItem_OnBought(PacksUIItem obj)
    {
        PackDescription pack = obj.description;
        if (NoInternetWindowStarter.CheckInternet())
        {
            ProductsManager.ProductIdentity pi = InstancesManager.ProductsManager.GetProduct(pack.SKU);
            if (pi != null)
            {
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

    protected override void OnDestroy()
    {
        base.OnDestroy();
        packsURLList.OnDataReady -= PacksURLList_OnDataReady;
    }
}
