using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The packs window ("More packs" in the bank and the special offer): every pack of the web packs
/// list as a PacksUIItem, each bought as the special offer's pack is (SpecialOfferView.PackItem_OnBought).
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
            item.OnBought += SpecialOfferView.PackItem_OnBought;
            item.Init(pr.Key, pr.Value);
        }
        grid.Reposition();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        packsURLList.OnDataReady -= PacksURLList_OnDataReady;
    }
}
