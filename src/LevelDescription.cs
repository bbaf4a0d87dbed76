/// <summary>
/// How a level is loaded: which cover the loading view shows.
/// </summary>
public class LevelDescription
{
    public enum LoadingType
    {
        /// <summary>
        /// The cover animation between scenes.
        /// </summary>
        Cover,
        /// <summary>
        /// The splash screen of the game's start.
        /// </summary>
        MainSplash
    }

    public LoadingType loadingType;

    public LevelDescription(LoadingType loadingType)
    {
        this.loadingType = loadingType;
    }
}
