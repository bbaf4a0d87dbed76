/*
 * Describes downloadable bonus packs and keeps their tagged UI parts through serialization.
 * PackDescription carries the SKU, level range and contents. PacksDynamicComponentFactory turns
 * each PackItemTag component into a DynamicObjectTag, whose Scan copies the tag out and whose Add
 * and Init rebuild it. PacksList reads each listed entry as a PackDescription.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class PackDescription : WebUIItemDescription {

    /// <summary>
    /// Contains package data
    /// </summary>
    [System.Serializable]
    public class Item {
        public BonusType ItemType = BonusType.None;
        public int Amount = 1;
    }

    public string SKU = string.Empty;
    /// <summary>
    /// The shop and special offer views check this range inclusively when no pack is chosen by
    /// name.
    /// </summary>
    public int LevelFrom = 1;
    public int LevelTo = 100;
    public int UnlimitedLivesTime;
    public List<Item> Items = new List<Item>();

    /// <summary>
    /// Copies the name and the pack fields into a new description. The Items list is shared rather
    /// than copied, and every other field keeps the value a new PackDescription has.
    /// </summary>
    public PackDescription CopyLight() {
        var res = new PackDescription() {
            Name = Name,
            SKU = SKU,
            LevelFrom = LevelFrom,
            LevelTo = LevelTo,
            UnlimitedLivesTime = UnlimitedLivesTime,
            Items = Items
        };
        return res;
    }
}

/// object tag to define dynamic objects
public class DynamicObjectTag : DynamicGUIItemComponent {

    [Newtonsoft.Json.JsonProperty]
    public PackItemTag.ItemTypes Tag = PackItemTag.ItemTypes.Unknown;

    public override Component Add(GameObject parent) {
        return parent.AddComponent<PackItemTag>();
    }

    /// Apply data from description to real component
    ///
    public override Component Init(Component source) {
        // Returns null when the base step does not yield a PackItemTag.
        var res = base.Init(source) as PackItemTag;
        if (res == null) return null;
        res.itemType = Tag;
        return res;
    }

    /// Scan data from real component
    ///
    public override bool Scan(Component source) {
        // The base data is scanned first; a false result means the source had no PackItemTag.
        base.Scan(source);
        var item = source as PackItemTag;
        if (item == null) return false;

        Tag = item.itemType;
        return true;
    }
}

public class PacksDynamicComponentFactory : DynamicComponentFactory {

    /// Auto generate component for the refering description
    ///
    public override DynamicGUIItemComponent Create(Component source) {
        if (source is PackItemTag) {
            return new DynamicObjectTag();
        }
        return base.Create(source);
    }
}

/// tag component for widget like items
///
public class PackItemTag : MonoBehaviourEx {

    public ItemTypes itemType = ItemTypes.Unknown;

    public enum ItemTypes {
        Unknown,
        BuyButton,
        Timer,
        Price
    }
}

public class PacksList : WebUIItemsList {

    protected override WebUIItemDescription Deserialize(string data) {
        return Serialization.DeSerializeFromData<PackDescription>(data);
    }
}
