/*
 * Shows one pack built from a downloaded description. Once the base builds the UI, InitUIElements
 * looks up the generated objects by their PackItemTag. The buy button gets a click handler that
 * raises OnBought, and the price label gets the store's formatted price for the pack's SKU.
 */
using UnityEngine;

/// UI item showing a pack
public class PacksUIItem : WebUIItem {

    public PackDescription description = new PackDescription();

    protected GameObject buyButtonObj;

    public event System.Action<PacksUIItem> OnBought;
    public override WebUIItemDescription Description {
        get {
            return description;
        }
        set {
            // Any value that is not a PackDescription is stored as null.
            description = value as PackDescription;
        }
    }

    #region Fill

    protected override DynamicComponentFactory GetComponentFactory() {
        return new PacksDynamicComponentFactory();
    }

    #endregion

    #region Data

    protected override WebUIItemDescription Deserialize(byte[] data) {
        return Serialization.DeSerializeBSONFromData<PackDescription>(data);
    }

    protected override WebUIItemDescription Deserialize(string data) {
        return Serialization.DeSerializeFromData<PackDescription>(data);
    }

    #endregion

    protected override void InitUIElements() {
        if (!Application.isPlaying) return;

        var tags = FindItemWithTag(PackItemTag.ItemTypes.BuyButton);
        if (tags != null) {
            buyButtonObj = tags.GeneratedObj;
            // The generated button must carry a UIEventTrigger.
            buyButtonObj.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(OnBuyClicked));
        }

        // Update cost label with pack data from productsManager
        var pack = description;
        if (!string.IsNullOrEmpty(pack.SKU)) {
            var product = InstancesManager.ProductsManager.GetProduct(pack.SKU);
            if (product != null && product.info != null) {
                var item = FindItemWithTag(PackItemTag.ItemTypes.Price);
                if (item != null) {
                    item.GeneratedObj.UILabel().text = product.info.GetFormatPrice();
                }
            }
        }
    }

    DynamicGUIItemDescription FindItemWithTag(PackItemTag.ItemTypes tag) {
        DynamicGUIItemDescription res = null;
        FindItemWithTag(tag, description.GUIDescription, ref res);
        return res;
    }

    /// <summary>
    /// Depth-first search. A node whose own components carry the tag ends that branch without
    /// visiting its children. Matches in later siblings overwrite earlier ones, so when children A
    /// and B are both tagged, B is returned.
    /// </summary>
    void FindItemWithTag(PackItemTag.ItemTypes tag, DynamicGUIItemDescription root, ref DynamicGUIItemDescription res) {
        for (int i = 0; i < root.components.Count; i++) {
            if (root.components[i] is DynamicObjectTag && (root.components[i] as DynamicObjectTag).Tag == tag) {
                res = root;
                return;
            }
        }

        for (int i = 0; i < root.childs.Count; i++) {
            FindItemWithTag(tag, root.childs[i], ref res);
        }
    }

    #region Buy button click

    protected void OnBuyClicked() {
        if (OnBought != null)
            OnBought(this);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Clears every OnBought subscriber so they are released along with the item.
        OnBought = null;
    }
    #endregion
}
