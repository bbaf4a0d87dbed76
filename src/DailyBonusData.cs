/*
 * Save data, serialized as JSON, holding bonus descriptions that override the defaults, keyed by
 * an integer.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

/// Daily bonus save data
///
[JsonObject]
public class DailyBonusData {
    public static string DataTypeName = "DailyBonusData";

    /// Overriden descriptions
    public Dictionary<int, DailyBonusModel.BonusDescription> Overrides = new Dictionary<int, DailyBonusModel.BonusDescription>();
}
