/*
 * GarreTia settings: a reward amount and a URL, under the path Settings.GarreTia.
 */
using ES2;
using Newtonsoft.Json;

public class GarreTiaSettingsModel : DataNode
{

    [JsonProperty]
    public int Reward;

    [JsonProperty]
    public string URL = string.Empty;
    public static readonly string Path = "Settings.GarreTia";

    public GarreTiaSettingsModel() : base() {}
}
