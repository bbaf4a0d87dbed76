using Newtonsoft.Json;

/// <summary>
/// The player's audio and notification switches, kept at Settings.AudioSettings.
/// </summary>
public class SettingsModel : DataNode
{
    public static readonly string Path = "Settings.AudioSettings";

    [JsonProperty]
    public bool MusicEnabled = true;

    [JsonProperty]
    public bool SoundEnabled = true;

    [JsonProperty]
    public bool NotificationEnabled = true;

    public SettingsModel() : base("AudioSettings") { }

    /// <summary>
    /// The node of the current game state; added to it when missing.
    /// </summary>
    public static SettingsModel Instance
    {
        get
        {
            SettingsModel model = CurrentGameState.Instance.GetModel<SettingsModel>(Path);
            if (model == null)
            {
                model = new SettingsModel();
                CurrentGameState.Instance.AddModel(Path, model);
            }
            return model;
        }
    }
}
