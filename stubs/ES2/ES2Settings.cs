// Stand-in for Easy Save 2 (ES2Settings): the settings of a save or of a web request.
/// <summary>
/// Settings of an Easy Save 2 operation; the web part reads the user name and password.
/// </summary>
public class ES2Settings
{
    /// <summary>
    /// Whether the data is encrypted (the stand-in stores it as given).
    /// </summary>
    public bool encrypt = false;
    /// <summary>
    /// User name sent to the save server.
    /// </summary>
    public string webUsername = string.Empty;
    /// <summary>
    /// Password sent to the save server.
    /// </summary>
    public string webPassword = string.Empty;
}
