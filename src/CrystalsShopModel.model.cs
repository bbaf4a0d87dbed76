/*
 * Crystal shop catalogue of purchasable items. Each item holds a SKU, crystal amount,
 * infinite-lives duration, a localization tag and separate IDs per platform. The platform IDs are
 * protected but still serialized through JsonProperty, and ID exposes only androidID. Clone copies
 * every field, the protected IDs included.
 */
using System;
using System.Collections.Generic;
using ES2;
using Newtonsoft.Json;

public class CrystalShopModel : DataNode
{
    [JsonProperty]
    public List<Item> items = new List<Item>();

    [JsonObject]
    public class Item : ICloneable
    {
        /// <summary>
        /// Always returns the Android ID, whatever the platform.
        /// </summary>
        [JsonIgnore]
        public string ID
        {
            get
            {
                return androidID;
            }
        }

        public string sku = string.Empty;
        public int amount;
        public int infinityLivesDuration;

        public string tagLocID = string.Empty;
        /// <summary>
        /// Serialized even though protected, so it still loads from and saves to JSON.
        /// </summary>
        [JsonProperty]
        protected string fbID = string.Empty;
        [JsonProperty]
        protected string iosID = string.Empty;
        [JsonProperty]
        protected string androidID = string.Empty;

        #region ICloneable implementation

        public object Clone()
        {
            return new Item()
            {
                sku = sku,
                amount = amount,
                infinityLivesDuration = infinityLivesDuration,
                tagLocID = tagLocID,
                fbID = fbID,
                iosID = iosID,
                androidID = androidID
            };
        }

        #endregion
    }
}
