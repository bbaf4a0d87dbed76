/*
 * Holds hot-offer settings keyed by the number of completed levels. GetOffer does a linear search
 * and returns the first offer whose CompleteLevelsCount equals the argument exactly, or null when
 * none matches. For example, 3 completed levels finds only an offer set to 3.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class HotOfferSettingsModel : DataNode
{
    [JsonProperty]
    public List<OfferItem> Offers = new List<OfferItem>();

    public HotOfferSettingsModel() : base("HotOfferSettings") { }


    public OfferItem GetOffer(int levelsComplete)
    {
        for (int i = 0; i < Offers.Count; i++)
        {
            if(Offers[i].CompleteLevelsCount == levelsComplete)
            {
                return Offers[i];
            }
        }

        return null;
    }

    [JsonObject]
    public class OfferItem : ICloneable
    {
        public int CompleteLevelsCount;
        public string SKU;
        public int CrystalsCount;
        public int OfferHoursDuration;

        /// <summary>
        /// The clone copies all four fields one by one.
        /// </summary>
        public object Clone()
        {
            return new OfferItem() { CompleteLevelsCount = this.CompleteLevelsCount, SKU = this.SKU, CrystalsCount = this.CrystalsCount, OfferHoursDuration = this.OfferHoursDuration};
        }
    }
}
