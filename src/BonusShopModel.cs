/*
 * Bonus shop catalogue: a list of items, each holding a bonus type, cost, unlock levels and price
 * packs. Display names and localization IDs are not serialized; they are derived from the type
 * through BonusHelper. GetBonusByType finds an item by bonus type.
 */
using System.Collections.Generic;
using ES2;
using Newtonsoft.Json;
using UnityEngine;

public class BonusShopModel: DataNode
{
    [JsonProperty]
    public List<Item> items = new List<Item>();

    [JsonObject]
    public class Item
    {
        public BonusType type = BonusType.None;
        public int cost;
        public int availableFromLevel;
        public int availableOnStartFromLevel;

        public class ItemPack
        {
            public int Amount = 1;
            public int Price = 1;

            /// <summary>
            /// Packs are equal when Amount and Price both match, and the hash XORs the two, so
            /// equal packs always hash the same.
            /// </summary>
            public override bool Equals(object obj)
            {
                var p = obj as ItemPack;
                if (p == null)
                    return false;

                return Amount == p.Amount && Price == p.Price;
            }

            public override int GetHashCode()
            {
                return Amount.GetHashCode() ^ Price.GetHashCode();
            }
        }

        /// <summary>
        /// Plain pack list and extra pack list; equality by value lets callers compare or look up
        /// packs.
        /// </summary>
        public List<ItemPack> itemPacks = new List<ItemPack>();
        public List<ItemPack> extraItemPacks = new List<ItemPack>();

        [JsonIgnore]
        public string Name
        {
            get
            {
                return type.ToString();
            }
        }

        [JsonIgnore]
        public string LocalizedName
        {
            get
            {
                return BonusHelper.GetLocalizedName(type);
            }
        }

        [JsonIgnore]
        public string LocalizedDescription
        {
            get
            {
                return BonusHelper.GetLocalizedDescription(type);
            }
        }

        [JsonIgnore]
        public string NameID
        {
            get
            {
                return BonusHelper.GetLocalizedNameID(type);
            }
        }

        [JsonIgnore]
        public string DescriptionID
        {
            get
            {
                return BonusHelper.GetLocalizedDescriptionID(type);
            }
        }

        /// <summary>
        /// Returns the lower of the two unlock levels when neither is -1; otherwise returns
        /// availableFromLevel as it stands. For example, 5 and 3 give 3, 5 and -1 give 5, and -1
        /// and 3 give -1.
        /// </summary>
        public int AvailableFrom
        {
            get
            {
                if (availableFromLevel != -1 && availableOnStartFromLevel != -1)
                {
                    return Mathf.Min(availableFromLevel, availableOnStartFromLevel);
                }
                return availableFromLevel;
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first item of that type, or null when none matches.
    /// </summary>
    public Item GetBonusByType(BonusType bType)
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (items[i].type == bType)
            {
                return items[i];
            }
        }
        return null;
    }
}
