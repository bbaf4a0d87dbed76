/*
 * Challenge mode settings: enabled flag, target completion rate, help threshold and
 * remaining-shots help value.
 */
using ES2;
using Newtonsoft.Json;

public class ChallengeSettingsModel : DataNode
{
    [JsonProperty]
    public bool Enabled;
    [JsonProperty]
    public int TargetCompleteRate;
    [JsonProperty]
    public int HelpTargetCompleteRate;
    [JsonProperty]
    public int HelpShotsRest;

    public ChallengeSettingsModel() : base() {}
}
